/*
 * Builds one side of a paved lane cross-section for a Civil 3D corridor. The geometry is a sloped
 * top running from the crown out to the lane edge, with pavement, base and subbase layers stacked
 * below it as coded points, links and shapes. DrawImplement runs for each station: it validates
 * the inputs, reads the alignment and origin, and resolves the optional width and
 * outside-elevation targets. In Design mode it also derives an extra curve widening from the
 * alignment geometry, and a lane slope from either the elevation target or the superelevation
 * helper. getWideningWidth depends on the oAlignment and oOrigin fields that DrawImplement sets
 * first, and it calls the two neighbour-radius helpers to look across entity boundaries.
 * GetLogicalNames and GetOutputParameters register the target and output names that DrawImplement
 * later reads and refills, so those strings must match in both places.
 */
using System;
using System.Linq;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.Runtime;
using Shape = Autodesk.Civil.DatabaseServices.Shape;

namespace C3DCzechSubassembly
{
    /// <summary>
    /// Points are placed relative to the origin at the crown, with x running outward and y
    /// vertical. Every outer-edge point uses the same widened x. The subbase break point uses the
    /// inner strip width without any widening.
    /// </summary>
    public class DividedLaneOutsideSuperCSY : SubassemblyBase
    {
        /// <summary>
        /// Input choice that switches curve widening on or off. With No, getWideningWidth is not
        /// called and the lane keeps its input width.
        /// </summary>
        enum Widening { Yes, No };
        /// <summary>
        /// Read from oAlignmentId only in Design mode, inside DrawImplement. getWideningWidth and
        /// both radius helpers dereference it, so they may only run after that read.
        /// </summary>
        private Alignment oAlignment;
        /// <summary>
        /// Filled by Utility.GetAlignmentAndOrigin at the start of each DrawImplement call. The
        /// origin supplies the station, offset and elevation that the width target, widening and
        /// slope calculations are measured from.
        /// </summary>
        private ObjectId oAlignmentId;
        private PointInMem oOrigin;
        /// <summary>
        /// Offset target named Width. When it lies on the correct side of the origin, its distance
        /// replaces the Width input for this station.
        /// </summary>
        private WidthOffsetTarget WidthTarget;
        /// <summary>
        /// Elevation target. When present, it sets the lane slope so the lane edge meets the target
        /// elevation, and it takes priority over superelevation.
        /// </summary>
        private SlopeElevationTarget OutsideEleTarget;
        /// <summary>
        /// Looked up with the lane width, a curve radius and a ratio to get the extra width on
        /// curves. Filled from an XML file when that load succeeds, otherwise left empty (no widening).
        /// </summary>
        wideningTable m_wideningTable;
        /// <summary>
        /// Asked for the lane and subbase slopes at a station and side, only in Design mode when no
        /// outside elevation target is set.
        /// </summary>
        private SuperelevationClass m_superElevation;
        /// <summary>
        /// Right or Left. It sets the sign of every horizontal offset and the alignment side that
        /// superelevation is read for.
        /// </summary>
        private InputParameter<PlacementSide> vSide;
        /// <summary>
        /// Full lane width from the crown to the edge. Widening is added on top of it, and a valid
        /// Width target overrides it.
        /// </summary>
        private InputParameter<double> vWidth;
        private InputParameter<double> vOutsideTravelLaneWidth;
        private InputParameter<double> vInsideTravelLaneWidth;
        /// <summary>
        /// Together with InsideLaneGuidelineWidth, this strip next to the crown is excluded from
        /// SBWidth, and the sum of the two gives the x of the subbase break point.
        /// </summary>
        private InputParameter<double> vInsideLanePavedShoulderWidth;
        private InputParameter<double> vInsideLaneGuidelineWidth;
        /// <summary>
        /// Slope of the subbase bottom between the crown and the break point. The geometry applies
        /// it with its sign reversed, so the default -0.06 makes the bottom rise 0.06 per unit
        /// going outward.
        /// </summary>
        private InputParameter<double> vSubbaseSlopefromSubbaseBreakPoint;
        private InputParameter<Widening> vWidening;
        /// <summary>
        /// Used as entered only outside Design mode. In Design mode the working copy is replaced by
        /// the target slope or by the superelevation slope.
        /// </summary>
        private InputParameter<double> vLaneSlope;
        /// <summary>
        /// Slope of the subbase bottom outside the break point. In Design mode without an elevation
        /// target, the superelevation helper can overwrite the working copy.
        /// </summary>
        private InputParameter<double> vSubbaseSlope;
        /// <summary>
        /// The four pavement depths, the base depth and the subbase depth are stacked from the top
        /// down. The pavement depths are not checked, so zero is accepted and gives a layer of zero
        /// thickness.
        /// </summary>
        private InputParameter<double> vPave1Depth;
        private InputParameter<double> vPave2Depth;
        private InputParameter<double> vPave3Depth;
        private InputParameter<double> vPave4Depth;
        private InputParameter<double> vBaseDepth;
        private InputParameter<double> vSubbaseDepth;

        public DividedLaneOutsideSuperCSY()
        {
            vSide = new InputParameter<PlacementSide>("Side", PlacementSide.Right, ContextCorridorState);
            vWidth = new InputParameter<double>("Width", 7.75, ContextCorridorState);
            vOutsideTravelLaneWidth = new InputParameter<double>("OutsideTravelLaneWidth", 3.5, ContextCorridorState);
            vInsideTravelLaneWidth = new InputParameter<double>("InsideTravelLaneWidth", 3.5, ContextCorridorState);
            vInsideLanePavedShoulderWidth = new InputParameter<double>("InsideLanePavedShoulderWidth", 0.25, ContextCorridorState);
            vInsideLaneGuidelineWidth = new InputParameter<double>("InsideLaneGuidelineWidth", 0.25, ContextCorridorState); 
            vSubbaseSlopefromSubbaseBreakPoint = new InputParameter<double>("SubbaseSlopefromSubbaseBreakPoint", -0.06, ContextCorridorState); 
            // Widening is on by default, so Design-mode draws on curves add width unless this
            // input is set to No.
            vWidening = new InputParameter<Widening>("Widening", Widening.Yes, ContextCorridorState);
            vLaneSlope = new InputParameter<double>("LaneSlope", -0.025, ContextCorridorState);
            vSubbaseSlope = new InputParameter<double>("SubbaseSlope", -0.030, ContextCorridorState);
            vPave1Depth = new InputParameter<double>("Pave1Depth", 0.05, ContextCorridorState);
            vPave2Depth = new InputParameter<double>("Pave2Depth", 0.05, ContextCorridorState);
            vPave3Depth = new InputParameter<double>("Pave3Depth", 0, ContextCorridorState);
            vPave4Depth = new InputParameter<double>("Pave4Depth", 0, ContextCorridorState);
            vBaseDepth = new InputParameter<double>("BaseDepth", 0.15, ContextCorridorState);
            vSubbaseDepth = new InputParameter<double>("SubbaseDepth", 0.25, ContextCorridorState);

            // Built once per instance and reused for every station. Each set call in
            // getWideningWidth overwrites the lookup state left by the previous one.
            m_wideningTable = new wideningTable();
            // When the XML file cannot be loaded the table is emptied, so no widening is added.
            if (!m_wideningTable.initTableFromXmlFile())
                m_wideningTable.initWideningTable();

            m_superElevation = new SuperelevationClass();
        }

        /// <summary>
        /// Registers the two targets a user can assign. DrawImplement looks them up by exactly
        /// these names, and it treats a failed lookup as having no target.
        /// </summary>
        public override void GetLogicalNames()
        {
            // The base class registers its own logical names first, and these two are appended
            // after them.
            base.GetLogicalNames();

            ParamLongCollection paramLongs = ContextCorridorState.ParamsLong;
            ParamLong p = paramLongs.Add("Width", (int)ParamLogicalNameType.OffsetTarget);
            p.DisplayName = "5500";

            p = paramLongs.Add("Outside Elevation", (int)ParamLogicalNameType.ElevationTarget);
            p.DisplayName = "5501";
        }

        // Parameters we wish to output
        public override void GetOutputParameters()
        {
            // Declares each output with a placeholder value of 0. DrawImplement adds the same
            // names again with computed values, so a name changed here must also change there. The
            // three slopes are tagged as slope type, while the depths carry no type info.
            ParamDoubleCollection paramDoubles = ContextCorridorState.ParamsDouble;
            IParam p;
            ParamDouble dp;
            dp = paramDoubles.Add("Lane Slope", 0);
            dp.Access = ParamAccessType.Output;
            dp.TypeInfo = TypeInfoDouble.TypeSlope;
            dp.DisplayName = "5024";

            dp = paramDoubles.Add("Inside Subbase Slope", 0);
            dp.Access = ParamAccessType.Output;
            dp.TypeInfo = TypeInfoDouble.TypeSlope;
            dp.DisplayName = "5526";

            dp = paramDoubles.Add("Outside Subbase Slope", 0);
            dp.Access = ParamAccessType.Output;
            dp.TypeInfo = TypeInfoDouble.TypeSlope;
            dp.DisplayName = "5527";

            // The depth outputs are handled through IParam because only Access and DisplayName are
            // set on them.
            p = paramDoubles.Add("Pave1 Depth", 0);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5503";

            p = paramDoubles.Add("Pave2 Depth", 0);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5504";

            p = paramDoubles.Add("Pave3 Depth", 0);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5505";

            p = paramDoubles.Add("Pave4 Depth", 0);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5506";

            p = paramDoubles.Add("Base Depth", 0);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5507";

            // The outside and inside subbase depths are thicknesses measured from the drawn points
            // at the lane edge and at the crown, not the SubbaseDepth input.
            p = paramDoubles.Add("Outside Subbase Depth", 0);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5508";

            p = paramDoubles.Add("Inside Subbase Depth", 0);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5509";
        }

        // Validate Input Values
        private void ValidateInputParameters()
        {
            // Width
            if (vWidth <= 0)
            {
                // Each check records a warning and resets the input to its declared default, so
                // drawing continues with a usable value. Only these six inputs are checked; the
                // slopes, Widening and the five remaining depths pass through as entered.
                RecordWarning(CannedCorridorError.BadProfileFeature, ResourceLoader.LoadString(5010));
                // Writing the default back changes the value for the rest of this draw, so every
                // later use of vWidth sees the corrected number.
                vWidth.Value = vWidth.DefaultValue;
            }

            // Traffic Lane Width
            if (vOutsideTravelLaneWidth <= 0)
            {
                RecordWarning(CannedCorridorError.BadProfileFeature, ResourceLoader.LoadString(5012));
                vOutsideTravelLaneWidth.Value = vOutsideTravelLaneWidth.DefaultValue;
            }

            // Inside Travel Lane Width
            if (vInsideTravelLaneWidth <= 0)
            {
                RecordWarning(CannedCorridorError.BadProfileFeature, ResourceLoader.LoadString(5040));
                vInsideTravelLaneWidth.Value = vInsideTravelLaneWidth.DefaultValue;
            }

            // Paved Shoulder Width
            if (vInsideLanePavedShoulderWidth <= 0)
            {
                RecordWarning(CannedCorridorError.BadProfileFeature, ResourceLoader.LoadString(5014));
                // Replacing a non-positive shoulder or guideline width keeps the inner strip wider
                // than zero, so the subbase break point never falls on the crown.
                vInsideLanePavedShoulderWidth.Value = vInsideLanePavedShoulderWidth.DefaultValue;
            }

            // Guideline Width
            if (vInsideLaneGuidelineWidth <= 0)
            {
                RecordWarning(CannedCorridorError.BadProfileFeature, ResourceLoader.LoadString(5016));
                vInsideLaneGuidelineWidth.Value = vInsideLaneGuidelineWidth.DefaultValue;
            }

            // Subbase Depth
            if (vSubbaseDepth <= 0)
            {
                // The subbase depth is the starting thickness that subBaseDip is built from in
                // DrawImplement.
                RecordWarning(CannedCorridorError.BadProfileFeature, ResourceLoader.LoadString(5038));
                vSubbaseDepth.Value = vSubbaseDepth.DefaultValue;
            }
        }

        /// <summary>
        /// Returns the arc radius of the entity that follows the given one. It returns 0 when that
        /// entity is not an Arc, CurveSpiral or CurveSpiralSpiral. Any exception from the lookup or
        /// the casts is swallowed and also yields 0, so callers treat 0 as meaning no adjacent
        /// curve.
        /// </summary>
        double getNextArcRadius(AlignmentEntity currentAlignEntity)
        {
            double nextArcRadius = 0.0;

            try
            {
                // EntityAfter is an id, so the neighbour is resolved through the alignment's
                // entity collection, and oAlignment must already be set.
                AlignmentEntity nextAlignEntity = oAlignment.Entities.EntityAtId(currentAlignEntity.EntityAfter);

                switch (nextAlignEntity.EntityType)
                {
                    case AlignmentEntityType.Arc:
                        AlignmentArc arc = (AlignmentArc)nextAlignEntity;
                        nextArcRadius = arc.Radius;
                        break;
                    // For these grouped entities only the radius of the arc sub-entity is used;
                    // the spiral data is ignored.
                    case AlignmentEntityType.CurveSpiral:
                        AlignmentSCS scs = (AlignmentSCS)nextAlignEntity;
                        AlignmentSubEntityArc arc2 = scs.Arc;
                        nextArcRadius = arc2.Radius;
                        break;
                    case AlignmentEntityType.CurveSpiralSpiral:
                        AlignmentSSCSS ssccs = (AlignmentSSCSS)nextAlignEntity;
                        AlignmentSubEntityArc arc3 = ssccs.Arc;
                        nextArcRadius = arc3.Radius;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
            }
            // Every caller tests for a radius greater than 0, so 0 drops the candidate.
            return nextArcRadius;
        }

        /// <summary>
        /// Mirror of getNextArcRadius for the entity before the given one. It recognises
        /// SpiralCurve and SpiralSpiralCurve instead of CurveSpiral and CurveSpiralSpiral, so a
        /// previous entity of any other type contributes 0.
        /// </summary>
        double getPrevArcRadius(AlignmentEntity currentAlignEntity)
        {
            double prevArcRadius = 0.0;
            try
            {
                AlignmentEntity prevAlignEntity = oAlignment.Entities.EntityAtId(currentAlignEntity.EntityBefore);

                switch (prevAlignEntity.EntityType)
                {
                    case AlignmentEntityType.Arc:
                        AlignmentArc arc = (AlignmentArc)prevAlignEntity;
                        prevArcRadius = arc.Radius;
                        break;
                    case AlignmentEntityType.SpiralCurve:
                        AlignmentSCS scs = (AlignmentSCS)prevAlignEntity;
                        AlignmentSubEntityArc arc2 = scs.Arc;
                        prevArcRadius = arc2.Radius;
                        break;
                    case AlignmentEntityType.SpiralSpiralCurve:
                        AlignmentSSCSS ssccs = (AlignmentSSCSS)prevAlignEntity;
                        AlignmentSubEntityArc arc3 = ssccs.Arc;
                        prevArcRadius = arc3.Radius;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
            }
            return prevArcRadius;
        }

        /// <summary>
        /// Computes the extra lane width at the origin station from the curve geometry around it.
        /// Each case sets up to two candidates, each a radius paired with a ratio. A ratio of 1 is
        /// used on a circular arc, while linear ratios along spirals or along the 80 units of
        /// tangent next to a curve ramp the widening in or out. The result is 0 when there is no
        /// entity, no case applies, or no candidate has both a positive radius and a positive
        /// ratio.
        /// </summary>
        double getWideningWidth()
        {
            // Station of the corridor origin, which DrawImplement fills before calling this
            // method.
            double currentStation = oOrigin.Station;
            AlignmentEntity alignEntity = oAlignment.Entities.EntityAtStation(currentStation);
            // No entity at the station means no widening.
            if (alignEntity == null)
                return 0.0;

            // A pair with a zero radius or zero ratio is skipped at the end. The initial values
            // leave both pairs unused.
            double arcRadius1 = 0.0, fRatio1 = 0.0, arcRadius2 = 0.0, fRatio2 = 0.0;

            switch (alignEntity.EntityType)
            {
                // On a simple arc the widening is full (ratio 1) and uses the smallest of the
                // arc's own radius and any positive neighbour radius. For example, an arc of
                // radius 300 after an arc of radius 250 is widened as if its radius were 250.
                case AlignmentEntityType.Arc:
                    AlignmentArc arc = (AlignmentArc)alignEntity;
                    arcRadius1 = arc.Radius;
                    double prevRadius = getPrevArcRadius(alignEntity);
                    if (prevRadius > 0.0 && prevRadius < arcRadius1)
                        arcRadius1 = prevRadius;
                    double nextRadius = getNextArcRadius(alignEntity);
                    if (nextRadius > 0.0 && nextRadius < arcRadius1)
                        arcRadius1 = nextRadius;
                    fRatio1 = 1.0;
                    break;
                // Curve then spiral out: the ratio is 1 up to the arc end. On the spiral this
                // curve's ratio falls linearly while a following curve, if any, gets the
                // complementary ratio. For a spiral from 1000 to 1060 at station 1015, fRatio1 is
                // 45/60 = 0.75 and fRatio2 is 15/60 = 0.25.
                case AlignmentEntityType.CurveSpiral:
                    AlignmentSCS scs = (AlignmentSCS)alignEntity;
                    AlignmentSubEntityArc arc2 = scs.Arc;
                    arcRadius1 = arc2.Radius;
                    double prevRadius2 = getPrevArcRadius(alignEntity);
                    if (prevRadius2 > 0.0 && prevRadius2 < arcRadius1)
                        arcRadius1 = prevRadius2;
                    if (currentStation <= arc2.EndStation)
                    {
                        fRatio1 = 1.0;
                    }
                    else
                    {
                        AlignmentSubEntitySpiral spiral = scs.SpiralOut;
                        fRatio1 = ((spiral.EndStation - currentStation) / spiral.Length);
                        arcRadius2 = getNextArcRadius(alignEntity);
                        if (arcRadius2 > 0.0)
                            fRatio2 = (currentStation - spiral.StartStation) / spiral.Length;
                    }
                    break;
                // Arc followed by two spirals: on Spiral3 the arc's ratio falls toward its end.
                // Past Spiral3 the radius switches to the next curve and the ratio rises along
                // Spiral4. Without a next curve, arcRadius1 becomes 0 there and no widening
                // results.
                case AlignmentEntityType.CurveSpiralSpiral:
                    AlignmentSSCSS ssccs = (AlignmentSSCSS)alignEntity;
                    AlignmentSubEntityArc arc3 = ssccs.Arc;
                    arcRadius1 = arc3.Radius;
                    double prevRadius3 = getPrevArcRadius(alignEntity);
                    if (prevRadius3 > 0.0 && prevRadius3 < arcRadius1)
                        arcRadius1 = prevRadius3;
                    if (currentStation <= arc3.EndStation)
                    {
                        fRatio1 = 1.0;
                    }
                    else
                    {
                        AlignmentSubEntitySpiral spiral = ssccs.Spiral3;
                        if (currentStation <= spiral.EndStation)
                            fRatio1 = (spiral.EndStation - currentStation) / spiral.Length;
                        else
                        {
                            arcRadius1 = getNextArcRadius(alignEntity);
                            if (arcRadius1 > 0.0)
                            {
                                spiral = ssccs.Spiral4;
                                fRatio1 = (currentStation - spiral.StartStation) / spiral.Length;
                            }
                        }
                    }
                    break;
                // On a tangent, the previous curve's widening runs out over the first 80 units and
                // the next curve's widening runs in over the last 80 units. A station 20 units
                // past the start, after a curve, gives fRatio1 = (80 - 20) / 80 = 0.75. Beyond 80
                // units the pair stays unused.
                case AlignmentEntityType.Line:
                    AlignmentLine line = (AlignmentLine)alignEntity;
                    double prevRadius4 = getPrevArcRadius(alignEntity);
                    if (prevRadius4 > 0.0)
                    {
                        double distance = currentStation - line.StartStation;
                        if (distance < 80.0)
                        {
                            arcRadius1 = prevRadius4;
                            fRatio1 = (80.0 - distance) / 80.0;
                        }
                    }
                    // arcRadius2 keeps the next radius even when the station is 80 or more units
                    // from the tangent end, but fRatio2 then stays 0 and the pair is skipped.
                    arcRadius2 = getNextArcRadius(alignEntity);
                    if (arcRadius2 > 0.0)
                    {
                        double distance = line.EndStation - currentStation;
                        if (distance < 80.0)
                        {
                            fRatio2 = (80.0 - distance) / 80.0;
                        }
                    }
                    break;
                // Tangent followed by a spiral out: within 80 units of the tangent start the
                // previous curve runs out. Otherwise, once the station is on the spiral, the ratio
                // rises toward the next curve along the spiral length. Between those two zones no
                // widening applies.
                case AlignmentEntityType.LineSpiral:
                    AlignmentSTS sts = (AlignmentSTS)alignEntity;
                    AlignmentSubEntityLine tangent = sts.Tangent;
                    AlignmentSubEntitySpiral spiralOut1 = sts.SpiralOut;
                    double prevRadius5 = getPrevArcRadius(alignEntity);
                    if (prevRadius5 > 0.0 && currentStation <= tangent.EndStation &&
                        (currentStation - tangent.StartStation) < 80.0)
                    {
                        arcRadius1 = prevRadius5;
                        fRatio1 = (80.0 - (currentStation - tangent.StartStation)) / 80.0;
                    }
                    else
                    {
                        double nextRadius3 = getNextArcRadius(alignEntity);
                        if (nextRadius3 > 0.0 && currentStation >= spiralOut1.StartStation)
                        {
                            arcRadius1 = nextRadius3;
                            fRatio1 = (currentStation - spiralOut1.StartStation) / spiralOut1.Length;
                        }
                    }
                    break;
                // A lone spiral is split between its neighbours. The previous curve's ratio falls
                // from 1 at the spiral start to 0 at its end, and the next curve's ratio rises the
                // other way.
                case AlignmentEntityType.Spiral:
                    AlignmentSpiral spiral0 = (AlignmentSpiral)alignEntity;
                    double prevRadius6 = getPrevArcRadius(alignEntity);
                    if (prevRadius6 > 0.0)
                    {
                        arcRadius1 = prevRadius6;
                        fRatio1 = (spiral0.EndStation - currentStation) / spiral0.Length;
                    }
                    arcRadius2 = getNextArcRadius(alignEntity);
                    if (arcRadius2 > 0.0)
                    {
                        fRatio2 = (currentStation - spiral0.StartStation) / spiral0.Length;
                    }
                    break;
                // Spiral in then curve, the mirror of the curve-spiral case: full widening from
                // the arc start on, and on the spiral a rising ratio for this arc and a falling
                // one for the previous curve. The arc radius is reduced to a smaller positive next
                // radius.
                case AlignmentEntityType.SpiralCurve:
                    AlignmentSCS scc = (AlignmentSCS)alignEntity;
                    AlignmentSubEntityArc arc4 = scc.Arc;
                    arcRadius1 = arc4.Radius;
                    double nextRadius5 = getNextArcRadius(alignEntity);
                    if (nextRadius5 > 0.0 && nextRadius5 < arcRadius1)
                        arcRadius1 = nextRadius5;
                    if (currentStation >= arc4.StartStation)
                    {
                        fRatio1 = 1.0;
                    }
                    else
                    {
                        AlignmentSubEntitySpiral spiral = scc.SpiralIn;
                        fRatio1 = (currentStation - spiral.StartStation) / spiral.Length;
                        arcRadius2 = getPrevArcRadius(alignEntity);
                        if (arcRadius2 > 0.0)
                            fRatio2 = (spiral.EndStation - currentStation) / spiral.Length;
                    }
                    break;
                // Three zones: full widening on the arc, a rising ratio on the entry spiral
                // against the previous curve, and a falling ratio on the exit spiral against the
                // next curve.
                case AlignmentEntityType.SpiralCurveSpiral:
                    AlignmentSCS cs = (AlignmentSCS)alignEntity;
                    AlignmentSubEntityArc arc5 = cs.Arc;
                    arcRadius1 = arc5.Radius;
                    if (currentStation >= arc5.StartStation && currentStation <= arc5.EndStation)
                    {
                        fRatio1 = 1.0;
                    }
                    else if (currentStation < arc5.StartStation)
                    {
                        AlignmentSubEntitySpiral spiral = cs.SpiralIn;
                        fRatio1 = (currentStation - spiral.StartStation) / spiral.Length;
                        arcRadius2 = getPrevArcRadius(alignEntity);
                        if (arcRadius2 > 0.0)
                            fRatio2 = (spiral.EndStation - currentStation) / spiral.Length;
                    }
                    else
                    {
                        AlignmentSubEntitySpiral spiral = cs.SpiralOut;
                        fRatio1 = (spiral.EndStation - currentStation) / spiral.Length;
                        arcRadius2 = getNextArcRadius(alignEntity);
                        if (arcRadius2 > 0.0)
                            fRatio2 = (currentStation - spiral.StartStation) / spiral.Length;
                    }
                    break;
                // Two arcs in one entity: each arc gets full widening with its own radius. On the
                // middle spiral the first arc's ratio falls while the second arc's ratio rises,
                // and the outer spirals blend with the previous and next entities.
                case AlignmentEntityType.SpiralCurveSpiralCurveSpiral:
                    AlignmentSCSCS sccs = (AlignmentSCSCS)alignEntity;
                    AlignmentSubEntityArc arc6 = sccs.Arc1;
                    AlignmentSubEntityArc arc7 = sccs.Arc2;
                    if (currentStation < arc6.StartStation)
                    {
                        arcRadius1 = arc6.Radius;
                        AlignmentSubEntitySpiral spiral = sccs.Spiral1;
                        fRatio1 = (currentStation - spiral.StartStation) / spiral.Length;
                        arcRadius2 = getPrevArcRadius(alignEntity);
                        if (arcRadius2 > 0.0)
                            fRatio2 = (spiral.EndStation - currentStation) / spiral.Length;
                    }
                    else if (currentStation <= arc6.EndStation)
                    {
                        arcRadius1 = arc6.Radius;
                        fRatio1 = 1.0;
                    }
                    else if (currentStation < arc7.StartStation)
                    {
                        arcRadius1 = arc6.Radius;
                        AlignmentSubEntitySpiral spiral = sccs.Spiral2;
                        fRatio1 = (spiral.EndStation - currentStation) / spiral.Length;
                        // Here the second candidate is the entity's own second arc, not a
                        // neighbour.
                        arcRadius2 = arc7.Radius;
                        if (arcRadius2 > 0.0)
                            fRatio2 = (currentStation - spiral.StartStation) / spiral.Length;
                    }
                    else if (currentStation <= arc7.EndStation)
                    {
                        arcRadius1 = arc7.Radius;
                        fRatio1 = 1.0;
                    }
                    else
                    {
                        arcRadius1 = arc7.Radius;
                        AlignmentSubEntitySpiral spiral = sccs.Spiral3;
                        fRatio1 = (spiral.EndStation - currentStation) / spiral.Length;
                        arcRadius2 = getNextArcRadius(alignEntity);
                        if (arcRadius2 > 0.0)
                            fRatio2 = (currentStation - spiral.StartStation) / spiral.Length;
                    }
                    break;
                // Six zones over two arcs: full widening on each arc, a falling ratio along
                // Spiral2, and a rising ratio along Spiral3 toward the second arc. Those two
                // middle zones carry only one candidate, and the outer spirals blend with the
                // neighbouring entities.
                case AlignmentEntityType.SpiralCurveSpiralSpiralCurveSpiral:
                    AlignmentSCSSCS ccsc = (AlignmentSCSSCS)alignEntity;
                    AlignmentSubEntityArc arc8 = ccsc.Arc1;
                    AlignmentSubEntityArc arc9 = ccsc.Arc2;
                    AlignmentSubEntitySpiral spiral2 = ccsc.Spiral2;
                    if (currentStation < arc8.StartStation)
                    {
                        arcRadius1 = arc8.Radius;
                        AlignmentSubEntitySpiral spiral = ccsc.Spiral1;
                        fRatio1 = (currentStation - spiral.StartStation) / spiral.Length;
                        arcRadius2 = getPrevArcRadius(alignEntity);
                        if (arcRadius2 > 0.0)
                            fRatio2 = (spiral.EndStation - currentStation) / spiral.Length;
                    }
                    else if (currentStation <= arc8.EndStation)
                    {
                        arcRadius1 = arc8.Radius;
                        fRatio1 = 1.0;
                    }
                    else if (currentStation <= spiral2.EndStation)
                    {
                        arcRadius1 = arc8.Radius;
                        AlignmentSubEntitySpiral spiral = ccsc.Spiral2;
                        fRatio1 = (spiral.EndStation - currentStation) / spiral.Length;
                    }
                    else if (currentStation < arc9.StartStation)
                    {
                        arcRadius1 = arc9.Radius;
                        AlignmentSubEntitySpiral spiral = ccsc.Spiral3;
                        fRatio1 = (currentStation - spiral.StartStation) / spiral.Length;
                    }
                    else if (currentStation <= arc9.EndStation)
                    {
                        arcRadius1 = arc9.Radius;
                        fRatio1 = 1.0;
                    }
                    else
                    {
                        arcRadius1 = arc9.Radius;
                        AlignmentSubEntitySpiral spiral = ccsc.Spiral4;
                        fRatio1 = (spiral.EndStation - currentStation) / spiral.Length;
                        arcRadius2 = getNextArcRadius(alignEntity);
                        if (arcRadius2 > 0.0)
                            fRatio2 = (currentStation - spiral.StartStation) / spiral.Length;
                    }
                    break;
                // Spiral in then tangent: on the spiral the previous curve's ratio falls to 0 at
                // the spiral end. Otherwise, within the last 80 units of the tangent, the next
                // curve's ratio rises to 1 at the tangent end. This 80-unit test includes its
                // boundary.
                case AlignmentEntityType.SpiralLine:
                    AlignmentSTS sts2 = (AlignmentSTS)alignEntity;
                    AlignmentSubEntityLine tangent2 = sts2.Tangent;
                    AlignmentSubEntitySpiral spiralIn0 = sts2.SpiralIn;
                    double oldRadius = getPrevArcRadius(alignEntity);
                    if (oldRadius > 0.0 && currentStation <= spiralIn0.EndStation)
                    {
                        arcRadius1 = oldRadius;
                        fRatio1 = (spiralIn0.EndStation - currentStation) / spiralIn0.Length;
                    }
                    else
                    {
                        double nextRadius8 = getNextArcRadius(alignEntity);
                        if (nextRadius8 > 0.0)
                        {
                            if (currentStation >= tangent2.StartStation &&
                                (tangent2.EndStation - currentStation) <= 80.0)
                            {
                                arcRadius1 = nextRadius8;
                                fRatio1 = (80.0 - (tangent2.EndStation - currentStation)) / 80.0;
                            }
                        }
                    }
                    break;
                // Spiral, tangent, spiral: widening applies only on the two spirals, blending with
                // the previous and the next curve. The tangent between them gets none, unlike the
                // plain Line case with its 80-unit ramps.
                case AlignmentEntityType.SpiralLineSpiral:
                    AlignmentSTS sls = (AlignmentSTS)alignEntity;
                    AlignmentSubEntityLine tangent3 = sls.Tangent;
                    AlignmentSubEntitySpiral spiralIn3 = sls.SpiralIn;
                    AlignmentSubEntitySpiral spiralOut3 = sls.SpiralOut;
                    if (currentStation <= tangent3.StartStation)
                    {
                        double prevRadius14 = getPrevArcRadius(alignEntity);
                        if (prevRadius14 > 0.0)
                        {
                            arcRadius1 = prevRadius14;
                            fRatio1 = (spiralIn3.EndStation - currentStation) / spiralIn3.Length;
                        }
                    }
                    else if (currentStation >= tangent3.EndStation)
                    {
                        double nextRadius14 = getNextArcRadius(alignEntity);
                        if (nextRadius14 > 0.0)
                        {
                            arcRadius1 = nextRadius14;
                            fRatio1 = (currentStation - spiralOut3.StartStation) / spiralOut3.Length;
                        }
                    }
                    break;
                // The concrete class is found by trying AlignmentSSCSS, then AlignmentSTS, then
                // AlignmentSCS, and the first and last spirals of the match are used. Up to the
                // end of the first spiral the previous curve runs out; after it, the next curve
                // runs in along the last spiral.
                case AlignmentEntityType.SpiralSpiral:
                    AlignmentSubEntitySpiral spiralIn, spiralOut;
                    AlignmentSSCSS sss = alignEntity as AlignmentSSCSS;
                    if (sss != null)
                    {
                        spiralIn = sss.Spiral1;
                        spiralOut = sss.Spiral4;
                    }
                    else
                    {
                        AlignmentSTS sts3 = alignEntity as AlignmentSTS;
                        if (sts3 != null)
                        {
                            spiralIn = sts3.SpiralIn;
                            spiralOut = sts3.SpiralOut;
                        }
                        else
                        {
                            AlignmentSCS scs2 = alignEntity as AlignmentSCS;
                            spiralIn = scs2.SpiralIn;
                            spiralOut = scs2.SpiralOut;
                        }
                    }
                    if (currentStation <= spiralIn.EndStation)
                    {
                        double oldRadius0 = getPrevArcRadius(alignEntity);
                        if (oldRadius0 > 0.0)
                        {
                            arcRadius1 = oldRadius0;
                            fRatio1 = (spiralIn.EndStation - currentStation) / spiralIn.Length;
                        }
                    }
                    else
                    {
                        double nextRadius10 = getNextArcRadius(alignEntity);
                        if (nextRadius10 > 0.0)
                        {
                            arcRadius1 = nextRadius10;
                            fRatio1 = (currentStation - spiralOut.StartStation) / spiralOut.Length;
                        }
                    }
                    break;
                // Two spirals then a curve: on Spiral1 the previous curve runs out, and on Spiral2
                // this entity's arc runs in. From the end of Spiral2 on, the widening is full. In
                // both later zones the arc radius is reduced to a smaller positive next radius.
                case AlignmentEntityType.SpiralSpiralCurve:
                    AlignmentSSCSS ssc = (AlignmentSSCSS)alignEntity;
                    AlignmentSubEntityArc arc11 = ssc.Arc;
                    AlignmentSubEntitySpiral spiral00 = ssc.Spiral1;
                    AlignmentSubEntitySpiral spiral01 = ssc.Spiral2;
                    if (currentStation < spiral00.EndStation)
                    {
                        double prevRadius11 = getPrevArcRadius(alignEntity);
                        if (prevRadius11 > 0.0)
                        {
                            arcRadius1 = prevRadius11;
                            fRatio1 = (spiral00.EndStation - currentStation) / spiral00.Length;
                        }
                    }
                    else if (currentStation < spiral01.EndStation)
                    {
                        arcRadius1 = arc11.Radius;
                        double nextRadius11 = getNextArcRadius(alignEntity);
                        if (nextRadius11 > 0.0 && nextRadius11 < arcRadius1)
                            arcRadius1 = nextRadius11;
                        fRatio1 = (currentStation - spiral01.StartStation) / spiral01.Length;
                    }
                    else
                    {
                        arcRadius1 = arc11.Radius;
                        double nextRadius12 = getNextArcRadius(alignEntity);
                        if (nextRadius12 > 0.0 && nextRadius12 < arcRadius1)
                            arcRadius1 = nextRadius12;
                        fRatio1 = 1.0;
                    }
                    break;
                // Spirals on both sides of one arc. In order along the station, the zones are:
                // run-out of the previous curve on Spiral1, run-in of the arc along Spiral2, full
                // widening on the arc, run-out along Spiral3, then run-in of the next curve along
                // Spiral4.
                case AlignmentEntityType.SpiralSpiralCurveSpiralSpiral:
                    AlignmentSSCSS ssccs2 = (AlignmentSSCSS)alignEntity;
                    AlignmentSubEntityArc arc12 = ssccs2.Arc;
                    AlignmentSubEntitySpiral spiral10 = ssccs2.Spiral1;
                    AlignmentSubEntitySpiral spiral11 = ssccs2.Spiral2;
                    AlignmentSubEntitySpiral spiral12 = ssccs2.Spiral3;
                    AlignmentSubEntitySpiral spiral13 = ssccs2.Spiral4;
                    if (currentStation < spiral10.EndStation)
                    {
                        double prevRadius12 = getPrevArcRadius(alignEntity);
                        if (prevRadius12 > 0.0)
                        {
                            arcRadius1 = prevRadius12;
                            fRatio1 = (spiral10.EndStation - currentStation) / spiral10.Length;
                        }
                    }
                    else if (currentStation < spiral11.EndStation)
                    {
                        arcRadius1 = arc12.Radius;
                        fRatio1 = (currentStation - spiral11.StartStation) / spiral11.Length;
                    }
                    else if (currentStation <= arc12.EndStation)
                    {
                        arcRadius1 = arc12.Radius;
                        fRatio1 = 1.0;
                    }
                    else if (currentStation <= spiral12.EndStation)
                    {
                        arcRadius1 = arc12.Radius;
                        fRatio1 = (spiral12.EndStation - currentStation) / spiral12.Length;
                    }
                    else
                    {
                        double nextRadius13 = getNextArcRadius(alignEntity);
                        if (nextRadius13 > 0.0)
                        {
                            arcRadius1 = nextRadius13;
                            fRatio1 = (currentStation - spiral13.StartStation) / spiral13.Length;
                        }
                    }
                    break;
                // Any other entity type adds no widening.
                default:
                    break;
            }

            // calculate the widening ratio
            double wideningWidth = 0;
            // The table is stateful: set stores the lane width, radius and ratio, and
            // getWideningWidth reads the result for that set. Each lookup must therefore be one
            // set followed by one get, in this order. The lane width used is the outside travel
            // lane width, not the full Width.
            if (arcRadius1 > 0 && fRatio1 > 0.0)
            {
                m_wideningTable.set(vOutsideTravelLaneWidth.Value, arcRadius1, fRatio1);
                wideningWidth = m_wideningTable.getWideningWidth();
            }
            // When a station blends two curves, the larger of the two widenings is kept, not their
            // sum.
            if (arcRadius2 > 0 && fRatio2 > 0.0)
            {
                m_wideningTable.set(vOutsideTravelLaneWidth.Value, arcRadius2, fRatio2);
                double wideningWidth2 = m_wideningTable.getWideningWidth();
                if (wideningWidth2 > wideningWidth)
                    wideningWidth = wideningWidth2;
            }

            return wideningWidth;
        }

        /// <summary>
        /// This routine defines all the links and shapes that
        /// will make up the right and left side.
        /// </summary>
        protected override void DrawImplement()
        {
            // Validation runs first so that every later calculation in this call sees the
            // corrected inputs.
            ValidateInputParameters();

            // Retrieve the Civil 3d extended data and transactioin manager
            TransactionManager tm = HostApplicationServices.WorkingDatabase.TransactionManager;

            // Get the alignment and origin values
            Utility.GetAlignmentAndOrigin(ContextCorridorState, ref oAlignmentId, ref oOrigin);

            // Get the different objects from the context object
            PointCollection pts = ContextCorridorState.Points;
            LinkCollection lnks = ContextCorridorState.Links;
            ShapeCollection shps = ContextCorridorState.Shapes;
            ParamOffsetTargetCollection aoTargets = ContextCorridorState.ParamsOffsetTarget;
            ParamElevationTargetCollection aeTargets = ContextCorridorState.ParamsElevationTarget;

            // Check offset targets, if any, for width
            if (ContextCorridorState.Mode == CorridorMode.Design)
            {
                // If the Width target lookup or the offset calculation throws, the catch treats it
                // as having no target and vWidth keeps its input value.
                try
                {
                    WidthTarget = aoTargets.Value("Width");
                    double dOffset, dGrade, dSuperOffset;
                    dOffset = dGrade = dSuperOffset = 0;
                    // dOffset comes back as the target's offset and is compared with the origin
                    // offset below. dGrade and dSuperOffset are not used.
                    Utility.CalcOffsetToThisAlignment(oAlignmentId, oOrigin.Station,
                        ref WidthTarget, AlignmentSide.Both, ref dOffset, ref dGrade, ref dSuperOffset);
                    // A target on or inside the origin for the chosen side would give zero or
                    // negative width, so it is reported and ignored. Otherwise the width becomes
                    // the distance: on the right, with the origin at offset 0 and the target at
                    // 8.2, the width is 8.2.
                    if ((vSide == PlacementSide.Right && dOffset <= oOrigin.Offset) ||
                        (vSide == PlacementSide.Left && dOffset >= oOrigin.Offset)) 
                    {
                        RecordWarning(CannedCorridorError.BadOffsetTarget, "Width");
                    }
                    else  // Use target
                        vWidth.Value = Math.Abs(dOffset - oOrigin.Offset);
                }
                catch (Exception)
                {
                    WidthTarget = null;
                }
                try
                {
                    // A failed lookup leaves the elevation target null, and the lane slope then
                    // comes from superelevation.
                    OutsideEleTarget = aeTargets.Value("Outside Elevation");
                }
                catch (Exception)
                {
                    OutsideEleTarget = null;                }
            }
            else
            {
                // Outside Design mode both targets are cleared, so targets resolved in an earlier
                // draw are not reused.
                WidthTarget = null;
                OutsideEleTarget = null;
            }

            // Widening stays 0 outside Design mode, or when the Widening input is No.
            double widening = 0.0;
            if (ContextCorridorState.Mode == CorridorMode.Design)
            {
                // oAlignment must be opened here, before getWideningWidth, which reads entities
                // and stations from it.
                oAlignment = tm.GetObject(oAlignmentId, OpenMode.ForRead,
                    false, false) as Alignment;
                if (vWidening == Widening.Yes)
                    widening = getWideningWidth();
            }

            // Working copies of the two slopes. Only these copies are replaced in Design mode; the
            // inputs themselves stay unchanged.
            double dLaneSlope = vLaneSlope.Value;
            double dSubbaseSlope = vSubbaseSlope.Value;

            if (ContextCorridorState.Mode == CorridorMode.Design)
            {
                if (OutsideEleTarget != null) // from Outside P-CSY
                {
                    double outEle = OutsideEleTarget.GetElevation(oAlignmentId, oOrigin.Station);
                    
                    // The target elevation at the origin station sets the lane edge height, so the
                    // lane slope is the rise over the widened width. With the origin at 100.20,
                    // the target at 100.00, and a width of 7.75 plus 0.25 widening, the slope is
                    // -0.20 / 8.00 = -0.025.
                    dLaneSlope = (outEle - oOrigin.Elevation) / (vWidth + widening);
                }
                else // from superelevation
                {
                    // The subassembly side is mapped to the alignment side used for
                    // superelevation. The input subbase slope is passed in, and both working
                    // slopes come back by reference.
                    AlignmentSide side = (vSide == PlacementSide.Left) ?
                        AlignmentSide.Left: AlignmentSide.Right;
                    m_superElevation.getSlope(oAlignment, oOrigin.Station, side, vSubbaseSlope.Value,
                        ref dLaneSlope, ref dSubbaseSlope);
                }
            }

            // 1 for right and -1 for left.
            double iSign = 1;
            // Every horizontal offset below is multiplied by iSign, so left placement mirrors the
            // right-hand geometry about the crown.
            if (vSide == PlacementSide.Left)
                iSign = -1;

            // Width from the subbase break point to the unwidened lane edge, outside the inner
            // strip of guideline and paved shoulder. With the defaults, 7.75 - 0.25 - 0.25 = 7.25.
            double SBWidth = vWidth - vInsideLaneGuidelineWidth - vInsideLanePavedShoulderWidth;

            // subBaseDip is the subbase thickness at the crown. It starts at the input depth and
            // grows when the lane falls more steeply than the subbase, so the subbase at the lane
            // edge keeps exactly the input depth.
            double subBaseDip = vSubbaseDepth;
            if (dLaneSlope < dSubbaseSlope) // superelevation inside the subbase
            {
                // Example with lane slope -0.05, subbase slope -0.03, SBWidth 7.25 and no
                // widening: 0.25 + 0.02 × 7.25 = 0.395.
                subBaseDip = vSubbaseDepth + (dSubbaseSlope - dLaneSlope) * (SBWidth + widening);
            }
            // This term offsets the inner strip's two slopes, so the subbase thickness at the
            // break point equals the value computed above. With the input defaults (lane -0.025,
            // break slope -0.06, strip 0.5), it adds 0.085 × 0.5 = 0.0425, giving 0.2925 at the
            // crown.
            subBaseDip += (-vSubbaseSlopefromSubbaseBreakPoint -
                dLaneSlope) * (vInsideLaneGuidelineWidth +
                vInsideLanePavedShoulderWidth); 

            // Cumulative depths below the top surface: each one marks the bottom of the named
            // layer, which is also the top of the next layer down. With the defaults the base
            // bottom lies 0.25 below the top, and the subbase bottom at the crown lies 0.5425
            // below it.
            double csSB_depth = vPave1Depth + vPave2Depth + vPave3Depth + vPave4Depth + vBaseDepth + subBaseDip;
            double csBase_depth = vPave1Depth + vPave2Depth + vPave3Depth + vPave4Depth + vBaseDepth;
            double csPave4_depth = vPave1Depth + vPave2Depth + vPave3Depth + vPave4Depth;
            double csPave3_depth = vPave1Depth + vPave2Depth + vPave3Depth;
            double csPave2_depth = vPave1Depth + vPave2Depth;
            double csPave1_depth = vPave1Depth;

            // Add the points:
            // CussBase Points
            Point CPoint = ContextCorridorState.Points.Add(0.0, 0.0, CodesSpecific.Codes.Crown.Code);
            Point CSBPoint1 = ContextCorridorState.Points.Add(0.0, 0.0, "");
            Point CSBPoint2 = ContextCorridorState.Points.Add(0.0, 0.0, "");
            Point CSBPoint3 = ContextCorridorState.Points.Add(0.0, 0.0, "");
            Point CSBPoint4 = ContextCorridorState.Points.Add(0.0, 0.0, "");
            // The top link runs from the crown at the origin to the lane edge at the widened
            // width, dropping by the width times the lane slope. With width 7.75, widening 0.25
            // and slope -0.025 on the right, the edge sits at (8.00, -0.20).
            Point SBPoint = ContextCorridorState.Points.Add(
                iSign * (vWidth + widening),
                (vWidth + widening) * dLaneSlope, CodesSpecific.Codes.ETW.Code);
            // Cubbase shape 
            Link L01 = ContextCorridorState.Links.Add(CPoint, SBPoint, new string[] { CodesSpecific.Codes.Top.Code, CodesSpecific.Codes.Pave.Code });
            
            // Pave2 Backslope points and shape and link
            Point P2CPoint = ContextCorridorState.Points.Add(0.0, -csPave1_depth, CodesSpecific.Codes.CrownPave2.Code);
            // Each layer boundary is the top line moved down by a cumulative depth, so all
            // pavement and base boundaries run parallel at the lane slope.
            Point P2SBPoint = ContextCorridorState.Points.Add(
                iSign * (vWidth + widening),
                -csPave1_depth + (vWidth + widening) * dLaneSlope, CodesSpecific.Codes.ETWPave2.Code);
            Link PL2 = ContextCorridorState.Links.Add(P2CPoint, P2SBPoint, CodesSpecific.Codes.Pave2.Code);
            Link L2 = ContextCorridorState.Links.Add(CPoint, P2CPoint, "");
            Link L3 = ContextCorridorState.Links.Add(SBPoint, P2SBPoint, "");
            // Shape links form a closed ring in the order top, edge side, bottom, crown side. A
            // shape takes the code of the layer it encloses, while its bottom link and points
            // carry the code of the layer below.
            Link[] P2 = new Link[] { L01, L3, PL2, L2 };
            Shape SP2 = ContextCorridorState.Shapes.Add(P2, CodesSpecific.Codes.Pave1.Code);

            // Pave3 Backslope points and shape and link
            Point P3CPoint = ContextCorridorState.Points.Add(0.0, -csPave2_depth, CodesSpecific.Codes.CrownPave3.Code);
            Point P3SBPoint = ContextCorridorState.Points.Add(
                iSign * (vWidth + widening),
                -csPave2_depth + (vWidth + widening) * dLaneSlope, CodesSpecific.Codes.ETWPave3.Code);
            Link PL3 = ContextCorridorState.Links.Add(P3CPoint, P3SBPoint, CodesSpecific.Codes.Pave3.Code);
            Link L4 = ContextCorridorState.Links.Add(P2CPoint, P3CPoint, "");
            Link L5 = ContextCorridorState.Links.Add(P2SBPoint, P3SBPoint, "");
            // Each shape reuses the previous shape's bottom link as its top, so neighbouring
            // layers share an edge.
            Link[] P3 = new Link[] {PL2, L5, PL3, L4 };
            Shape SSP3 = ContextCorridorState.Shapes.Add(P3, CodesSpecific.Codes.Pave2.Code);

            // Pave4 Backslope points and shape and link
            Point P4CPoint = ContextCorridorState.Points.Add(0.0, -csPave3_depth, "Crown_Pave4");
            // When a layer depth is 0, as Pave3 and Pave4 are by default, its top and bottom
            // points coincide and its shape is added with no area.
            Point P4SBPoint = ContextCorridorState.Points.Add(iSign * (vWidth + widening),
              -csPave3_depth + (vWidth + widening) * dLaneSlope, "ETW_Pave4");
            Link PL4 = ContextCorridorState.Links.Add(P4CPoint, P4SBPoint, "Pave4");
            Link L6 = ContextCorridorState.Links.Add(P3CPoint, P4CPoint, "");
            Link L7 = ContextCorridorState.Links.Add(P3SBPoint, P4SBPoint, "");
            Link[] P4 = new Link[] {PL3, L7, PL4, L6 };
            Shape SP4 = ContextCorridorState.Shapes.Add(P4, CodesSpecific.Codes.Pave3.Code);

            // Base Backslope points and shape and link
            Point BCPoint = ContextCorridorState.Points.Add(0.0, -csPave4_depth, CodesSpecific.Codes.CrownBase.Code);
            Point BSBPoint = ContextCorridorState.Points.Add(
                iSign * (vWidth + widening),
                -csPave4_depth + (vWidth + widening) * dLaneSlope, CodesSpecific.Codes.ETWBase.Code);
            Link base2 = ContextCorridorState.Links.Add(BCPoint, BSBPoint, CodesSpecific.Codes.Base.Code);
            Link L8 = ContextCorridorState.Links.Add(P4CPoint, BCPoint, "");
            Link L9 = ContextCorridorState.Links.Add(P4SBPoint, BSBPoint, "");
            Link[] B1 = new Link[] {PL4, L9, base2, L8 };
            // Encloses the Pave4 layer, from its top link PL4 down to base2.
            Shape SB1 = ContextCorridorState.Shapes.Add(B1, "Pave4");

            // Subbase Backslope points and shape and link
            Point SBCPoint = ContextCorridorState.Points.Add(0.0, -csBase_depth, "Crown_SB");
            Point SBSBPoint = ContextCorridorState.Points.Add(iSign * (vWidth + widening),
                -csBase_depth + (vWidth + widening) * dLaneSlope, "ETW_SB");
            Link base3 = ContextCorridorState.Links.Add(SBCPoint, SBSBPoint, "SB");
            Link L10 = ContextCorridorState.Links.Add(BCPoint, SBCPoint, "");
            Link L11 = ContextCorridorState.Links.Add(BSBPoint, SBSBPoint, "");
            Link[] B2 = new Link[] { base2, L11, base3, L10 };
            // Encloses the base layer, between base2 and base3; base3 is the top of the subbase.
            Shape SB2 = ContextCorridorState.Shapes.Add(B2, CodesSpecific.Codes.Base.Code);
            
            // Backslope SubBase points and shape and link 

            Point TMPL1 = ContextCorridorState.Points.Add(0.0, -csSB_depth, CodesSpecific.Codes.CrownSub.Code);
            // The subbase bottom breaks at the outer edge of the inner strip, and this x does not
            // include widening. The break height is offset by minus the strip width times the
            // break-point slope, so with -0.06 and a 0.5 strip it sits 0.03 above the subbase
            // bottom at the crown.
            Point TMPL2 = ContextCorridorState.Points.Add(
                iSign * (vInsideLanePavedShoulderWidth + vInsideLaneGuidelineWidth),
                -csSB_depth - (vInsideLanePavedShoulderWidth + vInsideLaneGuidelineWidth)
                * vSubbaseSlopefromSubbaseBreakPoint, "L01");
            // From the break point, the bottom runs at the working subbase slope out to the
            // widened lane edge, covering SBWidth plus the widening.
            Point TMPL3 = ContextCorridorState.Points.Add(
                iSign * (vWidth + widening), -csSB_depth - (vInsideLanePavedShoulderWidth +
                  vInsideLaneGuidelineWidth) * vSubbaseSlopefromSubbaseBreakPoint + (SBWidth + widening) * dSubbaseSlope,
                  CodesSpecific.Codes.ETWSub.Code);
            Link TML1 = ContextCorridorState.Links.Add(TMPL1, TMPL2, new string[] { CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code });
            Link TML2 = ContextCorridorState.Links.Add(TMPL2, TMPL3, new string[] { CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code, CodesSpecific.Codes.Subbase1.Code });

            Link L12 = ContextCorridorState.Links.Add(SBCPoint, TMPL1, "");
            Link L13 = ContextCorridorState.Links.Add(SBSBPoint, TMPL3, "");
            // The ring has five links because the subbase bottom is made of two segments, TML1 and
            // TML2.
            Link[] B3 = new Link[] { base3, L13, TML2, TML1, L12 };
            Shape SB3 = ContextCorridorState.Shapes.Add(B3, CodesSpecific.Codes.SubBase.Code);            

            // Compute the subbase depth at the bottom of the travel lane
            double dDepth4 = SBSBPoint.Elevation - TMPL3.Elevation;
            // The crown thickness equals subBaseDip. The edge thickness equals the input depth
            // when the lane falls more steeply than the subbase; otherwise it is the input depth
            // plus (SBWidth + widening) times the lane slope minus the subbase slope. With the
            // defaults that is 0.25 + 7.25 × 0.005 = 0.28625.
            double dDepth1 = SBCPoint.Elevation - TMPL1.Elevation;

            // Update the output parameters table with our calculations
            ParamDoubleCollection paramDoubles = ContextCorridorState.ParamsDouble;
            // The outputs are added again under the names declared in GetOutputParameters, now
            // with this station's values: the working lane slope, the subbase slopes and the
            // measured thicknesses.
            ParamDouble dp = paramDoubles.Add("Lane Slope", dLaneSlope);
            dp.Access = ParamAccessType.Output;
            dp.TypeInfo = TypeInfoDouble.TypeSlope;
            dp.DisplayName = "5024";

            // The break-point slope is reported as entered, while the outside subbase slope is the
            // working value, which superelevation may have replaced.
            dp = paramDoubles.Add("Inside Subbase Slope", vSubbaseSlopefromSubbaseBreakPoint);
            dp.Access = ParamAccessType.Output;
            dp.TypeInfo = TypeInfoDouble.TypeSlope;
            dp.DisplayName = "5526";

            dp = paramDoubles.Add("Outside Subbase Slope", dSubbaseSlope);
            dp.Access = ParamAccessType.Output;
            dp.TypeInfo = TypeInfoDouble.TypeSlope;
            dp.DisplayName = "5527";

            IParam p = paramDoubles.Add("Pave1 Depth", vPave1Depth);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5503";

            p = paramDoubles.Add("Pave2 Depth", vPave2Depth);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5504";

            p = paramDoubles.Add("Pave3 Depth", vPave3Depth);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5505";

            p = paramDoubles.Add("Pave4 Depth", vPave4Depth);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5506";

            p = paramDoubles.Add("Base Depth", vBaseDepth);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5507";

            // Both subbase outputs come from the drawn point elevations, so they reflect widening,
            // superelevation and the break-point geometry.
            p = paramDoubles.Add("Outside Subbase Depth", dDepth4);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5508";

            p = paramDoubles.Add("Inside Subbase Depth", dDepth1);
            p.Access = ParamAccessType.Output;
            p.DisplayName = "5509";
        }
    }
}
