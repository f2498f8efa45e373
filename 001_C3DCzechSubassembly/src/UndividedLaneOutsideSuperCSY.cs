/*
 * Draws a two-lane pavement cross section for a corridor, with a left and a right side hanging
 * from one shared crown and each side built from six stacked layer shapes. DrawImplement first
 * validates the inputs. In Design mode it then reads optional offset and elevation targets, gets
 * curve widening for the current station through getWideningWidth and its previous and next radius
 * helpers, and takes each lane slope from an elevation target or from superelevation.
 * getWideningWidth reads the oAlignment and oOrigin fields, so DrawImplement must set both before
 * calling it. The resulting widths, slopes and cumulative depths are turned into points, links and
 * shapes, and the slopes and depths are written back as outputs.
 */
using System;
using System.Linq;
using Autodesk.Civil.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Shape = Autodesk.Civil.DatabaseServices.Shape;

namespace C3DCzechSubassembly
{
    /// <summary>
    /// Targets are declared by name in GetLogicalNames and outputs by name in GetOutputParameters.
    /// DrawImplement reads the targets and writes the outputs through the same strings, so a rename
    /// has to be made in both places.
    /// </summary>
    public class UndividedLaneOutsideSuperCSY : SubassemblyBase
    {
        #region Private Members
        //define local variables
        private Alignment oAlignment;
        /// <summary>
        /// Filled by Utility.GetAlignmentAndOrigin at the start of every DrawImplement call. The
        /// oAlignment field above is opened from this id only in Design mode, and the radius
        /// helpers read oAlignment, so they can only run after that open.
        /// </summary>
        private ObjectId oAlignmentId;
        /// <summary>
        /// Origin of the subassembly for the current draw. Its station drives the entity lookup in
        /// getWideningWidth, its offset is the reference for the width targets, and its elevation
        /// is the reference for the elevation targets.
        /// </summary>
        private PointInMem oOrigin;
        //target
        private WidthOffsetTarget LeftWidthTarget;
        /// <summary>
        /// Stays null when no target is assigned or when not in Design mode. A null value
        /// makes the left lane slope come from superelevation instead.
        /// </summary>
        private SlopeElevationTarget LeftOutsideEleTarget;
        /// <summary>
        /// Right-side counterparts of the left targets. All four target fields are reassigned on
        /// every DrawImplement call, either to a target or to null, so no value carries over from
        /// one station to the next.
        /// </summary>
        private WidthOffsetTarget RightWidthTarget;
        private SlopeElevationTarget RightOutsideEleTarget;
        /// <summary>
        /// Keeps state between calls: set stores a lane width, radius and factor, and
        /// getWideningWidth then reads the result, so every lookup must call set immediately before
        /// reading.
        /// </summary>
        private wideningTable m_wideningTable;
        /// <summary>
        /// Built once in the constructor and reused for every station. DrawImplement asks it for a
        /// side's slopes only when that side has no elevation target.
        /// </summary>
        private SuperelevationClass m_superElevation;
        //define input parameters
        private InputParameter<double> vLeftWidth;
        /// <summary>
        /// Used only as the lane width passed to the widening table for the left side. The drawn
        /// distance from crown to left edge comes from vLeftWidth, or from the left width target.
        /// </summary>
        private InputParameter<double> vLeftOutsideTravelLaneWidth;
        private InputParameter<double> vRightWidth;
        /// <summary>
        /// Right counterpart of vLeftOutsideTravelLaneWidth: it feeds only the right-side widening
        /// lookup.
        /// </summary>
        private InputParameter<double> vRightOutsideTravelLaneWidth;
        private enum UndividedDividedRoad
        {
            Undivided,
            Divided
        }
        private enum Widening
        {
            Yes,
            No
        }
        /// <summary>
        /// Only Widening.Yes makes DrawImplement compute widening. With No, both sides stay at
        /// their input or target widths.
        /// </summary>
        private InputParameter<Widening> vWidening;
        /// <summary>
        /// Slopes are rise over run. The outer point's height is width times slope, so a negative
        /// value falls away from the crown: -0.025 over 4.25 drops about 0.106.
        /// </summary>
        private InputParameter<double> vLaneSlope;
        private InputParameter<double> vSubbaseSlope;
        /// <summary>
        /// Each pavement depth is one layer's own thickness. DrawImplement adds them into
        /// cumulative depths below the crown.
        /// </summary>
        private InputParameter<double> vPave1Depth;
        private InputParameter<double> vPave2Depth;
        private InputParameter<double> vPave3Depth;
        private InputParameter<double> vPave4Depth;
        private InputParameter<double> vBaseDepth;
        /// <summary>
        /// With the thickness rule in DrawImplement, the subbase at each outer edge is never
        /// thinner than this value, while at the crown it can be thicker.
        /// </summary>
        private InputParameter<double> vSubbaseDepth;
        #endregion

        /// <summary>
        /// Each input pairs a name with a default value and the corridor state. The widening table
        /// and the superelevation helper are also built here once and reused on every draw.
        /// </summary>
        public UndividedLaneOutsideSuperCSY()
        {
            //Initialize parameters
            vLeftWidth = new InputParameter<double>("LeftWidth", 4.25, ContextCorridorState);
            vLeftOutsideTravelLaneWidth = new InputParameter<double>("LeftOutsideTravelLaneWidth", 3.5, ContextCorridorState);
            vRightWidth = new InputParameter<double>("RightWidth", 4.25, ContextCorridorState);
            vRightOutsideTravelLaneWidth = new InputParameter<double>("RightOutsideTravelLaneWidth", 3.5, ContextCorridorState);
            vWidening = new InputParameter<Widening>("Widening", Widening.Yes, ContextCorridorState);
            // Both sides start from this one lane slope and this one subbase slope. They only
            // diverge when a target or superelevation replaces a side's values.
            vLaneSlope = new InputParameter<double>("LaneSlope", -0.025, ContextCorridorState);
            vSubbaseSlope = new InputParameter<double>("SubbaseSlope", -0.03, ContextCorridorState);
            vPave1Depth = new InputParameter<double>("Pave1Depth", 0.050, ContextCorridorState);
            vPave2Depth = new InputParameter<double>("Pave2Depth", 0.050, ContextCorridorState);
            // Pave3 and Pave4 default to zero, so with the defaults their shapes have no height.
            vPave3Depth = new InputParameter<double>("Pave3Depth", 0.00, ContextCorridorState);
            vPave4Depth = new InputParameter<double>("Pave4Depth", 0.00, ContextCorridorState);
            vBaseDepth = new InputParameter<double>("BaseDepth", 0.150, ContextCorridorState);
            vSubbaseDepth = new InputParameter<double>("SubbaseDepth", 0.250, ContextCorridorState);

            //Initialize widening table
            m_wideningTable = new wideningTable();
            // The table comes from the XML file. If that load fails, the table is emptied and no
            // widening is added.
            if (!m_wideningTable.initTableFromXmlFile()) m_wideningTable.initWideningTable();

            //Initialize superelevation
            m_superElevation = new SuperelevationClass();
        }

        /// <summary>
        /// To get the localized logical names
        /// </summary>
        public override void GetLogicalNames()
        {
            // The base class registers its names first, then the four targets are added.
            base.GetLogicalNames();

            // These four strings are exactly the ones DrawImplement passes to
            // ParamsOffsetTarget.Value and ParamsElevationTarget.Value. The integer cast marks
            // each one as an offset target or an elevation target.
            ParamLongCollection paramsLong = ContextCorridorState.ParamsLong;
            ParamLong item;
            item = paramsLong.Add("Left Width", (int)ParamLogicalNameType.OffsetTarget);
            item.DisplayName = ResourceLoader.LoadString(5510);
            item = paramsLong.Add("Left Outside Elevation", (int)ParamLogicalNameType.ElevationTarget);
            item.DisplayName = ResourceLoader.LoadString(5511);
            item = paramsLong.Add("Right Width", (int)ParamLogicalNameType.OffsetTarget);
            item.DisplayName = ResourceLoader.LoadString(5512);
            item = paramsLong.Add("Right Outside Elevation", (int)ParamLogicalNameType.ElevationTarget);
            item.DisplayName = ResourceLoader.LoadString(5513);
        }

        /// <summary>
        /// To declare the output parameters
        /// </summary>
        public override void GetOutputParameters()
        {
            //Shapes
            ParamDoubleCollection paramsDouble = ContextCorridorState.ParamsDouble;
            IParam item;
            ParamDouble itemDouble;
            // Registers the outputs with zero placeholders. DrawImplement adds the same names
            // again with the values computed for each station.
            itemDouble = paramsDouble.Add("Left Lane Slope", 0.0);
            itemDouble.Access = ParamAccessType.Output;
            itemDouble.TypeInfo = TypeInfoDouble.Slope;
            itemDouble.DisplayName = ResourceLoader.LoadString(5514);
            itemDouble = paramsDouble.Add("Left Subbase Slope", 0.0);
            itemDouble.Access = ParamAccessType.Output;
            itemDouble.TypeInfo = TypeInfoDouble.Slope;
            itemDouble.DisplayName = ResourceLoader.LoadString(5515);
            itemDouble = paramsDouble.Add("Right Lane Slope", 0.0);
            itemDouble.Access = ParamAccessType.Output;
            itemDouble.TypeInfo = TypeInfoDouble.Slope;
            itemDouble.DisplayName = ResourceLoader.LoadString(5516);
            itemDouble = paramsDouble.Add("Right Subbase Slope", 0.0);
            itemDouble.Access = ParamAccessType.Output;
            itemDouble.TypeInfo = TypeInfoDouble.Slope;
            itemDouble.DisplayName = ResourceLoader.LoadString(5517);
            // Depth outputs carry no TypeInfo, unlike the four slope outputs above.
            item = paramsDouble.Add("Pave1 Depth", 0.0);
            item.Access = ParamAccessType.Output;
            item.DisplayName = ResourceLoader.LoadString(5518);
            item = paramsDouble.Add("Pave2 Depth", 0.0);
            item.Access = ParamAccessType.Output;
            item.DisplayName = ResourceLoader.LoadString(5519);
            item = paramsDouble.Add("Pave3 Depth", 0.0);
            item.Access = ParamAccessType.Output;
            item.DisplayName = ResourceLoader.LoadString(5520);
            item = paramsDouble.Add("Pave4 Depth", 0.0);
            item.Access = ParamAccessType.Output;
            item.DisplayName = ResourceLoader.LoadString(5521);
            item = paramsDouble.Add("Base Depth", 0.0);
            item.Access = ParamAccessType.Output;
            item.DisplayName = ResourceLoader.LoadString(5522);
            // The two outside subbase depths are measured at each outer edge. They can differ from
            // each other, and from the inside depth, whenever a side's lane and subbase slopes
            // differ.
            item = paramsDouble.Add("Left Outside Subbase Depth", 0.0);
            item.Access = ParamAccessType.Output;
            item.DisplayName = ResourceLoader.LoadString(5523);
            item = paramsDouble.Add("Right Outside Subbase Depth", 0.0);
            item.Access = ParamAccessType.Output;
            item.DisplayName = ResourceLoader.LoadString(5524);
            item = paramsDouble.Add("Inside Subbase Depth", 0.0);
            item.Access = ParamAccessType.Output;
            item.DisplayName = ResourceLoader.LoadString(5525);
        }

        #region Helper Functions
        /// <summary>
        /// Checks only the four widths and the subbase depth. A value of zero or below records a
        /// warning and is replaced with the parameter's DefaultValue so drawing can go on. Slopes
        /// and the other depths are not checked. Because this runs before the targets are read, a
        /// valid width target can still overwrite a width that was reset here.
        /// </summary>
        private void ValidateInputParameters()
        {
            if (vLeftWidth <= 0.0)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanOrEqualToZero, ResourceLoader.LoadString(5084));
                vLeftWidth.Value = vLeftWidth.DefaultValue;
            }
            if (vLeftOutsideTravelLaneWidth <= 0.0)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanOrEqualToZero, ResourceLoader.LoadString(5086));
                vLeftOutsideTravelLaneWidth.Value = vLeftOutsideTravelLaneWidth.DefaultValue;
            }

            if (vRightWidth <= 0.0)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanOrEqualToZero, ResourceLoader.LoadString(5088));
                vRightWidth.Value = vRightWidth.DefaultValue;
            }
            if (vRightOutsideTravelLaneWidth <= 0.0)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanOrEqualToZero, ResourceLoader.LoadString(5090));
                vRightOutsideTravelLaneWidth.Value = vRightOutsideTravelLaneWidth.DefaultValue;
            }
            if (vSubbaseDepth <= 0.0)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanOrEqualToZero, ResourceLoader.LoadString(5038));
                vSubbaseDepth.Value = vSubbaseDepth.DefaultValue;
            }
        }

        /// <summary>
        /// Returns the radius of the nearest curve after the current entity, or 0 when the next
        /// entity is not a curve. When that entity is a plain arc, the walk continues forward
        /// through arcs while each radius is smaller than the smallest seen, so compound arcs of
        /// 500, 300 and 400 give 300. Any exception from a lookup or cast is swallowed, and the
        /// radius found so far is returned.
        /// </summary>
        private double getNextArcRadius(AlignmentEntity currentAlignEntity)
        {
            // 0 is the no-curve result, and every caller tests for it with > 0.
            double nextArcRad = 0;
            try
            {
                // The first neighbour is found through the current entity's EntityAfter id. The
                // switch handles three curve types, and any other type leaves the result at 0.
                AlignmentEntity nextEntity = oAlignment.Entities.EntityAtId(currentAlignEntity.EntityAfter);
                switch (nextEntity.EntityType)
                {
                    case AlignmentEntityType.Arc:
                        Autodesk.Civil.DatabaseServices.AlignmentArc nArc = (AlignmentArc)nextEntity;
                        nextArcRad = nArc.Radius;
                        // Only entities chained after the first arc are walked. A radius that is
                        // not smaller ends the loop, as does any non-arc entity; a CurveSpiral or
                        // CurveSpiralSpiral first adds its arc radius if it is smaller.
                        do
                        {
                            nextEntity = oAlignment.Entities.EntityAtId(nextEntity.EntityAfter);
                            if (nextEntity.EntityType == AlignmentEntityType.Arc)
                            {
                                AlignmentArc nextArc = (AlignmentArc)nextEntity;
                                if (nextArc.Radius < nextArcRad) nextArcRad = nextArc.Radius;
                                else break;
                            }
                            else if (nextEntity.EntityType == AlignmentEntityType.CurveSpiral)
                            {
                                AlignmentSCS scs = (AlignmentSCS)nextEntity;
                                AlignmentSubEntityArc arc = scs.Arc;
                                if (arc.Radius < nextArcRad) nextArcRad = arc.Radius;
                                break;
                            }
                            else if (nextEntity.EntityType == AlignmentEntityType.CurveSpiralSpiral)
                            {
                                AlignmentSSCSS sscss = (AlignmentSSCSS)nextEntity;
                                AlignmentSubEntityArc arc = sscss.Arc;
                                if (arc.Radius < nextArcRad) nextArcRad = arc.Radius;
                                break;
                            }
                            else break;
                        } while (true);
                        break;
                    // A curve entity met first contributes its arc's radius, with no further
                    // walking.
                    case AlignmentEntityType.CurveSpiral:
                        AlignmentSCS nSCS = (AlignmentSCS)nextEntity;
                        AlignmentSubEntityArc sscsArc = nSCS.Arc;
                        nextArcRad = sscsArc.Radius;
                        break;
                    case AlignmentEntityType.CurveSpiralSpiral:
                        AlignmentSSCSS nSSCSS = (AlignmentSSCSS)nextEntity;
                        AlignmentSubEntityArc sscssArc = nSSCSS.Arc;
                        nextArcRad = sscssArc.Radius;
                        break;
                }
            }
            catch (Exception)
            {
            }

            return nextArcRad;
        }

        /// <summary>
        /// Mirror of getNextArcRadius that walks backwards through EntityBefore. The curve types it
        /// accepts are SpiralCurve and SpiralSpiralCurve instead of CurveSpiral and
        /// CurveSpiralSpiral. It returns 0 when nothing qualifies, or when an exception is raised
        /// before any radius is found.
        /// </summary>
        private double getPrevArcRadius(AlignmentEntity currentAlignEntity)
        {
            double prevArcRad = 0;
            try
            {
                AlignmentEntity prevEntity = oAlignment.Entities.EntityAtId(currentAlignEntity.EntityBefore);
                switch (prevEntity.EntityType)
                {
                    case AlignmentEntityType.Arc:
                        Autodesk.Civil.DatabaseServices.AlignmentArc prevArc = (AlignmentArc)prevEntity;
                        prevArcRad = prevArc.Radius;
                        do
                        {
                            // Steps back while each earlier arc is tighter than the smallest
                            // radius so far. A SpiralCurve or SpiralSpiralCurve before them adds
                            // its arc radius if smaller and ends the walk.
                            prevEntity = oAlignment.Entities.EntityAtId(prevEntity.EntityBefore);
                            if (prevEntity.EntityType == AlignmentEntityType.Arc)
                            {
                                AlignmentArc nextArc = (AlignmentArc)prevEntity;
                                if (nextArc.Radius < prevArcRad) prevArcRad = nextArc.Radius;
                                else break;
                            }
                            else if (prevEntity.EntityType == AlignmentEntityType.SpiralCurve)
                            {
                                AlignmentSCS scs = (AlignmentSCS)prevEntity;
                                AlignmentSubEntityArc arc = scs.Arc;
                                if (arc.Radius < prevArcRad) prevArcRad = arc.Radius;
                                break;
                            }
                            else if (prevEntity.EntityType == AlignmentEntityType.SpiralSpiralCurve)
                            {
                                AlignmentSSCSS sscss = (AlignmentSSCSS)prevEntity;
                                AlignmentSubEntityArc arc = sscss.Arc;
                                if (arc.Radius < prevArcRad) prevArcRad = arc.Radius;
                                break;
                            }
                            else break;
                        } while (true);
                        break;
                    case AlignmentEntityType.SpiralCurve:
                        AlignmentSCS prevSCS = (AlignmentSCS)prevEntity;
                        AlignmentSubEntityArc sscsArc = prevSCS.Arc;
                        prevArcRad = sscsArc.Radius;
                        break;
                    case AlignmentEntityType.SpiralSpiralCurve:
                        AlignmentSSCSS prevSSCSS = (AlignmentSSCSS)prevEntity;
                        AlignmentSubEntityArc sscssArc = prevSSCSS.Arc;
                        prevArcRad = sscssArc.Radius;
                        break;
                }
            }
            catch (Exception)
            {
            }

            return prevArcRad;
        }
        #endregion

        /// <summary>
        /// Finds the radius that applies at the origin station and a factor from 0 to 1 for how
        /// much of the full widening applies there. The factor is 1 inside an arc. Across a spiral
        /// it scales by the fraction of the spiral's length. On a tangent it fades over 80 units
        /// from the adjoining curve. A second radius and factor pair, dRadius2 and
        /// dWideningAdjust2, covers a transition that touches another curve, and the larger
        /// resulting width wins. Both outputs are left untouched when the station has no entity.
        /// </summary>
        private void getWideningWidth(ref double dLeftWideningWidth, ref double dRightWideningWidth)
        {
            // Only the entity at the origin station is examined directly. Its neighbours are
            // reached through the two radius helpers.
            double stationSearch = oOrigin.Station;
            AlignmentEntity currentEntity = oAlignment.Entities.EntityAtStation(stationSearch);
            // A station with no entity leaves both widths as the caller set them.
            if (currentEntity == null) return;
            // dRadius with dWideningAdjust is the main radius and factor pair. A pair with its
            // radius or factor left at 0 adds no widening, which is how every case without a
            // qualifying curve ends.
            double dRadius = 0;
            double dWideningAdjust = 0;
            double dWideningAdjust2 = 0;
            double dRadius2 = 0;

            switch (currentEntity.EntityType)
            {
                // Inside a plain arc the full widening applies. The radius is the smallest of this
                // arc and any tighter compound arcs found before or after it; an arc of 400
                // preceded by an arc of 250 uses 250.
                case AlignmentEntityType.Arc:
                    AlignmentArc arc = (AlignmentArc)currentEntity;
                    dRadius = arc.Radius;
                    double prevRad = getPrevArcRadius(currentEntity);
                    if (prevRad > 0 && prevRad < dRadius) dRadius = prevRad;
                    double nextRad = getNextArcRadius(currentEntity);
                    if (nextRad > 0 && nextRad < dRadius) dRadius = nextRad;
                    dWideningAdjust = 1;
                    break;
                // Curve followed by an outgoing spiral. The arc radius may be reduced by a tighter
                // curve before it.
                case AlignmentEntityType.CurveSpiral:
                    AlignmentSCS scs = (AlignmentSCS)currentEntity;
                    AlignmentSubEntityArc scsArc = scs.Arc;
                    dRadius = scsArc.Radius;
                    double prevRadScs = getPrevArcRadius(currentEntity);
                    if (prevRadScs > 0 && prevRadScs < dRadius) dRadius = prevRadScs;
                    // Up to the arc's end station the full widening applies.
                    if (stationSearch <= scsArc.EndStation)
                    {
                        dWideningAdjust = 1;
                    }
                    else
                    {
                        AlignmentSubEntitySpiral spiral = scs.SpiralOut;
                        // On the outgoing spiral the factor falls from 1 at its start to 0 at its
                        // end. With a 60-unit spiral starting at 1000, station 1015 gives 45 / 60
                        // = 0.75.
                        dWideningAdjust = (spiral.EndStation - stationSearch) / spiral.Length;

                        // A following curve's factor is the complement, 0.25 in the same example.
                        // The larger of the two resulting widths is used.
                        dRadius2 = getNextArcRadius(currentEntity);
                        if (dRadius2 > 0)
                            dWideningAdjust2 = (stationSearch - spiral.StartStation) / spiral.Length;
                    }
                    break;
                // Arc followed by two spirals. Spiral3 fades this arc's widening, and Spiral4
                // builds toward the next curve.
                case AlignmentEntityType.CurveSpiralSpiral:
                    AlignmentSSCSS sscss = (AlignmentSSCSS)currentEntity;
                    AlignmentSubEntityArc ssarc = sscss.Arc;
                    dRadius = ssarc.Radius;
                    double prevRadSscss = getPrevArcRadius(currentEntity);
                    if (prevRadSscss > 0 && prevRadSscss < dRadius) dRadius = prevRadSscss;

                    if (stationSearch <= ssarc.EndStation)
                    {
                        dWideningAdjust = 1;
                    }
                    else
                    {
                        AlignmentSubEntitySpiral spiral = sscss.Spiral3;
                        // On Spiral3 the factor falls from 1 at its start to 0 at its end.
                        if (stationSearch <= spiral.EndStation) dWideningAdjust = (spiral.EndStation - stationSearch) / spiral.Length;
                        else
                        {
                            // Past Spiral3 the main radius switches to the next curve's, and the
                            // factor rises across Spiral4. Without a next curve dRadius becomes 0,
                            // and no widening applies.
                            dRadius = getNextArcRadius(currentEntity);
                            if (dRadius > 0)
                            {
                                AlignmentSubEntitySpiral spiral4 = sscss.Spiral4;
                                dWideningAdjust = (stationSearch - spiral4.StartStation) / spiral4.Length;

                            }
                        }
                    }
                    break;
                // On a tangent, widening fades linearly over the first and the last 80 units. A
                // station 20 units past the start, next to a previous curve, gets (80 - 20) / 80 =
                // 0.75.
                case AlignmentEntityType.Line:
                    AlignmentLine line = (AlignmentLine)currentEntity;
                    double prevRadLine = getPrevArcRadius(currentEntity);
                    if (prevRadLine > 0 && (stationSearch - line.StartStation) < 80.0)
                    {
                        dRadius = prevRadLine;
                        dWideningAdjust = (80.0 - (stationSearch - line.StartStation)) / 80.0;
                    }
                    // dRadius2 is set whenever a next curve exists, but dWideningAdjust2 stays 0
                    // outside the last 80 units, so the pair adds nothing there. A station 60
                    // units before the end gets (80 - 60) / 80 = 0.25.
                    dRadius2 = getNextArcRadius(currentEntity);
                    if (dRadius2 > 0 && (line.EndStation - stationSearch) < 80.0)
                    {
                        dWideningAdjust2 = (80.0 - (line.EndStation - stationSearch)) / 80.0;
                    }
                    break;
                // Tangent followed by an outgoing spiral.
                case AlignmentEntityType.LineSpiral:
                    AlignmentSTS sts = (AlignmentSTS)currentEntity;
                    AlignmentSubEntityLine lineStsIn = sts.Tangent;
                    AlignmentSubEntitySpiral spiralOut = sts.SpiralOut;
                    double prevRadSts = getPrevArcRadius(currentEntity);
                    // Within the first 80 units of the tangent, widening fades away from a
                    // previous curve. Otherwise, once the station is on the spiral, it rises
                    // toward the next curve by the fraction of the spiral covered. Tangent
                    // stations farther out get none.
                    if (prevRadSts > 0 && stationSearch <= lineStsIn.EndStation && (stationSearch - lineStsIn.StartStation) < 80.0)
                    {
                        dRadius = prevRadSts;
                        dWideningAdjust = (80.0 - (stationSearch - lineStsIn.StartStation)) / 80.0;
                    }
                    else
                    {
                        double nextRadius = getNextArcRadius(currentEntity);
                        if (nextRadius > 0 && stationSearch >= spiralOut.StartStation)
                        {
                            dRadius = nextRadius;
                            dWideningAdjust = (stationSearch - spiralOut.StartStation) / spiralOut.Length;
                        }
                    }
                    break;
                // A standalone spiral is read as AlignmentSpiral, with AlignmentSCS as the
                // fallback. The previous curve's factor falls from 1 to 0 along it, and the next
                // curve's factor rises from 0 to 1, so at the midpoint both are 0.5.
                case AlignmentEntityType.Spiral:
                    AlignmentCurve aCurve = null;   // spiral (clothoid only) or scs
                    try { aCurve = currentEntity as AlignmentSpiral; }
                    catch (Exception ex) { RecordError(CorridorError.ErrorInCode, ex.Message); }
                    if (aCurve == null) aCurve = currentEntity as AlignmentSCS;
                    double prevRadSp = getPrevArcRadius(currentEntity);
                    if (prevRadSp > 0)
                    {
                        dRadius = prevRadSp;
                        dWideningAdjust = (aCurve.EndStation - stationSearch) / aCurve.Length;
                    }
                    dRadius2 = getNextArcRadius(currentEntity);
                    if (dRadius2 > 0)
                    {
                        dWideningAdjust2 = (stationSearch - aCurve.StartStation) / aCurve.Length;
                    }

                    break;
                // Incoming spiral followed by a curve. The arc radius may be reduced by a tighter
                // compound curve after it.
                case AlignmentEntityType.SpiralCurve:
                    AlignmentSCS scsIn = (AlignmentSCS)currentEntity;
                    AlignmentSubEntityArc scsInArc = scsIn.Arc;
                    dRadius = scsInArc.Radius;
                    double nextRadIn = getNextArcRadius(currentEntity);
                    if (nextRadIn > 0 && nextRadIn < dRadius) dRadius = nextRadIn;
                    // From the arc's start station on, the full widening applies. On the incoming
                    // spiral the factor rises from 0 at the spiral's start.
                    if (stationSearch >= scsInArc.StartStation)
                    {
                        dWideningAdjust = 1;
                    }
                    else
                    {
                        AlignmentSubEntitySpiral spiral = scsIn.SpiralIn;
                        dWideningAdjust = (stationSearch - spiral.StartStation) / spiral.Length;

                        // Before the arc, the preceding curve's radius is the second radius. Its
                        // factor falls from 1 at the spiral's start, so the two curves
                        // share the spiral the same way as in the outgoing cases.
                        dRadius2 = getPrevArcRadius(currentEntity);
                        if (dRadius2 > 0)
                            dWideningAdjust2 = (spiral.EndStation - stationSearch) / spiral.Length;
                    }
                    break;
                // Three regions: inside the arc the factor is 1; on the incoming spiral it rises
                // while a previous curve's factor falls; on the outgoing spiral it falls while a
                // next curve's factor rises. Unlike the Arc case, the arc radius is not compared
                // with neighbouring radii here.
                case AlignmentEntityType.SpiralCurveSpiral:
                    AlignmentSCS scsOut = (AlignmentSCS)currentEntity;
                    AlignmentSubEntityArc scsOutArc = scsOut.Arc;
                    dRadius = scsOutArc.Radius;

                    if (stationSearch >= scsOutArc.StartStation && stationSearch <= scsOutArc.EndStation)
                    {
                        dWideningAdjust = 1;
                    }
                    else if (stationSearch < scsOutArc.StartStation)
                    {
                        AlignmentSubEntitySpiral spiral = scsOut.SpiralIn;
                        dWideningAdjust = (stationSearch - spiral.StartStation) / spiral.Length;

                        dRadius2 = getPrevArcRadius(currentEntity);
                        if (dRadius2 > 0)
                            dWideningAdjust2 = (spiral.EndStation - stationSearch) / spiral.Length;
                    }
                    else
                    {
                        AlignmentSubEntitySpiral spiral = scsOut.SpiralOut;
                        dWideningAdjust = (spiral.EndStation - stationSearch) / spiral.Length;

                        dRadius2 = getNextArcRadius(currentEntity);
                        if (dRadius2 > 0)
                            dWideningAdjust2 = (stationSearch - spiral.StartStation) / spiral.Length;
                    }
                    break;
                // Two arcs joined by a spiral. Spiral1 builds arc1 and fades a previous curve,
                // Spiral2 blends the two arcs, and Spiral3 fades arc2 and builds a next curve.
                case AlignmentEntityType.SpiralCurveSpiralCurveSpiral:
                    AlignmentSCSCS scscs = (AlignmentSCSCS)currentEntity;
                    AlignmentSubEntityArc arc1 = scscs.Arc1;
                    AlignmentSubEntityArc arc2 = scscs.Arc2;

                    if (stationSearch < arc1.StartStation) //first spiral
                    {
                        // one arc
                        dRadius = arc1.Radius;

                        AlignmentSubEntitySpiral spiral = scscs.Spiral1;
                        dWideningAdjust = (stationSearch - spiral.StartStation) / spiral.Length;

                        dRadius2 = getPrevArcRadius(currentEntity);
                        if (dRadius2 > 0)
                            dWideningAdjust2 = (spiral.EndStation - stationSearch) / spiral.Length;
                    }
                    else if (stationSearch <= arc1.EndStation)
                    {
                        // one arc
                        dRadius = arc1.Radius;

                        dWideningAdjust = 1;
                    }
                    else if (stationSearch < arc2.StartStation) //inbetween two arcs
                    {
                        // two arcs
                        dRadius = arc1.Radius;

                        // calculate spiral at the bottom side
                        AlignmentSubEntitySpiral spiral = scscs.Spiral2;
                        dWideningAdjust = (spiral.EndStation - stationSearch) / spiral.Length;

                        // calculate spiral at the top side
                        dRadius2 = arc2.Radius;
                        // arc2's radius is read from the entity itself, so this pair applies
                        // throughout Spiral2 whenever that radius is positive.
                        if (dRadius2 > 0)
                            dWideningAdjust2 = (stationSearch - spiral.StartStation) / spiral.Length;
                    }
                    else if (stationSearch <= arc2.EndStation) //second arc
                    {
                        // one arc
                        dRadius = arc2.Radius;

                        dWideningAdjust = 1;
                    }
                    else
                    {
                        // one arc
                        dRadius = arc2.Radius;

                        AlignmentSubEntitySpiral spiral = scscs.Spiral3;
                        dWideningAdjust = (spiral.EndStation - stationSearch) / spiral.Length;

                        dRadius2 = getNextArcRadius(currentEntity);
                        if (dRadius2 > 0)
                            dWideningAdjust2 = (stationSearch - spiral.StartStation) / spiral.Length;
                    }
                    break;
                // Two arcs joined by two spirals. Each of those middle spirals carries only one
                // radius, so widening falls to 0 at the end of Spiral2 and rises again from the
                // start of Spiral3.
                case AlignmentEntityType.SpiralCurveSpiralSpiralCurveSpiral:
                    AlignmentSCSSCS scsscs = (AlignmentSCSSCS)currentEntity;
                    AlignmentSubEntityArc scsscsArc1 = scsscs.Arc1;
                    AlignmentSubEntityArc scsscsArc2 = scsscs.Arc2;
                    AlignmentSubEntitySpiral scsscsSpiral2 = scsscs.Spiral2;

                    // Before arc1 the factor rises across Spiral1, and a previous curve's factor
                    // falls as the second pair.
                    if (stationSearch < scsscsArc1.StartStation) //first spiral
                    {
                        dRadius = scsscsArc1.Radius;

                        AlignmentSubEntitySpiral spiral = scsscs.Spiral1;
                        dWideningAdjust = (stationSearch - spiral.StartStation) / spiral.Length;

                        dRadius2 = getPrevArcRadius(currentEntity);
                        if (dRadius2 > 0)
                            dWideningAdjust2 = (spiral.EndStation - stationSearch) / spiral.Length;
                    }
                    else if (stationSearch <= scsscsArc1.EndStation) //first arc
                    {
                        dRadius = scsscsArc1.Radius;
                        dWideningAdjust = 1;
                    }
                    else if (stationSearch <= scsscsSpiral2.EndStation) //spiral out of the first arc
                    {
                        dRadius = scsscsArc1.Radius;

                        AlignmentSubEntitySpiral spiral = scsscs.Spiral2;
                        dWideningAdjust = (spiral.EndStation - stationSearch) / spiral.Length;
                    }
                    else if (stationSearch < scsscsArc2.StartStation) //spiral into the second arc
                    {
                        dRadius = scsscsArc2.Radius;

                        AlignmentSubEntitySpiral spiral = scsscs.Spiral3;
                        dWideningAdjust = (stationSearch - spiral.StartStation) / spiral.Length;
                    }
                    else if (stationSearch <= scsscsArc2.EndStation) //second arc
                    {
                        dRadius = scsscsArc2.Radius;
                        dWideningAdjust = 1;
                    }
                    else
                    {
                        dRadius = scsscsArc2.Radius;

                        AlignmentSubEntitySpiral spiral = scsscs.Spiral4;
                        dWideningAdjust = (spiral.EndStation - stationSearch) / spiral.Length;

                        dRadius2 = getNextArcRadius(currentEntity);
                        if (dRadius2 > 0)
                            dWideningAdjust2 = (stationSearch - spiral.StartStation) / spiral.Length;
                    }
                    break;
                // Incoming spiral followed by a tangent.
                case AlignmentEntityType.SpiralLine:
                    AlignmentSTS slSts = (AlignmentSTS)currentEntity;
                    AlignmentSubEntityLine slTangent = slSts.Tangent;
                    AlignmentSubEntitySpiral slSpiralIn = slSts.SpiralIn;
                    double prevRadSl = getPrevArcRadius(currentEntity);
                    // On the spiral, widening fades from a previous curve across the spiral's
                    // length.
                    if (prevRadSl > 0 && stationSearch <= slSpiralIn.EndStation)
                    {
                        dRadius = prevRadSl;
                        dWideningAdjust = (slSpiralIn.EndStation - stationSearch) / slSpiralIn.Length;
                    }
                    else
                    {
                        double nextRadius = getNextArcRadius(currentEntity);
                        // The tangent end uses <= 80 while the Line case uses < 80. At exactly 80
                        // units the factor is 0 either way, so both give no widening there.
                        if (nextRadius > 0 && stationSearch >= slTangent.StartStation && (slTangent.EndStation - stationSearch) <= 80.0)
                        {
                            dRadius = nextRadius;
                            dWideningAdjust = (80.0 - (slTangent.EndStation - stationSearch)) / 80.0;
                        }
                    }
                    break;
                // Four spirals around one arc. Spiral1 fades a previous curve, Spiral2 and Spiral3
                // build and fade this arc, and Spiral4 builds a next curve.
                case AlignmentEntityType.SpiralSpiralCurveSpiralSpiral:
                    AlignmentSSCSS sscsscss = (AlignmentSSCSS)currentEntity;
                    AlignmentSubEntityArc sArc = sscsscss.Arc;
                    AlignmentSubEntitySpiral sscsscssspiral1 = sscsscss.Spiral1;
                    AlignmentSubEntitySpiral sscsscssspiral2 = sscsscss.Spiral2;
                    AlignmentSubEntitySpiral sscsscssspiral3 = sscsscss.Spiral3;
                    AlignmentSubEntitySpiral sscsscssspiral4 = sscsscss.Spiral4;

                    // The boundaries use < on the spiral end stations, so a station exactly at
                    // Spiral1's end falls into the next region.
                    if (stationSearch < sscsscssspiral1.EndStation) //outside spiral section
                    {
                        double prevRadius = getPrevArcRadius(currentEntity);
                        if (prevRadius > 0)
                        {
                            dRadius = prevRadius;
                            dWideningAdjust = (sscsscssspiral1.EndStation - stationSearch) / sscsscssspiral1.Length;
                        }
                    }
                    else if (stationSearch < sscsscssspiral2.EndStation) //inside spiral section
                    {
                        dRadius = sArc.Radius;
                        // Across Spiral2 the factor rises from 0 at its start to 1 at the arc.
                        dWideningAdjust = (stationSearch - sscsscssspiral2.StartStation) / sscsscssspiral2.Length;
                    }
                    else if (stationSearch <= sArc.EndStation) //arc section
                    {
                        dRadius = sArc.Radius;
                        dWideningAdjust = 1;
                    }
                    else if (stationSearch <= sscsscssspiral3.EndStation) //inside spiral section towards the next entity
                    {
                        dRadius = sArc.Radius;
                        dWideningAdjust = (sscsscssspiral3.EndStation - stationSearch) / sscsscssspiral3.Length;
                    }
                    else
                    {
                        // On Spiral4 only the next curve is considered, with its factor rising
                        // from 0 at Spiral4's start. Without a next curve dRadius is 0, and no
                        // widening applies.
                        dRadius = getNextArcRadius(currentEntity);
                        if (dRadius > 0)
                        {
                            dWideningAdjust = (stationSearch - sscsscssspiral4.StartStation) / sscsscssspiral4.Length;
                        }
                    }
                    break;
                // Only the spirals carry widening here. Stations strictly between the tangent's
                // start and end get none, unlike the 80-unit fade of the Line case.
                case AlignmentEntityType.SpiralLineSpiral:
                    AlignmentSTS stsAlignEntity = (AlignmentSTS)currentEntity;
                    AlignmentSubEntityLine stsLine = stsAlignEntity.Tangent;
                    AlignmentSubEntitySpiral stsInSpiral = stsAlignEntity.SpiralIn;
                    AlignmentSubEntitySpiral stsOutSpiral = stsAlignEntity.SpiralOut;
                    if (stationSearch <= stsLine.StartStation)
                    {
                        double dPrevRad = getPrevArcRadius(currentEntity);
                        if (dPrevRad > 0)
                        {
                            dRadius = dPrevRad;
                            dWideningAdjust = (stsInSpiral.EndStation - stationSearch) / stsInSpiral.Length;
                        }
                    }
                    else if (stationSearch >= stsLine.EndStation)
                    {
                        double dNextRad = getNextArcRadius(currentEntity);
                        if (dNextRad > 0)
                        {
                            dRadius = dNextRad;
                            dWideningAdjust = (stationSearch - stsOutSpiral.StartStation) / stsOutSpiral.Length;
                        }
                    }
                    break;
                // The two spirals are taken from whichever type the entity turns out to be, tried
                // as AlignmentSSCSS, then AlignmentSTS, then AlignmentSCS. Stations up to the
                // first spiral's end fade a previous curve, and later stations build toward a next
                // curve.
                case AlignmentEntityType.SpiralSpiral:
                    AlignmentSubEntitySpiral ssSpiralIn;
                    AlignmentSubEntitySpiral ssSpiralOut;
                    AlignmentSSCSS ssSscss = currentEntity as AlignmentSSCSS;
                    if (ssSscss != null)
                    {
                        ssSpiralIn = ssSscss.Spiral1;
                        ssSpiralOut = ssSscss.Spiral4;
                    }
                    else
                    {
                        AlignmentSTS ssSts = currentEntity as AlignmentSTS;
                        if (ssSts != null)
                        {
                            ssSpiralIn = ssSts.SpiralIn;
                            ssSpiralOut = ssSts.SpiralOut;
                        }
                        else
                        {
                            AlignmentSCS ssScs = currentEntity as AlignmentSCS;
                            ssSpiralIn = ssScs.SpiralIn;
                            ssSpiralOut = ssScs.SpiralOut;
                        }
                    }

                    if (stationSearch <= ssSpiralIn.EndStation)
                    {
                        double prevRadius = getPrevArcRadius(currentEntity);
                        if (prevRadius > 0)
                        {
                            dRadius = prevRadius;
                            dWideningAdjust = (ssSpiralIn.EndStation - stationSearch) / ssSpiralIn.Length;
                        }
                    }
                    else
                    {
                        double nextRadius = getNextArcRadius(currentEntity);
                        if (nextRadius > 0)
                        {
                            dRadius = nextRadius;
                            dWideningAdjust = (stationSearch - ssSpiralOut.StartStation) / ssSpiralOut.Length;
                        }
                    }
                    break;
                // Two spirals then a curve. Spiral1 fades a previous curve, Spiral2 builds this
                // arc, and the rest gets full widening.
                case AlignmentEntityType.SpiralSpiralCurve:
                    AlignmentSSCSS sscssAlignEntity = (AlignmentSSCSS)currentEntity;
                    AlignmentSubEntityArc sscssArc = sscssAlignEntity.Arc;
                    AlignmentSubEntitySpiral sscssSpiral1 = sscssAlignEntity.Spiral1;
                    AlignmentSubEntitySpiral sscssSpiral2 = sscssAlignEntity.Spiral2;

                    if (stationSearch < sscssSpiral1.EndStation) //outside spiral section
                    {
                        double dPrevRadius = getPrevArcRadius(currentEntity);
                        if (dPrevRadius > 0)
                        {
                            dRadius = dPrevRadius;
                            dWideningAdjust = (sscssSpiral1.EndStation - stationSearch) / sscssSpiral1.Length;
                        }
                    }
                    else if (stationSearch < sscssSpiral2.EndStation) //within spiral section
                    {
                        dRadius = sscssArc.Radius;
                        // The radius is the arc's own, or a tighter compound radius that follows
                        // it, as in the arc section below.
                        double nextRadius = getNextArcRadius(currentEntity);
                        if (nextRadius > 0 && nextRadius < dRadius) dRadius = nextRadius;

                        dWideningAdjust = (stationSearch - sscssSpiral2.StartStation) / sscssSpiral2.Length;
                    }
                    else //arc section
                    {
                        dRadius = sscssArc.Radius;
                        double nextRadius = getNextArcRadius(currentEntity);
                        if (nextRadius > 0 && nextRadius < dRadius) dRadius = nextRadius;
                        dWideningAdjust = 1;
                    }
                    break;
                // Any other entity type keeps both radii at 0, so no widening is added.
                default:
                    break;
            }

            // The table is queried once per pair and per side. Each set call overwrites the
            // previous one, so set must stay directly before getWideningWidth.
            if (dRadius > 0 && dWideningAdjust > 0)
            {
                // The left side uses the left outside travel lane width. The right side below uses
                // its own width, but both sides share the same radius and factor.
                m_wideningTable.set(vLeftOutsideTravelLaneWidth, dRadius, dWideningAdjust);
                double wideningWidth = m_wideningTable.getWideningWidth();
                dLeftWideningWidth = wideningWidth;
            }

            // get adjusted widening width if any
            if (dRadius2 > 0 && dWideningAdjust2 > 0)
            {
                m_wideningTable.set(vLeftOutsideTravelLaneWidth, dRadius2, dWideningAdjust2);
                double dWideningWidth2 = m_wideningTable.getWideningWidth();
                // The second pair replaces the first only when the first gave none or the second
                // gives a wider result. Between two curves, the wider of the two widenings is
                // kept.
                if (dLeftWideningWidth == 0 || dWideningWidth2 > dLeftWideningWidth)
                    dLeftWideningWidth = dWideningWidth2;
            }

            // Right side, repeating the same two-pair selection with the right lane width.
            if (dRadius > 0 && dWideningAdjust > 0)
            {
                m_wideningTable.set(vRightOutsideTravelLaneWidth, dRadius, dWideningAdjust);
                double wideningWidth = m_wideningTable.getWideningWidth();
                dRightWideningWidth = wideningWidth;
            }

            // get adjusted widening width if any
            if (dRadius2 > 0 && dWideningAdjust2 > 0)
            {
                m_wideningTable.set(vRightOutsideTravelLaneWidth, dRadius2, dWideningAdjust2);
                double dWideningWidth3 = m_wideningTable.getWideningWidth();
                if (dRightWideningWidth == 0 || dWideningWidth3 > dRightWideningWidth)
                    dRightWideningWidth = dWideningWidth3;
            }
        }

        /// <summary>
        /// Main Draw function in which you create new points links and shapes
        /// </summary>
        protected override void DrawImplement()
        {
            // Runs before the targets are read, so a target-derived width replaces the validated
            // input and not the reverse.
            ValidateInputParameters();
            #region Assembly Drawing
            // get transaction manager
            Autodesk.AutoCAD.DatabaseServices.TransactionManager tm = HostApplicationServices.WorkingDatabase.TransactionManager;

            // attempt to get the baseline, if there is one
            Utility.GetAlignmentAndOrigin(ContextCorridorState, ref oAlignmentId, ref oOrigin);

            // oAlignmentId and oOrigin now describe this station and are read by everything below.
            PointCollection codePoints = ContextCorridorState.Points;
            LinkCollection codeLinks = ContextCorridorState.Links;
            ShapeCollection codeShapes = ContextCorridorState.Shapes;
            // Target collections are fetched here, but they are only queried in Design mode.
            var paramsOffsetTarget = ContextCorridorState.ParamsOffsetTarget;
            var paramsElevationTarget = ContextCorridorState.ParamsElevationTarget;

            // we need to determine how to adjust the Lane and Subbase slopes from the offset and elevation inputs
            if (ContextCorridorState.Mode == CorridorMode.Design //when we are constructing the corridor in proper mode
                )
            {
                // Targets are read only in Design mode. In any other mode all four targets
                // are null, and the section is drawn purely from the input values.
                try
                {
                    // get offset target
                    LeftWidthTarget = paramsOffsetTarget.Value("Left Width");

                    // verify the Lane width is sufficicent
                    double yOnTarget = 0;
                    double LeftOffset = 0;
                    double xOnTarget = 0;
                    // Measures the target's offset from this alignment at the origin station. The
                    // left target must lie at a smaller offset than the origin; the width then
                    // becomes the distance between them, so origin 0 and target -5.1 give 5.1.
                    // Otherwise a warning is recorded and the input width stays.
                    Utility.CalcOffsetToThisAlignment(oAlignmentId, oOrigin.Station, ref LeftWidthTarget, AlignmentSide.Both, ref LeftOffset, ref xOnTarget, ref yOnTarget);
                    if (LeftOffset >= oOrigin.Offset)
                    {
                        RecordWarning(CorridorError.InvalidValue, ResourceLoader.LoadString(5084));
                    }
                    else vLeftWidth.Value = Math.Abs(LeftOffset - oOrigin.Offset);

                }
                catch (Exception)
                {
                    // Any exception while reading or measuring the target clears it. Any width
                    // already set stays as it is.
                    LeftWidthTarget = null;
                }
                try
                {
                    LeftOutsideEleTarget = paramsElevationTarget.Value("Left Outside Elevation");
                }
                catch (Exception)
                {
                    // Without a left elevation target, the left slopes come from superelevation
                    // below.
                    LeftOutsideEleTarget = null;
                }
                // we need to determine how to adjust the Lane and Subbase widths from the offset and elevation inputs
                try
                {
                    // get offset target
                    RightWidthTarget = paramsOffsetTarget.Value("Right Width");

                    // verify the Lane width is sufficicent
                    double yOnTarget = 0;
                    double xOnTarget = 0;
                    double RightOffset = 0;
                    // The right target must lie at a larger offset than the origin. A target at or
                    // left of the origin only raises a warning and keeps the input width.
                    Utility.CalcOffsetToThisAlignment(oAlignmentId, oOrigin.Station, ref RightWidthTarget, AlignmentSide.Both, ref RightOffset, ref xOnTarget, ref yOnTarget);
                    if (RightOffset <= oOrigin.Offset)
                    {
                        RecordWarning(CorridorError.InvalidValue, ResourceLoader.LoadString(5088));
                    }
                    else vRightWidth.Value = Math.Abs(RightOffset - oOrigin.Offset);
                }
                catch (Exception)
                {
                    RightWidthTarget = null;
                }
                try
                {
                    RightOutsideEleTarget = paramsElevationTarget.Value("Right Outside Elevation");
                }
                catch (Exception)
                {
                    RightOutsideEleTarget = null;
                }
            }
            else
            {
                // Cleared outside Design mode so that targets kept from an earlier Design-mode
                // draw cannot shape this section.
                LeftWidthTarget = null;
                LeftOutsideEleTarget = null;
                RightWidthTarget = null;
                RightOutsideEleTarget = null;
            }


            // we need to determine what the widening width is
            double dLeftWideningWidth = 0.0;
            // Both widenings start at 0, and stay there outside Design mode or when widening is
            // off.
            double dRightWideningWidth = 0.0;
            if (ContextCorridorState.Mode == CorridorMode.Design //when we are constructing the corridor in proper mode
                )
            {
                // The alignment is opened only in Design mode. Outside that mode, widening
                // stays 0 and superelevation is not queried.
                oAlignment = tm.GetObject(oAlignmentId, OpenMode.ForRead, false, false) as Alignment;
                // Must follow the open above, because getWideningWidth and both radius helpers
                // read oAlignment.
                if (vWidening == Widening.Yes) getWideningWidth(ref dLeftWideningWidth, ref dRightWideningWidth);
            }
            // we need to determine what the slopes should be
            double dLeftLaneSlope = vLaneSlope.Value;        // from inputs
            double dLeftSubbaseSlope = vSubbaseSlope.Value;  // from inputs

            double dRightLaneSlope = vLaneSlope.Value;       // from inputs
            double dRightSubbaseSlope = vSubbaseSlope.Value; // from inputs

            if (ContextCorridorState.Mode == CorridorMode.Design)   //when we are constructing the corridor in proper mode
            {
                if (LeftOutsideEleTarget != null) //If target elevation is used
                {
                    // Lane slope is the target's height difference over the full widened width, so
                    // the lane edge lands on the target. A target 0.10 below the origin, with
                    // width 4.25 and no widening, gives -0.10 / 4.25, about -0.0235. The subbase
                    // slope keeps the input value.
                    dLeftLaneSlope = (LeftOutsideEleTarget.GetElevation(oAlignmentId, oOrigin.Station) - oOrigin.Elevation) / (vLeftWidth + dLeftWideningWidth);
                }
                else  //If elevation is not used
                {
                    // The lane and subbase slopes are passed by reference so the superelevation
                    // helper can replace them. The input subbase slope is also passed in by value.
                    m_superElevation.getSlope(oAlignment, oOrigin.Station, AlignmentSide.Left, vSubbaseSlope.Value,
                        ref dLeftLaneSlope, ref dLeftSubbaseSlope);
                }
                if (RightOutsideEleTarget != null)
                {
                    // Right counterpart, dividing by the right width plus the right widening.
                    dRightLaneSlope = (RightOutsideEleTarget.GetElevation(oAlignmentId, oOrigin.Station) - oOrigin.Elevation) / (vRightWidth  + dRightWideningWidth);
                }
                else   //If elevation is not used
                {
                    m_superElevation.getSlope(oAlignment, oOrigin.Station, AlignmentSide.Right, vSubbaseSlope.Value,
                        ref dRightLaneSlope, ref dRightSubbaseSlope);
                }
            }

            // dSign puts the left side at negative offsets. It becomes +1 before the right side is
            // drawn.
            double dSign = -1.0;

            // calculate subbase elevation difference
            double dLeftSubbaseThickness = vSubbaseDepth;
            // When the lane falls more steeply than the subbase, the subbase is thickened at the
            // crown so its outer edge stays vSubbaseDepth thick. Lane -0.05, subbase -0.03, width
            // 4.25 and depth 0.25 give 0.25 + 0.02 * 4.25 = 0.335 at the crown, and 0.335 - 0.085
            // = 0.25 at the edge.
            if (dLeftLaneSlope < dLeftSubbaseSlope) dLeftSubbaseThickness = vSubbaseDepth + 
                    (dLeftSubbaseSlope - dLeftLaneSlope) * (vLeftWidth + dLeftWideningWidth);
            double dRightSubbaseThickness = vSubbaseDepth;
            if (dRightLaneSlope < dRightSubbaseSlope) dRightSubbaseThickness = vSubbaseDepth + 
                    (dRightSubbaseSlope - dRightLaneSlope) * (vRightWidth + dRightWideningWidth);
            // The crown points are shared by both sides, so one thickness must serve both. Taking
            // the larger keeps each outer edge at least vSubbaseDepth deep.
            double dSubbaseThickness = dLeftSubbaseThickness; // default it to the left thickness, and if the right one is thicker then use it
            if (dLeftSubbaseThickness < dRightSubbaseThickness) dSubbaseThickness = dRightSubbaseThickness;


            // Cumulative depths below the crown to the bottom of each layer. With the defaults
            // they are 0.05, 0.10, 0.10, 0.10 and 0.25, and the subbase bottom is at 0.50 when the
            // subbase thickness is 0.25.
            double dPave1Depth = vPave1Depth;
            double dPave2Depth = vPave1Depth + vPave2Depth;
            double dPave3Depth = vPave1Depth + vPave2Depth + vPave3Depth;
            double dPave4Depth = vPave1Depth + vPave2Depth + vPave3Depth + vPave4Depth;
            double dBaseDepth = vPave1Depth + vPave2Depth + vPave3Depth + vPave4Depth + vBaseDepth;
            double dSubbaseDepth = vPave1Depth + vPave2Depth + vPave3Depth + vPave4Depth + vBaseDepth + dSubbaseThickness;

            dSign = -1.0;
            // left width and added widening width
            double dSideWideningWidth = dLeftWideningWidth;
            // Crown point at the origin. The right side reuses it and the other crown points below
            // rather than adding its own.
            Point point1 = ContextCorridorState.Points.Add(0.0, 0.0, CodesSpecific.Codes.Crown.Code);
            Point point2 = ContextCorridorState.Points.Add(0, 0, "");
            // The outer points of every layer above the subbase follow the lane slope, so these
            // layers keep their crown thickness across the width.
            Point point3 = ContextCorridorState.Points.Add(dSign * (vLeftWidth + dSideWideningWidth), (vLeftWidth + dSideWideningWidth) * dLeftLaneSlope, CodesSpecific.Codes.ETW.Code);
            Link link1 = ContextCorridorState.Links.Add(point1, point3, new[] { CodesSpecific.Codes.Top.Code, CodesSpecific.Codes.Pave.Code });
            Point point4 = ContextCorridorState.Points.Add(0.0, -dPave1Depth, CodesSpecific.Codes.CrownPave2.Code);
            Point point5 = ContextCorridorState.Points.Add(dSign * (vLeftWidth  + dSideWideningWidth) , -dPave1Depth + (vLeftWidth + dSideWideningWidth) * dLeftLaneSlope, CodesSpecific.Codes.ETWPave2.Code);
            Link link9 = ContextCorridorState.Links.Add(point4, point5, CodesSpecific.Codes.Pave2.Code);
            Link link3 = ContextCorridorState.Links.Add(point1, point4, "");
            Link link4 = ContextCorridorState.Links.Add(point3, point5, "");
            // Each shape is closed by four links listed as top, outer edge, bottom and crown edge.
            // Each bottom link is reused as the next layer's top, so adjacent shapes share one
            // boundary.
            Link[] linkCodes1 = { link1, link4, link9, link3 };
            Shape newShapePave1 = ContextCorridorState.Shapes.Add(linkCodes1, CodesSpecific.Codes.Pave1.Code);
            Point point10 = ContextCorridorState.Points.Add(0.0, -dPave2Depth, CodesSpecific.Codes.CrownPave3.Code);
            Point point11 = ContextCorridorState.Points.Add(dSign * (vLeftWidth + dSideWideningWidth), -dPave2Depth + (vLeftWidth + dSideWideningWidth) * dLeftLaneSlope, CodesSpecific.Codes.ETWPave3.Code);
            Link link2 = ContextCorridorState.Links.Add(point10, point11, CodesSpecific.Codes.Pave3.Code);
            Link link5 = ContextCorridorState.Links.Add(point4, point10, "");
            Link link6 = ContextCorridorState.Links.Add(point5, point11, "");
            Link[] linkCodes2 = { link9, link6, link2, link5 };
            Shape newShapePave2 = ContextCorridorState.Shapes.Add(linkCodes2, CodesSpecific.Codes.Pave2.Code);
            Point point7 = ContextCorridorState.Points.Add(0.0, -dPave3Depth, "Crown_Pave4");
            Point point8 = ContextCorridorState.Points.Add(dSign * (vLeftWidth + dSideWideningWidth), -dPave3Depth + (vLeftWidth + dSideWideningWidth) * dLeftLaneSlope, "ETW_Pave4");
            Link link11 = ContextCorridorState.Links.Add(point7, point8, "Pave4");
            Link link7 = ContextCorridorState.Links.Add(point10, point7, "");
            Link link8 = ContextCorridorState.Links.Add(point11, point8, "");
            Link[] linkCodes3 = { link2, link8, link11, link7 };
            Shape newShapePave3 = ContextCorridorState.Shapes.Add(linkCodes3, CodesSpecific.Codes.Pave3.Code);
            Point point13 = ContextCorridorState.Points.Add(0.0, -dPave4Depth, CodesSpecific.Codes.CrownBase.Code);
            Point point15 = ContextCorridorState.Points.Add(dSign * (vLeftWidth + dSideWideningWidth), -dPave4Depth + (vLeftWidth + dSideWideningWidth) * dLeftLaneSlope, CodesSpecific.Codes.ETWBase.Code);
            Link link50 = ContextCorridorState.Links.Add(point13, point15, CodesSpecific.Codes.Base.Code);
            Link link60 = ContextCorridorState.Links.Add(point7, point13, "");
            Link link7_point15 = ContextCorridorState.Links.Add(point8, point15, "");
            Link[] linkCodes4 = { link11, link7_point15, link50, link60 };
            // The layer between the Pave3 and Pave4 depths is coded "Pave4", and the next layer
            // down gets the Base code.
            Shape newShapeBase1 = ContextCorridorState.Shapes.Add(linkCodes4, "Pave4");
            Point pointSB1 = ContextCorridorState.Points.Add(0.0, -dBaseDepth, "Crown_SB");
            Point pointSB2 = ContextCorridorState.Points.Add(dSign * (vLeftWidth + dSideWideningWidth), -dBaseDepth + (vLeftWidth + dSideWideningWidth) * dLeftLaneSlope, "ETW_SB");
            Link linkSB = ContextCorridorState.Links.Add(pointSB1, pointSB2, "SB");
            Link linkSB1 = ContextCorridorState.Links.Add(point13, pointSB1, "");
            Link linkSB2 = ContextCorridorState.Links.Add(point15, pointSB2, "");
            Link[] linkCodesSB = { link50, linkSB2, linkSB, linkSB1 };
            Shape newShapeBase2 = ContextCorridorState.Shapes.Add(linkCodesSB, CodesSpecific.Codes.Base.Code);
            Point point16 = ContextCorridorState.Points.Add(0.0, -dSubbaseDepth, CodesSpecific.Codes.CrownSub.Code);
            // Only the subbase bottom follows the subbase slope, so the subbase is the one layer
            // whose thickness changes across the width.
            Point point17 = ContextCorridorState.Points.Add(dSign * (vLeftWidth + dSideWideningWidth), -dSubbaseDepth + (vLeftWidth + dSideWideningWidth) * dLeftSubbaseSlope, CodesSpecific.Codes.ETWSub.Code);
            Link link10 = ContextCorridorState.Links.Add(point16, point17, new[] { CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code, CodesSpecific.Codes.Subbase1.Code });
            Link link70 = ContextCorridorState.Links.Add(pointSB1, point16, "");
            Link link90 = ContextCorridorState.Links.Add(pointSB2, point17, "");
            Link[] linkCodes5 = { linkSB, link90, link10, link70 };
            Shape newShapeSubbase = ContextCorridorState.Shapes.Add(linkCodes5, CodesSpecific.Codes.SubBase.Code);

            // Taken from the outer points just drawn, so it reflects the slope difference. With
            // the default slopes, width 4.25 and thickness 0.25, it is 0.25 + 4.25 * 0.005, about
            // 0.271.
            double dOutsideLeftSubbaseDepth = pointSB2.Elevation - point17.Elevation;
            // Equals the shared crown thickness chosen above.
            double dInsideSubbaseDepth = pointSB1.Elevation - point16.Elevation;
            // Right side: the same layer sequence, built with the right width, right widening and
            // right slopes.
            dSign = 1.0;
            // dSideWideningWidth now holds the right widening width for the right side.
            dSideWideningWidth = dRightWideningWidth;
            // Crown points are reused rather than added again, so both sides hang from one crown
            // column.
            Point t_point1 = point1; //Point1 will be reused
            Point t_point2 = ContextCorridorState.Points.Add(0.0, 0.0, "");
            Point t_point3 = ContextCorridorState.Points.Add(dSign * (vRightWidth + dSideWideningWidth), (vRightWidth + dSideWideningWidth) * dRightLaneSlope, CodesSpecific.Codes.ETW.Code);
            Link t_link1 = ContextCorridorState.Links.Add(t_point1, t_point3, new[] { CodesSpecific.Codes.Top.Code, CodesSpecific.Codes.Pave.Code });
            Point t_point4 = point4; //Point4 will be reused
            Point t_point5 = ContextCorridorState.Points.Add(dSign * (vRightWidth + dSideWideningWidth), -dPave1Depth + (vRightWidth + dSideWideningWidth) * dRightLaneSlope, CodesSpecific.Codes.ETWPave2.Code);
            Link t_link9 = ContextCorridorState.Links.Add(t_point4, t_point5, CodesSpecific.Codes.Pave2.Code);
            Link t_link3 = ContextCorridorState.Links.Add(t_point1, t_point4, "");
            Link t_link4 = ContextCorridorState.Links.Add(t_point3, t_point5, "");
            Link[] t_linkCodes1 = { t_link1, t_link4, t_link9, t_link3 };
            Shape t_newShapePave1 = ContextCorridorState.Shapes.Add(t_linkCodes1, CodesSpecific.Codes.Pave1.Code);
            Point t_point10 = point10; //point 10 will be reued
            Point t_point11 = ContextCorridorState.Points.Add(dSign * (vRightWidth + dSideWideningWidth), -dPave2Depth + (vRightWidth + dSideWideningWidth) * dRightLaneSlope, CodesSpecific.Codes.ETWPave3.Code);
            Link t_link2 = ContextCorridorState.Links.Add(t_point10, t_point11, CodesSpecific.Codes.Pave3.Code);
            Link t_link5 = ContextCorridorState.Links.Add(t_point4, t_point10, "");
            Link t_link6 = ContextCorridorState.Links.Add(t_point5, t_point11, "");
            Link[] t_linkCodes2 = { t_link9, t_link6, t_link2, t_link5 };
            Shape t_newShapePave2 = ContextCorridorState.Shapes.Add(t_linkCodes2, CodesSpecific.Codes.Pave2.Code);
            Point t_point7 = point7; //Point-7 will be reused
            Point t_point8 = ContextCorridorState.Points.Add(dSign * (vRightWidth + dSideWideningWidth), -dPave3Depth + (vRightWidth + dSideWideningWidth) * dRightLaneSlope, "ETW_Pave4");
            Link t_link11 = ContextCorridorState.Links.Add(t_point7, t_point8, "Pave4");
            Link t_link7 = ContextCorridorState.Links.Add(t_point10, t_point7, "");
            Link t_link8 = ContextCorridorState.Links.Add(t_point11, t_point8, "");
            Link[] t_linkCodes3 = { t_link2, t_link8, t_link11, t_link7 };
            Shape t_newShapePave3 = ContextCorridorState.Shapes.Add(t_linkCodes3, CodesSpecific.Codes.Pave3.Code);
            Point t_point13 = point13; //Point 13 will be reused
            Point t_point15 = ContextCorridorState.Points.Add(dSign * (vRightWidth + dSideWideningWidth), -dPave4Depth + (vRightWidth + dSideWideningWidth) * dRightLaneSlope, CodesSpecific.Codes.ETWBase.Code);
            Link t_link50 = ContextCorridorState.Links.Add(t_point13, t_point15, CodesSpecific.Codes.Base.Code);
            Link t_link60 = ContextCorridorState.Links.Add(t_point7, t_point13, "");
            Link t_link7_point15 = ContextCorridorState.Links.Add(t_point8, t_point15, "");
            Link[] t_linkCodes4 = { t_link11, t_link7_point15, t_link50, t_link60 };
            Shape t_newShapeBase1 = ContextCorridorState.Shapes.Add(t_linkCodes4, "Pave4");
            Point t_pointSB1 = pointSB1; //Crown_SB point will be reused
            Point t_pointSB2 = ContextCorridorState.Points.Add(dSign * (vRightWidth + dSideWideningWidth), -dBaseDepth + (vRightWidth + dSideWideningWidth) * dRightLaneSlope, "ETW_SB");
            Link t_linkSB = ContextCorridorState.Links.Add(t_pointSB1, t_pointSB2, "SB");
            Link t_linkSB1 = ContextCorridorState.Links.Add(t_point13, t_pointSB1, "");
            Link t_linkSB2 = ContextCorridorState.Links.Add(t_point15, t_pointSB2, "");
            Link[] t_linkCodesSB = { t_link50, t_linkSB2, t_linkSB, t_linkSB1 };
            Shape t_newShapeBase2 = ContextCorridorState.Shapes.Add(t_linkCodesSB, CodesSpecific.Codes.Base.Code);
            Point t_point16 = point16; //Point-16 will be reused
            // As on the left, only this bottom point follows the subbase slope.
            Point t_point17 = ContextCorridorState.Points.Add(dSign * (vRightWidth + dSideWideningWidth), -dSubbaseDepth + (vRightWidth + dSideWideningWidth) * dRightSubbaseSlope, CodesSpecific.Codes.ETWSub.Code);
            Link t_link10 = ContextCorridorState.Links.Add(t_point16, t_point17, new[] { CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code, CodesSpecific.Codes.Subbase1.Code });
            Link t_link70 = ContextCorridorState.Links.Add(t_pointSB1, t_point16, "");
            Link t_link90 = ContextCorridorState.Links.Add(t_pointSB2, t_point17, "");
            Link[] t_linkCodes5 = { t_linkSB, t_link90, t_link10, t_link70 };
            Shape t_newShapeSubbase = ContextCorridorState.Shapes.Add(t_linkCodes5, CodesSpecific.Codes.SubBase.Code);

            // Differs from the left value whenever the sides' slopes or widened widths differ.
            double dOutsideRightSubbaseDepth = t_pointSB2.Elevation - t_point17.Elevation;
            #endregion

            #region Optional things such as Parameters and Warning/Error
            // The outputs repeat the names declared in GetOutputParameters and now hold this
            // station's values.
            ParamDoubleCollection p_paramsDouble = ContextCorridorState.ParamsDouble;
            ParamDouble item;
            // Reports the final slopes, after any target or superelevation change, and not the
            // input slopes.
            item = p_paramsDouble.Add("Left Lane Slope", dLeftLaneSlope);
            item.Access = ParamAccessType.Output;
            item.TypeInfo = TypeInfoDouble.Slope;
            item.DisplayName = ResourceLoader.LoadString(5514);
            item = p_paramsDouble.Add("Left Subbase Slope", dLeftSubbaseSlope);
            item.Access = ParamAccessType.Output;
            item.TypeInfo = TypeInfoDouble.Slope;
            item.DisplayName = ResourceLoader.LoadString(5515);
            item = p_paramsDouble.Add("Right Lane Slope", dRightLaneSlope);
            item.Access = ParamAccessType.Output;
            item.TypeInfo = TypeInfoDouble.Slope;
            item.DisplayName = ResourceLoader.LoadString(5516);
            item = p_paramsDouble.Add("Right Subbase Slope", dRightSubbaseSlope);
            item.Access = ParamAccessType.Output;
            item.TypeInfo = TypeInfoDouble.Slope;
            item.DisplayName = ResourceLoader.LoadString(5517);
            // Depth outputs report each layer's own input thickness, not the cumulative depths
            // used for drawing.
            IParam p_item = p_paramsDouble.Add("Pave1 Depth", vPave1Depth);
            p_item.Access = ParamAccessType.Output;
            p_item.DisplayName = ResourceLoader.LoadString(5518);
            p_item = p_paramsDouble.Add("Pave2 Depth", vPave2Depth);
            p_item.Access = ParamAccessType.Output;
            p_item.DisplayName = ResourceLoader.LoadString(5519);
            p_item = p_paramsDouble.Add("Pave3 Depth", vPave3Depth);
            p_item.Access = ParamAccessType.Output;
            p_item.DisplayName = ResourceLoader.LoadString(5520);
            p_item = p_paramsDouble.Add("Pave4 Depth", vPave4Depth);
            p_item.Access = ParamAccessType.Output;
            p_item.DisplayName = ResourceLoader.LoadString(5521);
            p_item = p_paramsDouble.Add("Base Depth", vBaseDepth);
            p_item.Access = ParamAccessType.Output;
            p_item.DisplayName = ResourceLoader.LoadString(5522);
            // The outside depths come from the edge measurements above, and the inside depth is
            // the shared crown thickness.
            p_item = p_paramsDouble.Add("Left Outside Subbase Depth", dOutsideLeftSubbaseDepth);
            p_item.Access = ParamAccessType.Output;
            p_item.DisplayName = ResourceLoader.LoadString(5523);
            p_item = p_paramsDouble.Add("Right Outside Subbase Depth", dOutsideRightSubbaseDepth);
            p_item.Access = ParamAccessType.Output;
            p_item.DisplayName = ResourceLoader.LoadString(5524);
            p_item = p_paramsDouble.Add("Inside Subbase Depth", dInsideSubbaseDepth);
            p_item.Access = ParamAccessType.Output;
            p_item.DisplayName = ResourceLoader.LoadString(5525);
            #endregion
        }
    }
}
