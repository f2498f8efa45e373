/*
 * Computes the subbase cross slope for one side of a Civil 3D alignment at a given station, using
 * the alignment's superelevation critical stations. getSlope collects selected critical stations
 * into a sorted list and finds the EndNormalCrownTangent nearest the station. The critical station
 * just before or after that one then decides the case: the default slope, a 10-unit linear ramp,
 * or a slope matched to the lane. The lane slope is written first and the subbase slope
 * afterwards.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.Geometry;

//---------------------------------------------------------
using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;

namespace C3DCzechSubassembly
{
    class SuperelevationClass
    {
        /// <summary>
        /// Sorted by station, so Values[i - 1] and Values[i + 1] are the neighbours of Values[i]
        /// within the kept types.
        /// </summary>
        SortedList<double, SuperelevationCriticalStation> m_SEList;
 
        public SuperelevationClass()
        {
        }

        /// <summary>
        /// dLaneSlope gets the value OutLane writes for side at dStation. dSubbaseSlope is changed
        /// only when an EndNormalCrownTangent is found; otherwise it keeps the caller's value. Any
        /// exception is swallowed, and both ref values stay as they were at that moment.
        /// </summary>
        public void getSlope(Alignment oAlignment, double dStation, AlignmentSide side, double dDefaultSubbaseSlope, ref double dLaneSlope, ref double dSubbaseSlope)
        {
            try //---don't let exceptions go through. dispose的异常会导致Civil 崩溃
            {
                // Rebuilt on every call and keyed by station. Of two kept stations at the same
                // station one is kept, an EndNormalCrownTangent before any other.
                this.m_SEList = new SortedList<double, SuperelevationCriticalStation>();

                SuperelevationCriticalStationCollection oCriticalStationColumn = oAlignment.SuperelevationCriticalStations;
                foreach (SuperelevationCriticalStation criticalStation in oCriticalStationColumn)
                {
                    // Only these five types are kept, so the neighbours found later are neighbours
                    // among these types alone.
                    if (criticalStation.StationType == SECriticalStationType.StartNormalCrownTangent
                        || criticalStation.StationType == SECriticalStationType.EndNormalCrownTangent
                        || criticalStation.StationType == SECriticalStationType.StartTransition
                        || criticalStation.StationType == SECriticalStationType.EndDevelopSuperelevation
                        || criticalStation.StationType == SECriticalStationType.StartDevelopSuperelevation
                        )
                    {
                        // A second EndNormalCrownTangent at the same station replaces the first
                        // one.
                        if (!this.m_SEList.ContainsKey(criticalStation.Station) || criticalStation.StationType == SECriticalStationType.EndNormalCrownTangent)
                            this.m_SEList[criticalStation.Station] = criticalStation;
                    }
                }

                // Ramp length in station units on each side of the master station. Over this
                // length a flat outer lane scales the subbase slope linearly from zero.
                double dRampLength = 10.0;

                //---求 current Slope-----------------------------------------
                SuperelevationHelper sHelper = new SuperelevationHelper(oAlignment, dStation);
                sHelper.OutLane(side, ref dLaneSlope);

                //---search criticalstation-----------------------------------------
                int itemTargetIndex = -1;
                double dMinDisStation = -1.0;
                // Example: with EndNormalCrownTangent stations at 100 and 400 and dStation 300,
                // 100 gives distance 200, then 400 gives 100 and wins. Because 400 lies past
                // dStation the scan stops, since later stations can only be farther.
                for (int i = 0; i < this.m_SEList.Count; ++i)
                {
                    SuperelevationCriticalStation criticalStationItem = this.m_SEList.Values[i];
                    if (criticalStationItem.StationType == SECriticalStationType.EndNormalCrownTangent)
                    {
                        // The test is strictly less, so on a tie the earlier station is kept.
                        if (dMinDisStation < 0 || Math.Abs(criticalStationItem.Station - dStation) < dMinDisStation)
                        {
                            dMinDisStation = Math.Abs(criticalStationItem.Station - dStation);
                            itemTargetIndex = i;
                        }
                        if (criticalStationItem.Station > dStation
                            && dMinDisStation > 0.0)
                        {
                            //考虑以较近点为主
                            break;
                        }
                    }
                }
                if (itemTargetIndex < 0)
                {
                    return;
                }

                //---决定区段 between targetCritStation
                SuperelevationCriticalStation dSEMaster = this.m_SEList.Values[itemTargetIndex];

                //---------------check whether outer lane slope is zero---------------
                sHelper = new SuperelevationHelper(oAlignment, dSEMaster.Station);
                double outLaneSlopeTemp = 0.0;
                sHelper.OutLane(side, ref outLaneSlopeTemp);
                // Only a master slope within 0.0001 of zero scales the ramps; otherwise the full
                // default applies over the whole ramp.
                bool bOutLaneSlopeIsZero = true;
                if (Math.Abs(outLaneSlopeTemp) > 0.0001)
                    bOutLaneSlopeIsZero = false;

                double dSEMasterStation = dSEMaster.Station;
                if (dStation < dSEMasterStation)  //往后看
                {
                    // Before the master station, the preceding critical station decides which case
                    // applies; with none before it, the master itself stands in.
                    SuperelevationCriticalStation dSEPrev = this.m_SEList.Values[Math.Max(itemTargetIndex - 1, 0)];

                    sHelper = new SuperelevationHelper(oAlignment, dSEPrev.Station);
                    double outLaneSlopePrev = 0.0;
                    sHelper.OutLane(side, ref outLaneSlopePrev);
                    // A positive outer-lane slope at the preceding station flips the sign of the
                    // ramp slope. Zero or negative keeps +1.
                    double dSlope = 1.0;
                    if (outLaneSlopePrev > 0.0) dSlope = -1.0;

                    // Example: a flat master at 500 with dStation 495 gives default * (500 - 495)
                    // / 10, which is half the default. At 489 the full default applies.
                    if (dSEPrev.StationType == SECriticalStationType.StartNormalCrownTangent)
                    {
                        if (dStation < dSEMasterStation - dRampLength)
                            dSubbaseSlope = dDefaultSubbaseSlope;
                        else
                        {
                            if (!bOutLaneSlopeIsZero)
                                dSubbaseSlope = dDefaultSubbaseSlope;
                            else
                                dSubbaseSlope = dDefaultSubbaseSlope * (dSEMasterStation - dStation) / dRampLength;
                        }
                        return;
                    }
                    else
                    {
                        // Any other preceding type lands here, including the master itself when it
                        // is the first entry.
                        if (dStation >= dSEMasterStation - dRampLength)
                        {
                            if (!bOutLaneSlopeIsZero)
                                dSubbaseSlope = dSlope * dDefaultSubbaseSlope;
                            else
                                dSubbaseSlope = dSlope * dDefaultSubbaseSlope * (dSEMasterStation - dStation) / dRampLength;
                        }
                        else  // free Area
                        {
                            // Lane slopes flatter than the default are raised to the default's
                            // magnitude and take the lane's sign, with zero counting as positive.
                            // Steeper slopes are copied. Example: default 0.03 and lane -0.02 give
                            // -0.03; lane -0.05 gives -0.05.
                            if (Math.Abs(dLaneSlope) <= Math.Abs(dDefaultSubbaseSlope))
                                dSubbaseSlope = Math.Abs(dDefaultSubbaseSlope) * (dLaneSlope < 0 ? -1 : 1);
                            else
                                dSubbaseSlope = dLaneSlope;
                        }
                        return;
                    }
                }
                else    //往前看
                {
                    // At or after the master station, the following critical station decides which
                    // case applies; with none after it, the master itself stands in.
                    SuperelevationCriticalStation dSENext = this.m_SEList.Values[Math.Min(itemTargetIndex + 1, this.m_SEList.Count - 1)];

                    //---求innerLane 横坡
                    sHelper = new SuperelevationHelper(oAlignment, dSENext.Station);
                    double outLaneSlopeNext = 0.0;
                    sHelper.OutLane(side, ref outLaneSlopeNext);
                    double dSlope = 1.0;
                    if (outLaneSlopeNext > 0.0)
                        dSlope = -1.0;

                    // This mirrors the approach side, scaled by (dStation - dSEMasterStation) /
                    // 10. A flat master therefore gives 0 at its own station and the full default
                    // 10 units after it.
                    if (dSENext.StationType == SECriticalStationType.StartDevelopSuperelevation)
                    {
                        if (dStation > dSEMasterStation + dRampLength)
                            dSubbaseSlope = dDefaultSubbaseSlope;
                        else
                        {
                            if (!bOutLaneSlopeIsZero)
                                dSubbaseSlope = dDefaultSubbaseSlope;
                            else
                                dSubbaseSlope = dDefaultSubbaseSlope * (dStation - dSEMasterStation) / dRampLength;
                        }
                        return;
                    }
                    else
                    {
                        // Any other following type lands here, including the master itself when it
                        // is the last entry. The rules match the approach side, measured forward.
                        if (dStation <= dSEMasterStation + dRampLength)
                        {
                            if (!bOutLaneSlopeIsZero)
                                dSubbaseSlope = dSlope * dDefaultSubbaseSlope;
                            else
                                dSubbaseSlope = dSlope * dDefaultSubbaseSlope * (dStation - dSEMasterStation) / dRampLength;
                        }
                        else  // free Area
                        {
                            if (Math.Abs(dLaneSlope) <= Math.Abs(dDefaultSubbaseSlope))
                                dSubbaseSlope = Math.Abs(dDefaultSubbaseSlope) * (dLaneSlope < 0 ? -1 : 1);
                            else
                                dSubbaseSlope = dLaneSlope;
                        }
                        return;
                    }
                }
            }
            catch (System.Exception)
            { }
        }

    }
}
