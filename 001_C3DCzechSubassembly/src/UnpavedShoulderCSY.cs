/*
 * Builds one corridor cross-section of a shoulder beside a layered pavement: stepped pavement
 * layer edges, a shoulder top layer, the subbase, an optional gutter and drain, and a topsoil
 * strip on the side slope. DrawImplement first calls CheckAndOverwriteParameters, which resets bad
 * inputs and, in Design mode, loads the origin, superelevation and targets into fields.
 * GetSubbaseDaylightPoint then chooses cut or fill against the surface, sets the side slope, may
 * widen the shoulder, and returns where the subbase meets the slope. DrawImplement places numbered
 * points relative to the origin, joins them into links and closed shapes, and ends with
 * OutputParameters.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Runtime;

namespace C3DCzechSubassembly
{
    /// <summary>
    /// Every input is a field created in the constructor and read through .Value on each draw.
    /// Several are overwritten during a draw: clamped, replaced by targets or superelevation, or
    /// switched off in Layout mode. Later steps therefore see the adjusted values rather than what
    /// was entered.
    /// </summary>
    public class UnpavedShoulderCSY : SubassemblyBase
    {
        /// <summary>
        /// Chooses which superelevation slope, if any, replaces DefaultShoulderSlope; No keeps the
        /// default. The slope is written through a ref argument in CheckAndOverwriteParameters, and
        /// only in Design mode.
        /// </summary>
        private enum UseSuperelevationShoulderSlope
        {
            No,
            Outsideshoulderslope,
            Insideshoulderslope,
            Outsidelane,
            Insidelane
        }

        /// <summary>
        /// Same five choices for the lane slope. Here the looked-up slope replaces LaneSlope only
        /// when the lookup call returns true; otherwise the entered lane slope stays.
        /// </summary>
        private enum UseSuperelevationLaneSlope
        {
            No,
            Outsideshoulderslope,
            Insideshoulderslope,
            Outsidelane,
            Insidelane
        }

        /// <summary>
        /// Yes lets the high-fill rule in GetSubbaseDaylightPoint move the hinge outward to
        /// ShoulderWidthForHighFill. It is honoured only in Design mode and only when the section
        /// is in fill.
        /// </summary>
        private enum DifferentShoulderWidthforHighFill
        {
            Yes,
            No
        }

        /// <summary>
        /// No makes CheckAndOverwriteParameters set TopsoilDepth to zero. That zeroes soil_H and
        /// soil_V, which removes the topsoil offset from every side-slope calculation. It also
        /// drops the topsoil shape unless point 21 is moved onto point 8.
        /// </summary>
        private enum DitchGutterForeslopeTopSoil
        {
            Yes,
            No
        }

        /// <summary>
        /// Yes is only a request. A gutter is built only outside Layout mode and only in cut,
        /// because the fill path clears isGutter and Layout forces this input to No.
        /// </summary>
        private enum CreateGutter
        {
            Yes,
            No
        }

        /// <summary>
        /// OnlyifGutteriscreated gives a drain only inside the gutter branch, Always gives one with
        /// or without a gutter, and Never gives none. Layout mode overwrites the input with Never.
        /// </summary>
        private enum CreateDrain
        {
            OnlyifGutteriscreated,
            Never,
            Always
        }


        #region 输入参数声明

        //Parameter
        private InputParameter<PlacementSide> vSide;
        /// <summary>
        /// Horizontal distance from point 1 to the shoulder hinge. In Design mode, a resolved
        /// Shoulder Width offset target replaces it before any geometry is built.
        /// </summary>
        private InputParameter<double> vShoulderWidth;
        private InputParameter<DifferentShoulderWidthforHighFill>
            vDifferentShoulderWidthforHighFill;

        /// <summary>
        /// Used only on the high-fill path. The hinge moves outward by ShoulderWidthForHighFill
        /// minus ShoulderWidth along the shoulder slope, for example 1.25 − 0.75 = 0.5 with the
        /// defaults.
        /// </summary>
        private InputParameter<double> vShoulderWidthForHighFill;
        /// <summary>
        /// Drop from the hinge down the chosen fill slope to the surface that must be exceeded
        /// before the high-fill width applies. Negative values are reset to the default.
        /// </summary>
        private InputParameter<double> vMinimumHeightOfHighFill;
        private InputParameter<UseSuperelevationShoulderSlope>
            vUseSuperelevationShoulderSlope;

        private InputParameter<UseSuperelevationLaneSlope> vUseSuperelevationLaneSlope;
        /// <summary>
        /// Starting value of vShoulderSlope. It is multiplied by horizontal distance to give an
        /// elevation change, so the default −0.08 lowers the hinge by 0.06 over the default 0.75
        /// width.
        /// </summary>
        private InputParameter<double> vDefaultShoulderSlope;
        /// <summary>
        /// The layer depths stack straight down at offset zero: points 3, 9, 12, 15, 18 and 22 each
        /// sit one depth below the previous. A depth of zero is allowed, and
        /// CheckAndOverwriteParameters then drops the matching extension.
        /// </summary>
        private InputParameter<double> vPave1Depth;
        private InputParameter<double> vPave2Depth;
        private InputParameter<double> vPave3Depth;
        private InputParameter<double> vPave4Depth;
        private InputParameter<double> vBaseDepth;
        private InputParameter<double> vSubbaseDepth;
        /// <summary>
        /// Thickness the subbase keeps at its outer taper. SubbaseDepth minus this value is how far
        /// point 29 drops below point 20, and the value is clamped to at most SubbaseDepth.
        /// </summary>
        private InputParameter<double> vMinimumSubbaseDepth;
        /// <summary>
        /// Slope of every layer bottom line and of the extension steps; superelevation may replace
        /// it. It also enters dPave1Ratio, the edge slope of the layer steps.
        /// </summary>
        private InputParameter<double> vLaneSlope;
        private InputParameter<double> vSubbaseSlope;
        /// <summary>
        /// Edge angle in degrees from horizontal, kept within 0 to 90. DrawImplement combines it
        /// with the lane slope into dPave1Ratio.
        /// </summary>
        private InputParameter<double> vLayerEdgeAngle;
        /// <summary>
        /// Each extension moves the next layer's edge outward along the lane slope from the edge
        /// point above it, which produces the stepped outline.
        /// </summary>
        private InputParameter<double> vPave2Extension;
        private InputParameter<double> vPave3Extension;
        private InputParameter<double> vPave4Extension;
        private InputParameter<double> vBaseExtension;
        /// <summary>
        /// Values within 1e-05 of zero select the branch where point 20 is placed on the side slope
        /// itself, instead of at the end of an extension.
        /// </summary>
        private InputParameter<double> vSubbaseExtension;
        /// <summary>
        /// Outside Layout mode, the subbase daylight point is lowered by this amount before the
        /// above-surface test. A point up to this height above the surface therefore still counts
        /// as cut: with 0.2, a point 0.15 above the surface stays in cut.
        /// </summary>
        private InputParameter<double>
            vMaximumElevationofSubbaseDaylightPointaboveSurfaceforCut;

        /// <summary>
        /// Entered as a positive magnitude and negated into dRatio. Values of zero or less are
        /// reset, because the slope is a divisor in CalcSoil_H_V and in the gutter offsets.
        /// </summary>
        private InputParameter<double> vDaylightSlopeforCut;
        /// <summary>
        /// Depth below the hinge that decides between the two fill slopes. If the point that far
        /// down FillSlope1 is still above the surface, FillSlope2 is used instead.
        /// </summary>
        private InputParameter<double> vFillHeight1;
        private InputParameter<double> vFillSlope1;
        private InputParameter<double> vFillSlope2;
        /// <summary>
        /// Thickness of the shoulder top layer, measured square to the shoulder surface. It fixes
        /// how far down the side slope point 8 sits.
        /// </summary>
        private InputParameter<double> vShoulderTopLayerDepth;
        private InputParameter<DitchGutterForeslopeTopSoil> vDitchGutterForeslopeTopSoil;
        private InputParameter<double> vTopsoilDepth;
        private InputParameter<CreateGutter> vCreateGutter;
        /// <summary>
        /// Vertical drop from the hinge to the gutter point when no gutter elevation target
        /// resolves. The gutter point then lies on the cut slope at that depth, lowered by the
        /// topsoil.
        /// </summary>
        private InputParameter<double> vGutterDepthBelowShoulderHingePoint;
        /// <summary>
        /// Least rise allowed from point 25 up to the subbase daylight point 26. In the gutter
        /// branch it either lowers point 25 or, with no drain, sets the slope of the ray that
        /// locates point 25.
        /// </summary>
        private InputParameter<double> vSubbase2MinimumSlope;
        private InputParameter<CreateDrain> vCreateDrain;
        /// <summary>
        /// Outward offset of the drain centre line from the hinge (point 2). A resolved offset
        /// target replaces it with the target distance minus ShoulderWidth.
        /// </summary>
        private InputParameter<double> vPositionofDrainAxisinReferencetoShoulderHingepoint;
        /// <summary>
        /// Drain depth below point 23. A resolved Drain Depth elevation target replaces it only
        /// when the target lies below point 23.
        /// </summary>
        private InputParameter<double> vDrainDepth;
        /// <summary>
        /// Drain bottom and top widths, both centred on the drain axis d23_x. The top starts at
        /// point 23 and the bottom at point 27.
        /// </summary>
        private InputParameter<double> vDrainBottomWidth;
        private InputParameter<double> vDrainTopWidth;


        #endregion


        #region 内部变量声明

        //Local
        private double vLayerEdgeSlope = 0.0;
        /// <summary>
        /// +1 for the right side, −1 for the left. Every outward offset is multiplied by it, so the
        /// same construction mirrors to either side.
        /// </summary>
        private double vFlip = 0.0;
        /// <summary>
        /// Shoulder surface slope used for the hinge, for point 8 and for the lines drawn parallel
        /// to the shoulder. It is set on each draw from DefaultShoulderSlope and possibly from
        /// superelevation.
        /// </summary>
        private double vShoulderSlope = 0.0;
        /// <summary>
        /// Absolute hinge elevation, published as an output. It is recalculated when the high-fill
        /// rule moves the hinge.
        /// </summary>
        private double vShoulderHingeElevation = 0.0;

        //Environment
        private PointInMem oOrigin = null;
        /// <summary>
        /// Alignment and surface used for target offsets, target elevations and the above-surface
        /// tests. Both are set only in Design mode.
        /// </summary>
        private ObjectId oAlignmentID = ObjectId.Null;
        private ObjectId oSurfaceTarget = ObjectId.Null;
        /// <summary>
        /// Absolute elevations read from the gutter and drain elevation targets. Each is meaningful
        /// only when the matching has…Target flag below is true.
        /// </summary>
        private double dGutterBottomEleFromTarget = 0.0;
        private double dDrainBottomEleFromTarget = 0.0;
        private bool hasGutterDepthTarget = false;
        private bool hasDrainDepthTarget = false;
        /// <summary>
        /// Set by GetSubbaseDaylightPoint when the lowered subbase daylight point is above the
        /// surface. In the corridor branch it suppresses the gutter.
        /// </summary>
        private bool isFill = false;
        /// <summary>
        /// True when point 20 is placed on the side slope with no subbase extension; false when
        /// point 20 ends an extension or closes on the gutter. It chooses which link set closes the
        /// lower shapes.
        /// </summary>
        private bool P20IsExtended = true;
        /// <summary>
        /// isGutter and hasDrain record what this draw actually built. isGutter feeds the Gutter
        /// Created output, and hasDrain adds the drain shape and routes the subbase outline around
        /// it.
        /// </summary>
        private bool isGutter = false;
        private bool hasDrain = false;
        /// <summary>
        /// True when point 8 lies below the first position of point 21. Point 21 is then moved onto
        /// point 8, which changes how the topsoil shape is closed.
        /// </summary>
        private bool isUSP8and10mixed = false;

        #endregion

        /// <summary>
        /// Registers each input under its parameter name with the value listed as its default.
        /// CheckAndOverwriteParameters later resets out-of-range inputs to each parameter's
        /// DefaultValue.
        /// </summary>
        public UnpavedShoulderCSY()
            : base()
        {
            vSide = new InputParameter<PlacementSide>("Side", PlacementSide.Right,
                ContextCorridorState);
            vShoulderWidth = new InputParameter<double>("ShoulderWidth", 0.75,
                ContextCorridorState);
            vDifferentShoulderWidthforHighFill =
                new InputParameter<DifferentShoulderWidthforHighFill>(
                    "DifferentShoulderWidthforHighFill",
                    DifferentShoulderWidthforHighFill.Yes, ContextCorridorState);
            vShoulderWidthForHighFill = new InputParameter<double>(
                "ShoulderWidthForHighFill", 1.25, ContextCorridorState);
            vMinimumHeightOfHighFill = new InputParameter<double>(
                "MinimumHeightOfHighFill", 4.0, ContextCorridorState);
            vUseSuperelevationShoulderSlope =
                new InputParameter<UseSuperelevationShoulderSlope>(
                    "UseSuperelevationShoulderSlope", UseSuperelevationShoulderSlope.No,
                    ContextCorridorState);
            vUseSuperelevationLaneSlope = new InputParameter<UseSuperelevationLaneSlope>(
                "UseSuperelevationLaneSlope", UseSuperelevationLaneSlope.No,
                ContextCorridorState);
            vDefaultShoulderSlope = new InputParameter<double>("DefaultShoulderSlope",
                -0.08, ContextCorridorState);
            vPave1Depth = new InputParameter<double>("Pave1Depth", 0.05,
                ContextCorridorState);
            vPave2Depth = new InputParameter<double>("Pave2Depth", 0.05,
                ContextCorridorState);
            vPave3Depth = new InputParameter<double>("Pave3Depth", 0.0,
                ContextCorridorState);
            vPave4Depth = new InputParameter<double>("Pave4Depth", 0.0,
                ContextCorridorState);
            vBaseDepth = new InputParameter<double>("BaseDepth", 0.15,
                ContextCorridorState);
            vSubbaseDepth = new InputParameter<double>("SubbaseDepth", 0.25,
                ContextCorridorState);
            vMinimumSubbaseDepth = new InputParameter<double>("MinimumSubbaseDepth", 0.15,
                ContextCorridorState);
            vLaneSlope = new InputParameter<double>("LaneSlope", -0.025,
                ContextCorridorState);
            vSubbaseSlope = new InputParameter<double>("SubbaseSlope", -0.03,
                ContextCorridorState);
            vLayerEdgeAngle = new InputParameter<double>("LayerEdgeAngle", 45.0,
                ContextCorridorState);
            vPave2Extension = new InputParameter<double>("Pave2Extension", 0.05,
                ContextCorridorState);
            vPave3Extension = new InputParameter<double>("Pave3Extension", 0.05,
                ContextCorridorState);
            vPave4Extension = new InputParameter<double>("Pave4Extension", 0.05,
                ContextCorridorState);
            vBaseExtension = new InputParameter<double>("BaseExtension", 0.1,
                ContextCorridorState);
            vSubbaseExtension = new InputParameter<double>("SubbaseExtension", 0.15,
                ContextCorridorState);
            vMaximumElevationofSubbaseDaylightPointaboveSurfaceforCut =
                new InputParameter<double>(
                    "MaximumElevationofSubbaseDaylightPointaboveSurfaceforCut", 0.2,
                    ContextCorridorState);
            vDaylightSlopeforCut = new InputParameter<double>("DaylightSlopeforCut",
                0.3333, ContextCorridorState);
            vFillHeight1 = new InputParameter<double>("FillHeight1", 3.0d,
                ContextCorridorState);
            vFillSlope1 = new InputParameter<double>("FillSlope1", 0.4,
                ContextCorridorState);
            vFillSlope2 = new InputParameter<double>("FillSlope2", 0.6667,
                ContextCorridorState);
            vShoulderTopLayerDepth = new InputParameter<double>("ShoulderTopLayerDepth",
                0.1, ContextCorridorState);
            vDitchGutterForeslopeTopSoil = new InputParameter<DitchGutterForeslopeTopSoil>(
                "DitchGutterForeslopeTopSoil",
                DitchGutterForeslopeTopSoil.Yes, ContextCorridorState);
            vTopsoilDepth = new InputParameter<double>("TopsoilDepth", 0.15,
                ContextCorridorState);
            vCreateGutter = new InputParameter<CreateGutter>("CreateGutter",
                CreateGutter.No,
                ContextCorridorState);
            vGutterDepthBelowShoulderHingePoint = new InputParameter<double>(
                "GutterDepthBelowShoulderHingePoint", 0.3, ContextCorridorState);
            vSubbase2MinimumSlope = new InputParameter<double>("Subbase2MinimumSlope",
                0.06, ContextCorridorState);
            vCreateDrain = new InputParameter<CreateDrain>("CreateDrain",
                CreateDrain.OnlyifGutteriscreated, ContextCorridorState);
            vPositionofDrainAxisinReferencetoShoulderHingepoint = new InputParameter<double>(
                "PositionofDrainAxisinReferencetoShoulderHingepoint", 0.3,
                ContextCorridorState);
            vDrainDepth = new InputParameter<double>("DrainDepth", 0.4,
                ContextCorridorState);
            vDrainBottomWidth = new InputParameter<double>("DrainBottomWidth", 0.4,
                ContextCorridorState);
            vDrainTopWidth = new InputParameter<double>("DrainTopWidth", 0.5,
                ContextCorridorState);
        }




        /// <summary>
        /// Declares the targets the corridor can bind. The names must match the strings looked up
        /// in CheckAndOverwriteParameters. A surface that is not found aborts the draw, while the
        /// offset and elevation targets fall back to the entered values.
        /// </summary>
        public override void GetLogicalNames()
        {
            base.GetLogicalNames();

            ContextCorridorState.ParamsLong.Add("Daylight Surface", (int)ParamLogicalNameType.Surface).DisplayName = "7500";
            ContextCorridorState.ParamsLong.Add("Shoulder Width", (int)ParamLogicalNameType.OffsetTarget).DisplayName = "7501";
            ContextCorridorState.ParamsLong.Add("Gutter Depth below Shoulder Hinge Point",
                (int)ParamLogicalNameType.ElevationTarget).DisplayName = "7502";
            ContextCorridorState.ParamsLong.Add(
                "Position of drain axis in reference to Shoulder Hinge point",
                (int)ParamLogicalNameType.OffsetTarget).DisplayName = "7503";
            ContextCorridorState.ParamsLong.Add("Drain Depth", (int)ParamLogicalNameType.ElevationTarget).DisplayName = "7504";
        }

        /// <summary>
        /// Runs once per station. After validation and the daylight search, it places points in a
        /// fixed order, since later points are built from earlier ones, then joins them into links
        /// and closed shapes. Every failed intersection records StrokeFailed and returns before the
        /// first shape is added.
        /// </summary>
        protected override void DrawImplement()
        {
            // False only when the Daylight Surface cannot be read in Design mode; the error is
            // already recorded.
            if (!CheckAndOverwriteParameters())
                return;

            PointCollection oPts = ContextCorridorState.Points;
            LinkCollection oLks = ContextCorridorState.Links;
            ShapeCollection oShps = ContextCorridorState.Shapes;

            // Indexed by point number. Slot 0 and slots above 31 are never used, and a slot stays
            // null until its branch places the point, which the split search below relies on.
            Point[] oPt = new Point[35];

            double dX, dY, dRatio;
            double dSoil_H = 0.0;
            double dSoil_V = 0.0;

            // dRatio starts as the cut slope made negative, so it falls outward.
            // GetSubbaseDaylightPoint recomputes it, together with dSoil_H and dSoil_V, through
            // ref and may replace it with a fill slope. Every later use of dRatio sees that final
            // slope.
            dRatio = -vDaylightSlopeforCut.Value;
            // With the default cut slope −0.3333 and topsoil 0.15, this gives dSoil_H ≈ 0.474 and
            // dSoil_V ≈ 0.158.
            CalcSoil_H_V(ref dSoil_H, ref dSoil_V, ref dRatio);


            dX = 0.0;
            dY = 0.0;

            // Point 1 is the attachment point at local (0,0), the top of the pavement edge; every
            // other point is placed relative to it.
            oPt[1] = oPts.Add(dX, dY, CodesSpecific.Codes.EPSPave1.Code);
            PointInMem oShoulderHingePoint = new PointInMem();
            // Hinge before any high-fill widening. With the defaults on the right side, it sits at
            // offset 0.75 and elevation 0.75 × −0.08 = −0.06.
            oShoulderHingePoint.Offset = oPt[1].Offset + vShoulderWidth.Value * vFlip;
            oShoulderHingePoint.Elevation = oPt[1].Elevation +
                                            vShoulderWidth.Value * vShoulderSlope;
            vShoulderHingeElevation = oOrigin.Elevation + oShoulderHingePoint.Elevation;


            dX = 0.0;
            // With the default depths: point 3 is at −0.05; points 9, 12 and 15 are all at −0.10,
            // because Pave3 and Pave4 depths are zero; point 18 is at −0.25; point 22 is at −0.50.
            dY = oPt[1].Elevation - vPave1Depth.Value;
            oPt[3] = oPts.Add(dX, dY, "");
            dX = 0.0;
            dY = oPt[3].Elevation - vPave2Depth.Value;
            oPt[9] = oPts.Add(dX, dY, "");
            dX = 0.0;
            dY = oPt[9].Elevation - vPave3Depth.Value;
            oPt[12] = oPts.Add(dX, dY, "");
            dX = 0.0;
            dY = oPt[12].Elevation - vPave4Depth.Value;
            oPt[15] = oPts.Add(dX, dY, "");
            dX = 0.0;
            dY = oPt[15].Elevation - vBaseDepth.Value;
            oPt[18] = oPts.Add(dX, dY, "");
            dX = 0.0;
            dY = oPt[18].Elevation - vSubbaseDepth.Value;
            oPt[22] = oPts.Add(dX, dY, "");

            // GetSubbaseDaylightPoint may move the hinge it is given, so it receives a copy. The
            // copy becomes point 2, while oShoulderHingePoint is replaced by the returned subbase
            // daylight point.
            PointInMem oShoulderHingePointClone = new PointInMem();
            oShoulderHingePointClone.Offset = oShoulderHingePoint.Offset;
            oShoulderHingePointClone.Elevation = oShoulderHingePoint.Elevation;
            oShoulderHingePointClone.Station = oShoulderHingePoint.Station;

            // Point 22, the bottom of the subbase at the pavement edge, is the start of the
            // subbase-slope line that the daylight search intersects.
            PointInMem oSubbaseBottomPoint = new PointInMem();
            oSubbaseBottomPoint.Offset = oPt[22].Offset;
            oSubbaseBottomPoint.Elevation = oPt[22].Elevation;
            oSubbaseBottomPoint.Station = oPt[22].Station;

            double dFillHeight = 0;
            // dFillHeight is filled only on the fill path. A null result means one of the ray
            // intersections inside the search failed.
            PointInMem p0 = GetSubbaseDaylightPoint(ref oShoulderHingePointClone, oSubbaseBottomPoint,
                ref dSoil_H, ref dSoil_V, ref dRatio, ref dFillHeight);
            if (p0 != null)
                oShoulderHingePoint = p0;
            else
            {
                RecordError(CorridorError.StrokeFailed,
                    ResourceLoader.LoadString(7514));
                return;
            }

            // Sits soil_V above the subbase daylight point, which places it on the side slope
            // drawn from the hinge; this is the top of the topsoil strip. With zero topsoil it
            // coincides with point 26.
            PointInMem BottomLeftPoint = new PointInMem();
            BottomLeftPoint.Offset = oShoulderHingePoint.Offset;
            BottomLeftPoint.Elevation = oShoulderHingePoint.Elevation + dSoil_V;

            // Point 2 uses the copy, so it reflects any high-fill widening.
            oPt[2] = oPts.Add(oShoulderHingePointClone.Offset,
                oShoulderHingePointClone.Elevation, "USP12");

            oPt[21] = oPts.Add(BottomLeftPoint.Offset, BottomLeftPoint.Elevation, "USP08");

            oPt[26] = oPts.Add(oShoulderHingePoint.Offset, oShoulderHingePoint.Elevation,
                CodesSpecific.Codes.DaylightSub.Code);

            // dHyp is the distance down the side slope from point 2 at which the slope lies
            // ShoulderTopLayerDepth away from the shoulder surface, measured square; dHighOff is
            // its horizontal part. With slopes −0.3333 and −0.08 and depth 0.1: angle 18.43° −
            // 4.57° = 13.86°, dHyp ≈ 0.417, dHighOff ≈ 0.396.
            double dHyp =
                Math.Abs(vShoulderTopLayerDepth.Value /
                         Math.Sin(Math.Abs(Math.Abs(Math.Atan(dRatio)) -
                                           Math.Abs(Math.Atan(vShoulderSlope)))));
            double dHighOff = Math.Abs(dHyp * Math.Cos(Math.Atan(dRatio)));


            dX = oPt[2].Offset + dHighOff * vFlip;
            // Point 8 is that horizontal distance out along the side slope from point 2; in the
            // example it drops 0.396 × 0.3333 ≈ 0.132.
            dY = oPt[2].Elevation + dHighOff * dRatio;

            oPt[8] = oPts.Add(dX, dY, "USP10");
            isUSP8and10mixed = false;
            // Points 8 and 21 both lie on the side slope from point 2, so a lower point 8 means it
            // is farther out than the topsoil corner. Point 21 is then moved onto point 8, and the
            // topsoil outline gets the extra corner built further down.
            if (dY < oPt[21].Elevation)
            {
                isUSP8and10mixed = true;
                oPt[21].Offset = dX;
                oPt[21].Elevation = dY;
            }

            Point2d p1_3, p2_3;
            p1_3 = new Point2d(oPt[26].Offset, oPt[26].Elevation);
            p2_3 = new Point2d(oPt[8].Offset, oPt[8].Elevation);
            // Point 7 is where the side slope from point 26 meets the line from point 8 at the
            // shoulder slope. Any result other than exactly one intersection aborts the draw.
            Point2d[] oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dRatio, p2_3,
                vShoulderSlope, vFlip);
            if (1 == oPoints1_3.Length)
            {
                dX = oPoints1_3[0].X;
                dY = oPoints1_3[0].Y;
                oPt[7] = oPts.Add(dX, dY, "USP11");
            }
            else
            {
                RecordError(CorridorError.StrokeFailed,
                    ResourceLoader.LoadString(7516));
                return;
            }

            // 3.14159 is used as π here. The edge angle is measured from horizontal and reduced by
            // the lane-slope angle: 45° with lane slope −0.025 gives tan(45° − 1.43°) ≈ 0.951, so
            // dPave1Ratio ≈ −0.951.
            double PI = 3.14159;
            double dPave1Ratio = -Math.Abs(Math.Tan(vLayerEdgeAngle.Value / 180 * PI -
                                                    Math.Atan(Math.Abs(vLaneSlope.Value))));

            p1_3 = new Point2d(oPt[1].Offset, oPt[1].Elevation);
            p2_3 = new Point2d(oPt[3].Offset, oPt[3].Elevation);
            // The layer edge leaves point 1 at dPave1Ratio and stops on the Pave1 bottom line, the
            // lane-slope line through point 3. Pave1 is therefore the triangle 1-4-3.
            oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dPave1Ratio, p2_3,
                vLaneSlope.Value, vFlip);

            if (1 == oPoints1_3.Length)
            {
                dX = oPoints1_3[0].X;
                dY = oPoints1_3[0].Y;
                oPt[4] = oPts.Add(dX, dY, "USP01");
            }
            else
            {
                RecordError(CorridorError.StrokeFailed,
                    ResourceLoader.LoadString(7516));
                return;
            }


            // Point 5 is point 4 moved outward by Pave2Extension along the lane slope. The next
            // intersection drops from it at the edge slope to the Pave2 bottom line through point
            // 9. The same step repeats for Pave3, Pave4 and the base.
            dX = oPt[4].Offset + vPave2Extension.Value * vFlip;
            dY = oPt[4].Elevation + vPave2Extension.Value * vLaneSlope.Value;
            oPt[5] = oPts.Add(dX, dY, CodesSpecific.Codes.EPSPave2.Code);

            p1_3 = new Point2d(oPt[5].Offset, oPt[5].Elevation);
            p2_3 = new Point2d(oPt[9].Offset, oPt[9].Elevation);
            oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dPave1Ratio, p2_3,
                vLaneSlope.Value, vFlip);

            if (1 == oPoints1_3.Length)
            {
                dX = oPoints1_3[0].X;
                dY = oPoints1_3[0].Y;
                oPt[10] = oPts.Add(dX, dY, "USP02");
            }
            else
            {
                RecordError(CorridorError.StrokeFailed,
                    ResourceLoader.LoadString(7516));
                return;
            }


            // When Pave3Depth is zero, its extension has already been zeroed. Point 11 then equals
            // point 10, which already lies on the Pave3 bottom line, so that layer has no area.
            dX = oPt[10].Offset + vPave3Extension.Value * vFlip;
            dY = oPt[10].Elevation + vPave3Extension.Value * vLaneSlope.Value;
            oPt[11] = oPts.Add(dX, dY, "EPS_Pave3");

            p1_3 = new Point2d(oPt[11].Offset, oPt[11].Elevation);
            p2_3 = new Point2d(oPt[12].Offset, oPt[12].Elevation);
            oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dPave1Ratio, p2_3,
                vLaneSlope.Value, vFlip);

            if (1 == oPoints1_3.Length)
            {
                dX = oPoints1_3[0].X;
                dY = oPoints1_3[0].Y;
                oPt[13] = oPts.Add(dX, dY, "USP03");
            }
            else
            {
                RecordError(CorridorError.StrokeFailed,
                    ResourceLoader.LoadString(7516));
                return;
            }


            dX = oPt[13].Offset + vPave4Extension.Value * vFlip;
            dY = oPt[13].Elevation + vPave4Extension.Value * vLaneSlope.Value;
            oPt[14] = oPts.Add(dX, dY, "EPS_Pave4");

            p1_3 = new Point2d(oPt[14].Offset, oPt[14].Elevation);
            p2_3 = new Point2d(oPt[15].Offset, oPt[15].Elevation);
            oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dPave1Ratio, p2_3,
                vLaneSlope.Value, vFlip);

            if (1 == oPoints1_3.Length)
            {
                dX = oPoints1_3[0].X;
                dY = oPoints1_3[0].Y;
                oPt[16] = oPts.Add(dX, dY, "USP04");
            }
            else
            {
                RecordError(CorridorError.StrokeFailed,
                    ResourceLoader.LoadString(7516));
                return;
            }


            // Base step. Point 19, the outer base edge, is the point from which every link set
            // below continues to point 20.
            dX = oPt[16].Offset + vBaseExtension.Value * vFlip;
            dY = oPt[16].Elevation + vBaseExtension.Value * vLaneSlope.Value;
            oPt[17] = oPts.Add(dX, dY, CodesSpecific.getLocalCode("EPS_Pave3"));

            p1_3 = new Point2d(oPt[17].Offset, oPt[17].Elevation);
            p2_3 = new Point2d(oPt[18].Offset, oPt[18].Elevation);
            oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dPave1Ratio, p2_3,
                vLaneSlope.Value, vFlip);

            if (1 == oPoints1_3.Length)
            {
                dX = oPoints1_3[0].X;
                dY = oPoints1_3[0].Y;
                oPt[19] = oPts.Add(dX, dY, "USP05");
            }
            else
            {
                RecordError(CorridorError.StrokeFailed,
                    ResourceLoader.LoadString(7516));
                return;
            }

            // Drain axis is measured from point 2, so it follows any high-fill widening. With the
            // defaults it is 0.75 + 0.3 = 1.05 on the right.
            double d23_x = oPt[2].Offset +
                           vPositionofDrainAxisinReferencetoShoulderHingepoint.Value *
                           vFlip;


            // Layout mode never builds a gutter or drain, since GetSubbaseDaylightPoint has also
            // forced those inputs off, so only the subbase edge is built here.
            if (ContextCorridorState.Mode == CorridorMode.Layout)
            {
                isFill = false;
                isGutter = false;
                hasDrain = false;
                // With an extension, point 20 ends the subbase at the lane slope. The subbase then
                // tapers to MinimumSubbaseDepth before meeting the side slope at point 30.
                if (Math.Abs(vSubbaseExtension.Value) > 1e-05)
                {
                    dX = oPt[19].Offset + vSubbaseExtension.Value * vFlip;
                    dY = oPt[19].Elevation + vSubbaseExtension.Value *
                        vLaneSlope.Value;
                    oPt[20] = oPts.Add(dX, dY, CodesSpecific.Codes.EPSSub.Code);
                    P20IsExtended = false;
                    // Point 29 drops by SubbaseDepth − MinimumSubbaseDepth at the edge slope. With
                    // the defaults that is 0.1 down and 0.1 / 0.951 ≈ 0.105 out.
                    dX = oPt[20].Offset +
                         Math.Abs((vSubbaseDepth.Value - vMinimumSubbaseDepth.Value) /
                                  dPave1Ratio) * vFlip;
                    dY = oPt[20].Elevation -
                         Math.Abs(vSubbaseDepth.Value - vMinimumSubbaseDepth.Value);
                    oPt[29] = oPts.Add(dX, dY, "USP06");
                    p1_3 = new Point2d(oPt[26].Offset, oPt[26].Elevation);
                    p2_3 = new Point2d(oPt[29].Offset, oPt[29].Elevation);
                    // Point 30 is where the subbase-slope line from point 29 meets the side slope
                    // through point 26.
                    oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dRatio, p2_3,
                        vSubbaseSlope.Value,
                        vFlip);
                    if (1 == oPoints1_3.Length)
                    {
                        dX = oPoints1_3[0].X;
                        dY = oPoints1_3[0].Y;
                        oPt[30] = oPts.Add(dX, dY, "USP07");
                    }
                    else
                    {
                        RecordError(CorridorError.StrokeFailed,
                            ResourceLoader.LoadString(7517));
                        return;
                    }
                }
                else
                {
                    // Without an extension, point 20 is where the lane-slope line through point 18
                    // meets the side slope through point 26; it carries both codes.
                    p1_3 = new Point2d(oPt[26].Offset, oPt[26].Elevation);
                    p2_3 = new Point2d(oPt[18].Offset, oPt[18].Elevation);
                    oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dRatio, p2_3,
                        vLaneSlope.Value,
                        vFlip);
                    if (1 == oPoints1_3.Length)
                    {
                        dX = oPoints1_3[0].X;
                        dY = oPoints1_3[0].Y;
                        oPt[20] = oPts.Add(dX, dY, "USP07", CodesSpecific.Codes.EPSSub.Code);
                        P20IsExtended = true;
                    }
                    else
                    {
                        RecordError(CorridorError.StrokeFailed,
                            ResourceLoader.LoadString(7517));
                        return;
                    }
                }
            }
            else //Corridor
            {
                // A gutter needs cut. isFill was set by GetSubbaseDaylightPoint, and on fill this
                // falls to the non-gutter branch even when a gutter was requested.
                if (vCreateGutter.Value == CreateGutter.Yes && !isFill)
                {
                    isGutter = true;
                    if (vCreateDrain.Value == CreateDrain.Always ||
                        vCreateDrain.Value == CreateDrain.OnlyifGutteriscreated)
                    {
                        hasDrain = true;
                        // Point 23, the inner drain top edge, sits half the top width inside the
                        // axis, on the subbase-slope line from point 22. With the defaults it is
                        // at offset 1.05 − 0.25 = 0.80 and elevation −0.50 + 0.80 × −0.03 =
                        // −0.524.
                        dX = d23_x - vDrainTopWidth.Value / 2.0d * vFlip;
                        dY = oPt[22].Elevation +
                             Math.Abs(dX - oPt[22].Offset) * vSubbaseSlope.Value;
                        oPt[23] = oPts.Add(dX, dY, "USP13");

                        // A drain target can only deepen the drain from point 23. A target at or
                        // above point 23 leaves DrainDepth unchanged and records a warning.
                        // Otherwise the depth becomes the absolute drop from point 23 to the
                        // target.
                        if (hasDrainDepthTarget)
                        {
                            if (dDrainBottomEleFromTarget >=
                                oOrigin.Elevation + oPt[23].Elevation)
                            {
                                RecordWarning(CorridorError.InputParamError,
                                    ResourceLoader.LoadString(7518));
                            }
                            else
                                vDrainDepth.Value = oOrigin.Elevation + oPt[23].Elevation -
                                                    dDrainBottomEleFromTarget;
                        }


                        // Bottom points 27, 28 and 31 sit DrainDepth below point 23, with the
                        // bottom width centred on the axis. With the defaults, 27 is at 0.85, 31
                        // at 1.05 and 28 at 1.25, all at elevation −0.924.
                        dX = d23_x - vDrainBottomWidth.Value / 2.0d * vFlip;
                        dY = oPt[23].Elevation - vDrainDepth.Value;
                        oPt[27] = oPts.Add(dX, dY, CodesSpecific.Codes.DrainBottomInside.Code);

                        dX = oPt[27].Offset + vDrainBottomWidth.Value * vFlip;
                        dY = oPt[23].Elevation - vDrainDepth.Value;
                        oPt[28] = oPts.Add(dX, dY, CodesSpecific.Codes.DrainBottomOutside.Code);

                        dX = oPt[27].Offset + vDrainBottomWidth.Value / 2.0d * vFlip;
                        dY = oPt[23].Elevation - vDrainDepth.Value;
                        oPt[31] = oPts.Add(dX, dY, CodesSpecific.Codes.DrainBottom.Code);

                        // Point 25, the outer drain top, starts one top width from point 23 along
                        // the subbase slope: (1.30, −0.539) with the defaults.
                        dX = oPt[23].Offset + vDrainTopWidth.Value * vFlip;
                        dY = oPt[23].Elevation + vDrainTopWidth.Value * vSubbaseSlope.Value;
                        // If the rise from point 25 to point 26 is flatter than
                        // Subbase2MinimumSlope, point 25 is lowered so the rise equals that slope.
                        // With 26 at −0.50 and 0.8 away, the rise is 0.039 / 0.8 ≈ 0.049 < 0.06,
                        // so point 25 moves to −0.548.
                        if ((oPt[26].Elevation - dY) /
                            Math.Abs(oPt[26].Offset - dX) < vSubbase2MinimumSlope.Value)
                        {
                            dX = oPt[23].Offset + vDrainTopWidth.Value * vFlip;
                            double offsetDif = Math.Abs(oPt[26].Offset - dX);
                            dY = oPt[26].Elevation - offsetDif * vSubbase2MinimumSlope.Value;
                        }

                        oPt[25] = oPts.Add(dX, dY, "USP06", CodesSpecific.Codes.DrainTopOutside.Code);
                        // Point 24 lies on the inner drain wall 23→27, extended to the elevation
                        // of point 25. With a wall slope of −0.4 / 0.05 = −8 and a drop of 0.024,
                        // it sits 0.003 outside point 23. A wall with no horizontal run (within
                        // 0.0001) is handled separately by placing point 24 straight below or
                        // above point 23.
                        if (Math.Abs(oPt[27].Offset - oPt[23].Offset) > 0.0001)
                        {
                            dX = oPt[23].Offset +
                                 Math.Abs((oPt[25].Elevation - oPt[23].Elevation) /
                                          ((oPt[27].Elevation - oPt[23].Elevation) /
                                           (oPt[27].Offset - oPt[23].Offset))) * vFlip;
                            dY = oPt[25].Elevation;
                        }
                        else
                        {
                            dX = oPt[23].Offset;
                            dY = oPt[25].Elevation;
                        }

                        oPt[24] = oPts.Add(dX, dY, CodesSpecific.Codes.DrainTopInside.Code);
                    }
                    else if (vCreateDrain.Value == CreateDrain.Never)
                    {
                        // Gutter without drain: point 25 is where the subbase slope from point 22
                        // meets the minimum-slope line from point 26; the drain points stay unset.
                        hasDrain = false;
                        p1_3 = new Point2d(oPt[22].Offset, oPt[22].Elevation);
                        p2_3 = new Point2d(oPt[26].Offset, oPt[26].Elevation);
                        oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, vSubbaseSlope.Value,
                            p2_3,
                            vSubbase2MinimumSlope.Value, vFlip);
                        if (1 == oPoints1_3.Length)
                        {
                            dX = oPoints1_3[0].X;
                            dY = oPoints1_3[0].Y;
                            oPt[25] = oPts.Add(dX, dY, "USP06");
                        }
                        else
                        {
                            RecordError(CorridorError.StrokeFailed,
                                ResourceLoader.LoadString(7519));
                            return;
                        }
                    }

                    // Point 20 closes the subbase edge on the gutter: the lane-slope line from
                    // point 19 meets a line from point 25 rising at the edge slope. Unlike the
                    // other calls, this one passes vFlip and −vFlip, so the two rays carry
                    // opposite side signs.
                    p1_3 = new Point2d(oPt[19].Offset, oPt[19].Elevation);
                    p2_3 = new Point2d(oPt[25].Offset, oPt[25].Elevation);
                    oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, vLaneSlope.Value, p2_3,
                        -dPave1Ratio, vFlip, vFlip * -1.0d);
                    if (1 == oPoints1_3.Length)
                    {
                        dX = oPoints1_3[0].X;
                        dY = oPoints1_3[0].Y;
                        oPt[20] = oPts.Add(dX, dY, CodesSpecific.Codes.EPSSub.Code);
                        P20IsExtended = false;
                    }
                    else
                    {
                        RecordError(CorridorError.StrokeFailed,
                            ResourceLoader.LoadString(7516));
                        return;
                    }
                }
                else
                {
                    // Non-gutter corridor branch: builds the same subbase edge as Layout mode,
                    // then a drain only when CreateDrain is Always.
                    isGutter = false;
                    if (Math.Abs(vSubbaseExtension.Value) > 1e-05)
                    {
                        dX = oPt[19].Offset + vSubbaseExtension.Value * vFlip;
                        dY = oPt[19].Elevation + vSubbaseExtension.Value *
                            vLaneSlope.Value;
                        oPt[20] = oPts.Add(dX, dY, CodesSpecific.Codes.EPSSub.Code);
                        P20IsExtended = false;
                        dX = oPt[20].Offset +
                             Math.Abs((vSubbaseDepth.Value - vMinimumSubbaseDepth.Value) /
                                      dPave1Ratio) * vFlip;
                        dY = oPt[20].Elevation -
                             Math.Abs(vSubbaseDepth.Value - vMinimumSubbaseDepth.Value);
                        oPt[29] = oPts.Add(dX, dY, "USP06");
                        p1_3 = new Point2d(oPt[26].Offset, oPt[26].Elevation);
                        p2_3 = new Point2d(oPt[29].Offset, oPt[29].Elevation);

                        oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dRatio, p2_3,
                            vSubbaseSlope.Value,
                            vFlip);
                        if (1 == oPoints1_3.Length)
                        {
                            dX = oPoints1_3[0].X;
                            dY = oPoints1_3[0].Y;
                            oPt[30] = oPts.Add(dX, dY, "USP07");
                        }
                        else
                        {
                            RecordError(CorridorError.StrokeFailed,
                                ResourceLoader.LoadString(7517));
                            return;
                        }
                    }
                    else
                    {
                        p1_3 = new Point2d(oPt[26].Offset, oPt[26].Elevation);
                        p2_3 = new Point2d(oPt[18].Offset, oPt[18].Elevation);
                        oPoints1_3 = Algorithm.IntersectionOfRays(p1_3, dRatio, p2_3,
                            vLaneSlope.Value,
                            vFlip);
                        if (1 == oPoints1_3.Length)
                        {
                            dX = oPoints1_3[0].X;
                            dY = oPoints1_3[0].Y;
                            oPt[20] = oPts.Add(dX, dY, "USP07", CodesSpecific.Codes.EPSSub.Code);
                            P20IsExtended = true;
                        }
                        else
                        {
                            RecordError(CorridorError.StrokeFailed,
                                ResourceLoader.LoadString(7517));
                            return;
                        }
                    }

                    // A drain without a gutter gets no minimum-slope check, so point 25 stays on
                    // the subbase-slope line one top width out from point 23.
                    if (vCreateDrain.Value == CreateDrain.Always)
                    {
                        hasDrain = true;
                        dX = d23_x - vDrainTopWidth.Value / 2.0d * vFlip;
                        dY = oPt[22].Elevation +
                             Math.Abs(dX - oPt[22].Offset) * vSubbaseSlope.Value;
                        oPt[23] = oPts.Add(dX, dY, "USP13");

                        if (hasDrainDepthTarget)
                        {
                            if (dDrainBottomEleFromTarget >=
                                oOrigin.Elevation + oPt[23].Elevation)
                            {
                                RecordWarning(CorridorError.InputParamError,
                                    ResourceLoader.LoadString(7518));
                            }
                            else
                                vDrainDepth.Value = oOrigin.Elevation + oPt[23].Elevation -
                                                    dDrainBottomEleFromTarget;
                        }


                        dX = d23_x - vDrainBottomWidth.Value / 2.0d * vFlip;
                        dY = oPt[23].Elevation - vDrainDepth.Value;
                        oPt[27] = oPts.Add(dX, dY, CodesSpecific.Codes.DrainBottomInside.Code);

                        dX = oPt[27].Offset + vDrainBottomWidth.Value * vFlip;
                        dY = oPt[23].Elevation - vDrainDepth.Value;
                        oPt[28] = oPts.Add(dX, dY, CodesSpecific.Codes.DrainBottomOutside.Code);

                        dX = oPt[27].Offset + vDrainBottomWidth.Value / 2.0d * vFlip;
                        dY = oPt[23].Elevation - vDrainDepth.Value;
                        oPt[31] = oPts.Add(dX, dY, CodesSpecific.Codes.DrainBottom.Code);

                        dX = oPt[23].Offset + vDrainTopWidth.Value * vFlip;
                        dY = oPt[23].Elevation + vDrainTopWidth.Value * vSubbaseSlope.Value;

                        oPt[25] = oPts.Add(dX, dY, CodesSpecific.Codes.DrainTopOutside.Code);
                        if (Math.Abs(oPt[27].Offset - oPt[23].Offset) > 0.0001)
                        {
                            dX = oPt[23].Offset +
                                 Math.Abs((oPt[25].Elevation - oPt[23].Elevation) /
                                          ((oPt[27].Elevation - oPt[23].Elevation) /
                                           (oPt[27].Offset - oPt[23].Offset))) * vFlip;
                            dY = oPt[25].Elevation;
                        }
                        else
                        {
                            dX = oPt[23].Offset;
                            dY = oPt[25].Elevation;
                        }

                        oPt[24] = oPts.Add(dX, dY, CodesSpecific.Codes.DrainTopInside.Code);
                    }
                    else if (vCreateDrain.Value == CreateDrain.Never ||
                             vCreateDrain.Value == CreateDrain.OnlyifGutteriscreated)
                    {
                        // OnlyifGutteriscreated also lands here, because no gutter was built.
                        hasDrain = false;
                    }
                }
            }

            // The stepped top outline of the pavement layers, from point 1 to point 19. The first
            // of its links that crosses the underside of the shoulder top layer is split to start
            // the shoulder shapes.
            List<Link> oLk1 = new List<Link>();
            oLk1.Add(oLks.Add(oPt[1], oPt[4], CodesSpecific.Codes.Pave1.Code));
            oLk1.Add(oLks.Add(oPt[4], oPt[5], ""));
            oLk1.Add(oLks.Add(oPt[5], oPt[10], CodesSpecific.Codes.Pave2.Code));
            oLk1.Add(oLks.Add(oPt[10], oPt[11], ""));
            oLk1.Add(oLks.Add(oPt[11], oPt[13], CodesSpecific.Codes.Pave3.Code));
            oLk1.Add(oLks.Add(oPt[13], oPt[14], ""));
            oLk1.Add(oLks.Add(oPt[14], oPt[16], "Pave4"));
            oLk1.Add(oLks.Add(oPt[16], oPt[17], ""));
            oLk1.Add(oLks.Add(oPt[17], oPt[19], CodesSpecific.Codes.Base.Code));


            // dLineSeg is the unbounded line through point 8 parallel to the shoulder surface 1→2,
            // which is the underside of the shoulder top layer.
            Vector2d v2d = new Vector2d();
            Point2d p1 = new Point2d(oPt[1].Offset, oPt[1].Elevation);
            Point2d p2 = new Point2d(oPt[2].Offset, oPt[2].Elevation);
            v2d = p1 - p2;
            Line2d dLineSeg = new Line2d(new Point2d(oPt[8].Offset, oPt[8].Elevation), v2d);

            //TopLink
            List<Link> oLk0 = new List<Link>();
            List<Link> oLk0_2 = new List<Link>();

            // Links before the crossing go to oLk0, the shoulder top layer. The first half of the
            // split link also goes there, and the second half plus every later link goes to
            // oLk0_2, the shape beneath.
            for (int i = 0; i < oLk1.Count; i++)
            {
                p1 = new Point2d(oLk1[i].Points[0].Offset, oLk1[i].Points[0].Elevation);
                p2 = new Point2d(oLk1[i].Points[1].Offset, oLk1[i].Points[1].Elevation);
                LineSegment2d pSeg2d = new LineSegment2d(p1, p2);

                // Only the first crossed segment is split. If no segment is crossed, point 6 stays
                // unset and the shoulder is not drawn.
                Point2d[] oPts2D = pSeg2d.IntersectWith(dLineSeg);

                if (oPts2D != null && oPts2D.Length > 0)
                {
                    oPt[6] = oPts.Add(oPts2D[0].X, oPts2D[0].Y, "USP09");
                    oLk0.Add(oLks.Add(oLk1[i].Points[0], oPt[6], ""));
                    oLk0_2.Add(oLks.Add(oPt[6], oLk1[i].Points[1], ""));

                    for (int j = i + 1; j < oLk1.Count; j++)
                    {
                        oLk0_2.Add(oLk1[j]);
                    }

                    break;
                }

                oLk0.Add(oLk1[i]);
            }

            if (oPt[6] == null)
            {
                RecordError(CorridorError.StrokeFailed,
                    ResourceLoader.LoadString(7516));
                return;
            }

            // USS03 closes back along 6→8 on the underside, 8→2 up the side slope and 2→1 along
            // the shoulder surface.
            oLk0.Add(oLks.Add(oPt[6], oPt[8], "USL01"));
            oLk0.Add(oLks.Add(oPt[8], oPt[2], CodesSpecific.Codes.Top.Code, "USLT1"));
            oLk0.Add(oLks.Add(oPt[2], oPt[1], CodesSpecific.Codes.Top.Code, CodesSpecific.Codes.Gravel.Code));
            oShps.Add(oLk0.ToArray(), "USS03");

            List<Link> oLk2 = new List<Link>();
            List<Link> oLk21 = new List<Link>();

            // Three outlines follow, chosen by how point 20 was built: on the side slope, on the
            // gutter, or at a subbase extension with taper points 29 and 30.
            if (P20IsExtended)
            {
                // USS01, the area under the shoulder top layer, returns from point 19 through 20
                // and 7 to point 6.
                oLk0_2.Add(oLks.Add(oPt[19], oPt[20], "SB"));
                oLk0_2.Add(oLks.Add(oPt[20], oPt[7], "USL02"));
                oLk0_2.Add(oLks.Add(oPt[7], oPt[6], ""));
                oShps.Add(oLk0_2.ToArray(), "USS01");

                // Drain shape USS02 runs 24→27→28→25→24. Its last link is reused as oLk21[3] in
                // the subbase outline, so both shapes share it.
                if (hasDrain)
                {
                    oLk21.Add(oLks.Add(oPt[24], oPt[27], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.DrainBottom.Code));
                    oLk21.Add(oLks.Add(oPt[27], oPt[28], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.DrainBottom.Code));
                    oLk21.Add(oLks.Add(oPt[28], oPt[25], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.DrainBottom.Code));
                    oLk21.Add(oLks.Add(oPt[25], oPt[24], CodesSpecific.Codes.SubBase.Code, "USL04"));

                    oShps.Add(oLk21.ToArray(), "USS02");

                    // The subbase outline runs out along its top to point 26, down to 25, across
                    // the drain top by the shared link, then 24→23 and back along the subbase
                    // bottom 23→22→18.
                    oLk2.Add(oLks.Add(oPt[18], oPt[20], "SB"));
                    oLk2.Add(oLks.Add(oPt[20], oPt[26], "SB", "USL02"));
                    oLk2.Add(oLks.Add(oPt[26], oPt[25], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                    oLk2.Add(oLk21[3]);
                    oLk2.Add(oLks.Add(oPt[24], oPt[23], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                    oLk2.Add(oLks.Add(oPt[23], oPt[22], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                    oLk2.Add(oLks.Add(oPt[22], oPt[18], ""));
                    oShps.Add(oLk2.ToArray(), CodesSpecific.Codes.SubBase.Code);
                }
                else
                {
                    // No drain: the subbase is the quadrilateral 18-20-26-22.
                    oLk2.Add(oLks.Add(oPt[18], oPt[20], "SB"));
                    oLk2.Add(oLks.Add(oPt[20], oPt[26], "SB", "USL02"));
                    oLk2.Add(oLks.Add(oPt[26], oPt[22], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                    oLk2.Add(oLks.Add(oPt[22], oPt[18], ""));
                    oShps.Add(oLk2.ToArray(), CodesSpecific.Codes.SubBase.Code);
                }
            }
            else
            {
                if (isGutter)
                {
                    // Here USS01 includes the gutter: from point 20 down to point 25, up to 26 and
                    // on along the side slope to 7. Link l (20→25) is reused as the subbase's top
                    // edge.
                    oLk0_2.Add(oLks.Add(oPt[19], oPt[20], "SB"));
                    Link l = oLks.Add(oPt[20], oPt[25], "SB"); //25 is Drain Top Outside
                    oLk0_2.Add(l);
                    oLk0_2.Add(oLks.Add(oPt[25], oPt[26], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                    oLk0_2.Add(oLks.Add(oPt[26], oPt[7], "USL02"));
                    oLk0_2.Add(oLks.Add(oPt[7], oPt[6], ""));

                    oShps.Add(oLk0_2.ToArray(), "USS01");

                    if (hasDrain)
                    {
                        oLk21.Add(oLks.Add(oPt[24], oPt[27], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.DrainBottom.Code));
                        oLk21.Add(oLks.Add(oPt[27], oPt[28], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.DrainBottom.Code));
                        oLk21.Add(oLks.Add(oPt[28], oPt[25], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.DrainBottom.Code));
                        oLk21.Add(oLks.Add(oPt[25], oPt[24], CodesSpecific.Codes.SubBase.Code, "USL04"));

                        oShps.Add(oLk21.ToArray(), "USS02");

                        oLk2.Add(oLks.Add(oPt[18], oPt[20], "SB"));
                        oLk2.Add(l);
                        oLk2.Add(oLk21[3]);
                        oLk2.Add(oLks.Add(oPt[24], oPt[23], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                        oLk2.Add(oLks.Add(oPt[23], oPt[22], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                        oLk2.Add(oLks.Add(oPt[22], oPt[18], ""));

                        oShps.Add(oLk2.ToArray(), CodesSpecific.Codes.SubBase.Code);
                    }
                    else
                    {
                        // Gutter without drain: the subbase is 18-20-25-22, sharing link l with
                        // USS01.
                        oLk2.Add(oLks.Add(oPt[18], oPt[20], "SB"));
                        oLk2.Add(l);
                        oLk2.Add(oLks.Add(oPt[25], oPt[22], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                        oLk2.Add(oLks.Add(oPt[22], oPt[18], ""));

                        oShps.Add(oLk2.ToArray(), CodesSpecific.Codes.SubBase.Code);
                    }
                }
                else
                {
                    // Extension case: l (20→29) and l2 (29→30) trace the subbase taper and are
                    // shared by USS01 and the subbase outline.
                    oLk0_2.Add(oLks.Add(oPt[19], oPt[20], "SB"));
                    Link l = oLks.Add(oPt[20], oPt[29], "SB");
                    oLk0_2.Add(l);
                    Link l2 = oLks.Add(oPt[29], oPt[30], "SB");
                    oLk0_2.Add(l2);
                    oLk0_2.Add(oLks.Add(oPt[30], oPt[7], "USL02"));
                    oLk0_2.Add(oLks.Add(oPt[7], oPt[6], ""));

                    oShps.Add(oLk0_2.ToArray(), "USS01");

                    if (hasDrain)
                    {
                        oLk21.Add(oLks.Add(oPt[24], oPt[27], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.DrainBottom.Code));
                        oLk21.Add(oLks.Add(oPt[27], oPt[28], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.DrainBottom.Code));
                        oLk21.Add(oLks.Add(oPt[28], oPt[25], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.DrainBottom.Code));
                        oLk21.Add(oLks.Add(oPt[25], oPt[24], CodesSpecific.Codes.SubBase.Code, "USL04"));

                        oShps.Add(oLk21.ToArray(), "USS02");

                        oLk2.Add(oLks.Add(oPt[18], oPt[20], "SB"));
                        oLk2.Add(l);
                        oLk2.Add(l2);
                        oLk2.Add(oLks.Add(oPt[30], oPt[26], "SB", "USL02"));
                        oLk2.Add(oLks.Add(oPt[26], oPt[25], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                        oLk2.Add(oLk21[3]);
                        oLk2.Add(oLks.Add(oPt[24], oPt[23], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                        oLk2.Add(oLks.Add(oPt[23], oPt[22], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                        oLk2.Add(oLks.Add(oPt[22], oPt[18], ""));

                        oShps.Add(oLk2.ToArray(), CodesSpecific.Codes.SubBase.Code);
                    }
                    else
                    {
                        oLk2.Add(oLks.Add(oPt[18], oPt[20], "SB"));
                        oLk2.Add(l);
                        oLk2.Add(l2);
                        oLk2.Add(oLks.Add(oPt[30], oPt[26], "SB", "USL02"));
                        oLk2.Add(oLks.Add(oPt[26], oPt[22], CodesSpecific.Codes.Datum.Code, CodesSpecific.Codes.SubBase.Code));
                        oLk2.Add(oLks.Add(oPt[22], oPt[18], ""));

                        oShps.Add(oLk2.ToArray(), CodesSpecific.Codes.SubBase.Code);
                    }
                }
            }


            // Pavement and base layer shapes. Each gets its own new links rather than reusing
            // those in oLk1.
            List<Link> oLk31 = new List<Link>();
            List<Link> oLk32 = new List<Link>();
            List<Link> oLk33 = new List<Link>();
            List<Link> oLk34 = new List<Link>();
            List<Link> oLk35 = new List<Link>();

            // Pave1 is the triangle 1-4-3. The lower layers are quadrilaterals between consecutive
            // stack points and step points.
            oLk31.Add(oLks.Add(oPt[1], oPt[4], CodesSpecific.Codes.Pave1.Code));
            oLk31.Add(oLks.Add(oPt[4], oPt[3], ""));
            oLk31.Add(oLks.Add(oPt[3], oPt[1], ""));
            oShps.Add(oLk31.ToArray(), CodesSpecific.Codes.Pave1.Code);

            oLk32.Add(oLks.Add(oPt[3], oPt[5], CodesSpecific.Codes.Pave2.Code));
            oLk32.Add(oLks.Add(oPt[5], oPt[10], CodesSpecific.Codes.Pave2.Code));
            oLk32.Add(oLks.Add(oPt[10], oPt[9], ""));
            oLk32.Add(oLks.Add(oPt[9], oPt[3], ""));
            oShps.Add(oLk32.ToArray(), CodesSpecific.Codes.Pave2.Code);


            oLk33.Add(oLks.Add(oPt[9], oPt[11], CodesSpecific.Codes.Pave3.Code));
            oLk33.Add(oLks.Add(oPt[11], oPt[13], CodesSpecific.Codes.Pave3.Code));
            oLk33.Add(oLks.Add(oPt[13], oPt[12], ""));
            oLk33.Add(oLks.Add(oPt[12], oPt[9], ""));
            oShps.Add(oLk33.ToArray(), CodesSpecific.Codes.Pave3.Code);

            oLk34.Add(oLks.Add(oPt[12], oPt[14], "Pave4"));
            oLk34.Add(oLks.Add(oPt[14], oPt[16], "Pave4"));
            oLk34.Add(oLks.Add(oPt[16], oPt[15], ""));
            oLk34.Add(oLks.Add(oPt[15], oPt[12], ""));
            oShps.Add(oLk34.ToArray(), "Pave4");

            oLk35.Add(oLks.Add(oPt[15], oPt[17], CodesSpecific.Codes.Base.Code));
            oLk35.Add(oLks.Add(oPt[17], oPt[19], CodesSpecific.Codes.Base.Code));
            oLk35.Add(oLks.Add(oPt[19], oPt[18], ""));
            oLk35.Add(oLks.Add(oPt[18], oPt[15], ""));
            oShps.Add(oLk35.ToArray(), CodesSpecific.Codes.Base.Code);


            Link l2_21 = null;
            Link l2_22 = null;
            Link l2_1 = null;

            /*Add Link USLT1, which contain Top_BM_Slope.*/
            if (isUSP8and10mixed)
            {
                // Point 21 now sits on point 8, so the topsoil outline needs a corner under it.
                // That corner is where the vertical line through point 21 meets the line from
                // point 7 toward point 26. Line2d is unbounded, so the 50-unit offsets only set
                // directions.
                Line2d ls1;
                Point2d cPoint1 = new Point2d(oPt[21].Offset, oPt[21].Elevation);
                Point2d cPoint2 = new Point2d(oPt[21].Offset, oPt[21].Elevation - 50.0d);
                ls1 = new Line2d(cPoint1, cPoint2);
                // Point 7, drawn in every branch, lies on the daylight line through point 26.
                Point2d nCenterPoint = new Point2d(oPt[7].Offset, oPt[7].Elevation);
                Point2d nEndPoint = new Point2d(oPt[26].Offset, oPt[26].Elevation);
                Point2d nEndRayPoint = nCenterPoint.Add(
                    nCenterPoint.GetVectorTo(nEndPoint).GetNormal() * 50);
                Line2d ls2 = new Line2d(nCenterPoint, nEndRayPoint);
                Point2d[] oPts2D = ls1.IntersectWith(ls2, new Tolerance());
                if (oPts2D.Length > 0)
                {
                    Point ptc = oPts.Add(oPts2D[0].X, oPts2D[0].Y, "Temp_CODE");
                    l2_21 = oLks.Add(oPt[26], ptc, "Temp_CODE");
                    l2_22 = oLks.Add(ptc, oPt[21], "Temp_CODE");
                }
            }
            else
            {
                // Normal case: the exposed slope from point 8 out to point 21 carries the Top and
                // Daylight codes.
                l2_1 = oLks.Add(oPt[8], oPt[21], CodesSpecific.Codes.Top.Code,
                    CodesSpecific.Codes.Daylight.Code, "USLT1");
            }

            // height is normally soil_V, the topsoil thickness at the subbase daylight point.
            // Within 0.001 of zero, for example with TopsoilDepth 0 and point 21 not moved, no TS
            // shape is added.
            double height = oPt[21].Elevation - oPt[26].Elevation;
            bool heightFlag = true;

            if (Math.Abs(height) <= (0.001))
                heightFlag = false;

            if (heightFlag)
            {
                // The topsoil outline runs 8→21→26→7→8 in the normal case. In the moved case it is
                // 26→corner→21, then 8→7→26.
                List<Link> oLks1 = new List<Link>();
                if (isUSP8and10mixed)
                {
                    oLks1.Add(l2_21);
                    oLks1.Add(l2_22);
                    oLks1.Add(oLks.Add(oPt[8], oPt[7], "USL03"));
                    oLks1.Add(oLks.Add(oPt[7], oPt[26], "USL02"));
                }
                else
                {
                    oLks1.Add(l2_1);
                    oLks1.Add(oLks.Add(oPt[21], oPt[26], ""));
                    oLks1.Add(oLks.Add(oPt[26], oPt[7], "USL02"));
                    oLks1.Add(oLks.Add(oPt[7], oPt[8], "USL03"));
                }

                oShps.Add(oLks1.ToArray(), "TS");
            }

            // Outputs are written only after a complete draw; the early returns skip them.
            OutputParameters();

        }

        /// <summary>
        /// soil_V and soil_H are the vertical and horizontal shifts that move a line of this slope
        /// TopsoilDepth away from itself, measured square to it. The formulas are soil_V =
        /// t·√(1+s²) and soil_H = t·√(1+1/s²).
        /// </summary>
        private void CalcSoil_H_V(ref double soil_H, ref double soil_V, ref double DaylightSlope)
        {
            soil_H = vTopsoilDepth.Value * Math.Sqrt(1.0d + 1.0d / (DaylightSlope * DaylightSlope));
            soil_V = Math.Abs(soil_H * DaylightSlope);
        }

        /// <summary>
        /// Returns the subbase daylight point in local coordinates, or null. It also sets
        /// DaylightSlope, soil_H and soil_V through ref, fills FillHeight on fill, sets isFill, and
        /// clears isGutter on fill. On the high-fill path it moves ShoulderHingePoint outward,
        /// which the caller relies on when placing point 2.
        /// </summary>
        private PointInMem GetSubbaseDaylightPoint(ref PointInMem ShoulderHingePoint, PointInMem BottomLeftPoint,
            ref double soil_H, ref double soil_V, ref double DaylightSlope, ref double FillHeight)
        {
            // Reset first so a fill result from the previous draw does not carry over. The slope
            // and topsoil shifts are recomputed from the cut slope for the same reason.
            isFill = false;
            PointInMem p = new PointInMem();

            DaylightSlope = -vDaylightSlopeforCut.Value;
            CalcSoil_H_V(ref soil_H, ref soil_V, ref DaylightSlope);
            if (ContextCorridorState.Mode == CorridorMode.Layout)
            {
                // No surface is read in Layout mode, so gutter and drain are switched off by
                // overwriting the inputs themselves, not just the flags.
                vCreateDrain.Value = CreateDrain.Never;
                vCreateGutter.Value = CreateGutter.No;
                isGutter = false;
                hasDrain = false;
                Point2d v1 = new Point2d(ShoulderHingePoint.Offset, ShoulderHingePoint.Elevation); //ShoulderHingePoint
                Point2d v2 = new Point2d(BottomLeftPoint.Offset, BottomLeftPoint.Elevation);
                // The cut side slope from the hinge meets the subbase-slope line from point 22;
                // exactly one intersection is required.
                Point2d[] oPoints = Algorithm.IntersectionOfRays(v1, DaylightSlope, v2, vSubbaseSlope.Value, vFlip);
                if (oPoints.Length == 1)
                {
                    //calc Subbase Daylight Point
                    double daylightVectorToSubbaseVectorRatio = Math.Abs(Math.Atan(DaylightSlope) - Math.Atan(vSubbaseSlope.Value));
                    double tan = Math.Tan(daylightVectorToSubbaseVectorRatio);
                    // The intersection is moved back inward along the subbase line to where that
                    // line meets the side slope lowered by soil_V. For two outward-falling slopes
                    // with the side slope steeper, per_x equals soil_V / |side slope − subbase
                    // slope|. With −0.3333, −0.03 and topsoil 0.15: H ≈ 0.4995 + 0.05, and per_x ≈
                    // 0.521 = 0.158 / 0.303.
                    double H1 = vTopsoilDepth.Value / tan;
                    double H2 = Math.Sqrt(soil_V * soil_V - vTopsoilDepth.Value * vTopsoilDepth.Value);
                    double H = H1 + H2;

                    double per_x = H / Math.Sqrt(1.0d + DaylightSlope * DaylightSlope);
                    double per_y = per_x * vSubbaseSlope.Value;

                    // Subtracting per_x·vFlip moves toward the pavement, and per_y keeps the point
                    // on the subbase line, here about 0.016 higher.
                    p.Offset = oPoints[0].X - per_x * vFlip;
                    p.Elevation = oPoints[0].Y - per_y;
                    p.Station = ContextCorridorState.CurrentStation;
                }
                else
                {
                    p = null;
                }
                return p;
            }
            else //Corridor --- MODE
            {
                // With a gutter, an elevation target for the gutter bottom takes precedence over
                // the fixed gutter depth. The point is placed where the cut slope from the hinge
                // reaches that absolute elevation, lowered by the topsoil.
                if (hasGutterDepthTarget && vCreateGutter.Value == CreateGutter.Yes)
                {
                    p.Elevation = dGutterBottomEleFromTarget - oOrigin.Elevation - soil_V;
                    p.Offset = ShoulderHingePoint.Offset + Math.Abs((dGutterBottomEleFromTarget - (oOrigin.Elevation + ShoulderHingePoint.Elevation)) / DaylightSlope) * vFlip;
                    p.Station = ContextCorridorState.CurrentStation;
                }
                else if (vCreateGutter.Value == CreateGutter.Yes)
                {
                    // Fixed gutter depth: the point on the cut slope that far below the hinge,
                    // lowered by soil_V. With 0.3 and −0.3333 it is 0.9 out and 0.3 + 0.158 down.
                    p.Offset = ShoulderHingePoint.Offset + Math.Abs(vGutterDepthBelowShoulderHingePoint.Value / DaylightSlope) * vFlip;
                    p.Elevation = ShoulderHingePoint.Elevation - vGutterDepthBelowShoulderHingePoint.Value - soil_V;
                    p.Station = ContextCorridorState.CurrentStation;
                }
                else
                {
                    // No gutter: same intersection and topsoil shift as in Layout mode.
                    Point2d v1 = new Point2d(ShoulderHingePoint.Offset, ShoulderHingePoint.Elevation); //ShoulderHingePoint
                    Point2d v2 = new Point2d(BottomLeftPoint.Offset, BottomLeftPoint.Elevation);
                    Point2d[] oPoints = Algorithm.IntersectionOfRays(v1, DaylightSlope, v2, vSubbaseSlope.Value, vFlip);
                    if (oPoints.Length == 1)
                    {
                        //calc Subbase Daylight Point
                        double daylightVectorToSubbaseVectorRatio = Math.Abs(Math.Atan(DaylightSlope) - Math.Atan(vSubbaseSlope.Value));
                        double tan = Math.Tan(daylightVectorToSubbaseVectorRatio);
                        double H1 = vTopsoilDepth.Value / tan;
                        double H2 = Math.Sqrt(soil_V * soil_V - vTopsoilDepth.Value * vTopsoilDepth.Value);
                        double H = H1 + H2;

                        double per_x = H / Math.Sqrt(1.0d + DaylightSlope * DaylightSlope);
                        double per_y = per_x * vSubbaseSlope.Value;

                        p.Offset = oPoints[0].X - per_x * vFlip;
                        p.Elevation = oPoints[0].Y - per_y;
                        p.Station = ContextCorridorState.CurrentStation;
                    }
                    else
                    {
                        p = null;
                    }
                }


                if (p != null)
                {
                    //p -> Subbase DaylightPoint
                    PointInMem p2 = new PointInMem();
                    // p2 is the absolute daylight point lowered by the cut tolerance. If even that
                    // is above the surface, the section is treated as fill. Example: a point at
                    // 100.15 with tolerance 0.2 is tested at 99.95.
                    p2.Offset = oOrigin.Offset + p.Offset;
                    p2.Elevation = oOrigin.Elevation + p.Elevation - vMaximumElevationofSubbaseDaylightPointaboveSurfaceforCut.Value;
                    p2.Station = p.Station;

                    if (ContextCorridorState.IsAboveSurface(oSurfaceTarget, oAlignmentID, p2) == true)
                    {
                        // Fill: the first fill slope applies, isGutter is cleared so no gutter can
                        // follow, and the topsoil shifts are recomputed for the new slope.
                        DaylightSlope = -vFillSlope1.Value;
                        FillHeight = vFillHeight1.Value;
                        isFill = true;
                        isGutter = false;
                        CalcSoil_H_V(ref soil_H, ref soil_V, ref DaylightSlope);

                        PointInMem ptTmp = new PointInMem();
                        // Test point FillHeight1 below the hinge on the first fill slope, lowered
                        // by soil_V; with 3.0 and −0.4 it is 7.5 out. If it is still above the
                        // surface, the second slope is used for the whole side.
                        ptTmp.Offset = oOrigin.Offset + ShoulderHingePoint.Offset + Math.Abs(vFillHeight1.Value / DaylightSlope) * vFlip;
                        ptTmp.Elevation = oOrigin.Elevation + ShoulderHingePoint.Elevation - vFillHeight1.Value - soil_V;
                        ptTmp.Station = ContextCorridorState.CurrentStation;
                        if (ContextCorridorState.IsAboveSurface(oSurfaceTarget, oAlignmentID, ptTmp) == true)
                        {
                            DaylightSlope = -vFillSlope2.Value;
                            CalcSoil_H_V(ref soil_H, ref soil_V, ref DaylightSlope);
                        }

                        Point2d v1 = new Point2d(ShoulderHingePoint.Offset,
                            ShoulderHingePoint.Elevation); //ShoulderHingePoint
                        Point2d v2 = new Point2d(BottomLeftPoint.Offset, BottomLeftPoint.Elevation);
                        // The daylight point is recomputed with the chosen fill slope, the same
                        // way as in cut. FillHeight becomes the drop from the hinge to the raw
                        // intersection.
                        Point2d[] oPoints =
                            Algorithm.IntersectionOfRays(v1, DaylightSlope, v2, vSubbaseSlope.Value, vFlip);
                        if (oPoints.Length == 1)
                        {
                            FillHeight = Math.Abs(ShoulderHingePoint.Elevation - oPoints[0].Y);

                            //calc Subbase Daylight Point
                            double daylightVectorToSubbaseVectorRatio =
                                Math.Abs(Math.Atan(DaylightSlope) - Math.Atan(vSubbaseSlope.Value));
                            double tan = Math.Tan(daylightVectorToSubbaseVectorRatio);
                            double H1 = vTopsoilDepth.Value / tan;
                            double H2 = Math.Sqrt(soil_V * soil_V - vTopsoilDepth.Value * vTopsoilDepth.Value);
                            double H = H1 + H2;

                            double per_x = H / Math.Sqrt(1.0d + DaylightSlope * DaylightSlope);
                            double per_y = per_x * vSubbaseSlope.Value;

                            p.Offset = oPoints[0].X - per_x * vFlip;
                            p.Elevation = oPoints[0].Y - per_y;
                            p.Station = ContextCorridorState.CurrentStation;

                            // Subbase DaylightPoint
                            p2.Offset = oOrigin.Offset + p.Offset;
                            p2.Elevation = oOrigin.Elevation + p.Elevation;
                            p2.Station = p.Station;

                            // In Design mode, a fill daylight point that ends up not above the
                            // surface only produces a warning; the point is kept.
                            if (ContextCorridorState.IsAboveSurface(oSurfaceTarget, oAlignmentID, p2) == false)
                                if (ContextCorridorState.Mode == CorridorMode.Design)
                                    RecordWarning(CorridorError.InputParamError, ResourceLoader.LoadString(7520));

                            // High fill, Design mode only: the slope is cast from the absolute
                            // hinge to the surface, and the drop is compared with
                            // MinimumHeightOfHighFill.
                            if (vDifferentShoulderWidthforHighFill.Value == DifferentShoulderWidthforHighFill.Yes &&
                                ContextCorridorState.Mode == CorridorMode.Design)
                            {
                                PointInMem pts = new PointInMem();
                                pts.Offset = oOrigin.Offset + ShoulderHingePoint.Offset;
                                pts.Elevation = oOrigin.Elevation + ShoulderHingePoint.Elevation;
                                pts.Station = ContextCorridorState.CurrentStation;
                                // The surface search direction follows the placement side.
                                bool flipBool = vFlip > 0.0;
                                // A slope that never meets the surface gives no height, so the
                                // shoulder keeps its width.
                                PointInMem ptss = (PointInMem)ContextCorridorState.IntersectSurface(oSurfaceTarget, oAlignmentID,
                                    pts, flipBool,
                                    DaylightSlope);
                                double height = ptss == null ? 0.0 : pts.Elevation - ptss.Elevation;

                                // Only a drop strictly greater than the minimum widens the
                                // shoulder. With a minimum of 4.0, a drop of exactly 4.0 keeps
                                // ShoulderWidth.
                                if (height > vMinimumHeightOfHighFill.Value)
                                {
                                    // The hinge moves by the width difference along the shoulder
                                    // slope: with the defaults, 0.5 out and 0.04 down.
                                    ShoulderHingePoint.Offset = ShoulderHingePoint.Offset +
                                                                (vShoulderWidthForHighFill.Value -
                                                                 vShoulderWidth.Value) *
                                                                vFlip;
                                    ShoulderHingePoint.Elevation = ShoulderHingePoint.Elevation +
                                                                   (vShoulderWidthForHighFill.Value -
                                                                    vShoulderWidth.Value) *
                                                                   vShoulderSlope;
                                    // The output hinge elevation follows the moved hinge.
                                    vShoulderHingeElevation = oOrigin.Elevation + ShoulderHingePoint.Elevation;

                                    // The daylight point is recomputed from the moved hinge with
                                    // the same fill slope and topsoil shifts.
                                    v1 = new Point2d(ShoulderHingePoint.Offset,
                                        ShoulderHingePoint.Elevation); //ShoulderHingePoint
                                    v2 = new Point2d(BottomLeftPoint.Offset, BottomLeftPoint.Elevation);
                                    oPoints = Algorithm.IntersectionOfRays(v1, DaylightSlope, v2, vSubbaseSlope.Value,
                                        vFlip);
                                    if (oPoints.Length == 1)
                                    {
                                        FillHeight = Math.Abs(ShoulderHingePoint.Elevation - oPoints[0].Y);

                                        //calc Subbase Daylight Point
                                        daylightVectorToSubbaseVectorRatio =
                                            Math.Abs(Math.Atan(DaylightSlope) - Math.Atan(vSubbaseSlope.Value));
                                        tan = Math.Tan(daylightVectorToSubbaseVectorRatio);
                                        H1 = vTopsoilDepth.Value / tan;
                                        H2 = Math.Sqrt(soil_V * soil_V - vTopsoilDepth.Value * vTopsoilDepth.Value);
                                        H = H1 + H2;

                                        per_x = H / Math.Sqrt(1.0d + DaylightSlope * DaylightSlope);
                                        per_y = per_x * vSubbaseSlope.Value;

                                        p.Offset = oPoints[0].X - per_x * vFlip;
                                        p.Elevation = oPoints[0].Y - per_y;
                                        p.Station = ContextCorridorState.CurrentStation;

                                        // Subbase DaylightPoint
                                        p2.Offset = oOrigin.Offset + p.Offset;
                                        p2.Elevation = oOrigin.Elevation + p.Elevation;
                                        p2.Station = p.Station;

                                        if (ContextCorridorState.IsAboveSurface(oSurfaceTarget, oAlignmentID, p2) ==
                                            false)
                                            if (ContextCorridorState.Mode == CorridorMode.Design)
                                                RecordWarning(CorridorError.InputParamError,
                                                    ResourceLoader.LoadString(7520));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A failed fill intersection returns null, which the caller reports as
                            // StrokeFailed.
                            p = null;
                        }
                    }
                }

                // In cut, p is the value from the gutter or intersection branch, unchanged.
                return p;
            }
        }

        #region CheckAndOverwriteParameters

        //------------Check and Overwrite Parameters----------------
        private bool CheckAndOverwriteParameters()
        {
            //检查overwrite参数


            if (vMinimumHeightOfHighFill.Value < 0.0d)
            {
                // Out-of-range inputs are reported as warnings and replaced by the parameter
                // default, and the draw goes on. Only a missing surface makes this method return
                // false.
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7014));
                vMinimumHeightOfHighFill.Value = vMinimumHeightOfHighFill.DefaultValue;
            }

            if (vPave1Depth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7025));
                vPave1Depth.Value = vPave1Depth.DefaultValue;
            }

            if (vPave2Depth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7027));
                vPave2Depth.Value = vPave2Depth.DefaultValue;
            }

            if (vPave3Depth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7029));
                vPave3Depth.Value = vPave3Depth.DefaultValue;
            }

            if (vPave4Depth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7031));
                vPave4Depth.Value = vPave4Depth.DefaultValue;
            }

            if (vBaseDepth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7033));
                vBaseDepth.Value = vBaseDepth.DefaultValue;
            }

            // SubbaseDepth must be strictly positive, unlike the other depths.
            if (vSubbaseDepth.Value <= 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanOrEqualToZero, ResourceLoader.LoadString(7035));
                vSubbaseDepth.Value = vSubbaseDepth.DefaultValue;
            }

            if (vMinimumSubbaseDepth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7037));
                vMinimumSubbaseDepth.Value = vMinimumSubbaseDepth.DefaultValue;
            }

            if (vMinimumSubbaseDepth.Value > vSubbaseDepth.Value)
            {
                // Clamped rather than reset to default. MinimumSubbaseDepth 0.3 with SubbaseDepth
                // 0.25 becomes 0.25, which makes point 29 coincide with point 20.
                RecordWarning(CorridorError.DataError, ResourceLoader.LoadString(7521));
                vMinimumSubbaseDepth.Value = vSubbaseDepth.Value;
            }

            if (vLayerEdgeAngle.Value > 90.0d)
            {
                // Angles above 90 or below 0 degrees are both put back to the default.
                RecordWarning(CorridorError.DataError, ResourceLoader.LoadString(7043));
                vLayerEdgeAngle.Value = vLayerEdgeAngle.DefaultValue;
            }
            else if (vLayerEdgeAngle.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueTooSmall, ResourceLoader.LoadString(7043));
                vLayerEdgeAngle.Value = vLayerEdgeAngle.DefaultValue;
            }

            if (Math.Abs(vLayerEdgeAngle.Value - 90.0d) < 1e-05)
                vLayerEdgeSlope = 10000;
            else
                vLayerEdgeSlope = Math.Tan(vLayerEdgeAngle.Value / 180 * 3.14159);

            if (vPave2Extension.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7045));
                vPave2Extension.Value = vPave2Extension.DefaultValue;
            }

            if (vPave3Extension.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7047));
                vPave3Extension.Value = vPave3Extension.DefaultValue;
            }

            if (vPave4Extension.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7049));
                vPave4Extension.Value = vPave4Extension.DefaultValue;
            }

            if (vSubbaseExtension.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7053));
                vSubbaseExtension.Value = vSubbaseExtension.DefaultValue;
            }

            if (vDaylightSlopeforCut.Value <= 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanOrEqualToZero, ResourceLoader.LoadString(7057));
                vDaylightSlopeforCut.Value = vDaylightSlopeforCut.DefaultValue;
            }

            if (vFillHeight1.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7059));
                vFillHeight1.Value = vFillHeight1.DefaultValue;
            }

            if (vFillSlope1.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7061));
                vFillSlope1.Value = vFillSlope1.DefaultValue;
            }

            if (vFillSlope2.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7063));
                vFillSlope2.Value = vFillSlope2.DefaultValue;
            }

            if (vShoulderTopLayerDepth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7065));
                vShoulderTopLayerDepth.Value = vShoulderTopLayerDepth.DefaultValue;
            }

            if (vTopsoilDepth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7067));
                vTopsoilDepth.Value = vTopsoilDepth.DefaultValue;
            }

            if (vDitchGutterForeslopeTopSoil.Value == DitchGutterForeslopeTopSoil.No)
            {
                // Applied after the negative-value check, so No wins over any entered depth.
                vTopsoilDepth.Value = 0.0d;
            }

            if (vGutterDepthBelowShoulderHingePoint.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7073));
                vGutterDepthBelowShoulderHingePoint.Value =
                    vGutterDepthBelowShoulderHingePoint.DefaultValue;
            }

            if (vSubbase2MinimumSlope.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7079));
                vSubbase2MinimumSlope.Value = vSubbase2MinimumSlope.DefaultValue;
            }


            if (vDrainBottomWidth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7090));
                vDrainBottomWidth.Value = vDrainBottomWidth.DefaultValue;
            }

            if (vDrainTopWidth.Value < 0.0d)
            {
                RecordWarning(CorridorError.ValueShouldNotBeLessThanZero, ResourceLoader.LoadString(7092));
                vDrainTopWidth.Value = vDrainTopWidth.DefaultValue;
            }


            // A layer with no depth has no step, so its extension is dropped, using a 1e-07
            // tolerance. The default Pave3Depth and Pave4Depth of 0 therefore discard their 0.05
            // extensions.
            if (vPave2Depth.Value - 1e-07 < 0.0d)
                vPave2Extension.Value = 0.0d;

            if (vPave3Depth.Value - 1e-07 < 0.0d)
                vPave3Extension.Value = 0.0d;

            if (vPave4Depth.Value - 1e-07 < 0.0d)
                vPave4Extension.Value = 0.0d;

            if (vBaseDepth.Value - 1e-07 < 0.0d)
                vBaseExtension.Value = 0.0d;

            //检查Overwrite参数
            vLayerEdgeSlope = -1.0d;

            // Sets the sign used for every outward offset.
            if (vSide.Value == PlacementSide.Right)
                vFlip = 1.0d;
            else if (vSide.Value == PlacementSide.Left)
                vFlip = -1.0d;

            // Per-draw state is reset before the Design-mode lookups, so values from the previous
            // draw do not leak. Layout mode keeps these zero and default values.
            vShoulderHingeElevation = 0.0d;

            oOrigin = new PointInMem();

            oOrigin.Offset = 0.0d;
            oOrigin.Elevation = 0.0d;


            vShoulderSlope = vDefaultShoulderSlope.Value;

            // The target flags are set again only when a lookup below succeeds.
            hasGutterDepthTarget = false;
            hasDrainDepthTarget = false;
            if (ContextCorridorState.Mode == CorridorMode.Design)
            {
                oAlignmentID = ObjectId.Null;

                // Fills oAlignmentID and oOrigin. The alignment is then opened for read for the
                // superelevation lookup.
                Utility.GetAlignmentAndOrigin(ContextCorridorState, ref oAlignmentID, ref oOrigin);
                Alignment oAlignment =
                    (Alignment)HostApplicationServices.WorkingDatabase.TransactionManager.GetObject(oAlignmentID,
                        OpenMode.ForRead);


                /*Superelevation Start*/

                ParamOffsetTargetCollection paramsOffsetTarget = ContextCorridorState.ParamsOffsetTarget;
                ParamElevationTargetCollection paramsElevationTarget = ContextCorridorState.ParamsElevationTarget;
                ParamSurfaceCollection paramsSurface = ContextCorridorState.ParamsSurface;

                SuperelevationHelper oSuper = null;

                // Any exception while building the helper or reading a slope is caught here and
                // ignored, leaving whatever slopes were set so far.
                try
                {
                    oSuper = new SuperelevationHelper(oAlignment, oOrigin.Station);
                    // vShoulderSlope is handed over by ref and the boolean result is ignored,
                    // unlike the lane slope below.
                    switch (vUseSuperelevationShoulderSlope.Value)
                    {
                        case UseSuperelevationShoulderSlope.Insidelane:
                            oSuper.InLane(vSide.Value.ToAlignmentSide(), ref vShoulderSlope);
                            break;
                        case UseSuperelevationShoulderSlope.Insideshoulderslope:
                            oSuper.InShoulder(vSide.Value.ToAlignmentSide(), ref vShoulderSlope);
                            break;
                        case UseSuperelevationShoulderSlope.Outsidelane:
                            oSuper.OutLane(vSide.Value.ToAlignmentSide(), ref vShoulderSlope);
                            break;
                        case UseSuperelevationShoulderSlope.Outsideshoulderslope:
                            oSuper.OutShoulder(vSide.Value.ToAlignmentSide(), ref vShoulderSlope);
                            break;
                        case UseSuperelevationShoulderSlope.No:
                            break;
                    }

                    // Each case reads into a local and copies it into LaneSlope only when the call
                    // returns true.
                    switch (vUseSuperelevationLaneSlope.Value)
                    {
                        case UseSuperelevationLaneSlope.Insidelane:
                            double slope4 = 0.0d;
                            if (oSuper.InLane(vSide.Value.ToAlignmentSide(), ref slope4))
                                vLaneSlope.Value = slope4;
                            break;
                        case UseSuperelevationLaneSlope.Insideshoulderslope:
                            double slope5 = 0.0d;
                            if (oSuper.InShoulder(vSide.Value.ToAlignmentSide(), ref slope5))
                                vLaneSlope.Value = slope5;
                            break;
                        case UseSuperelevationLaneSlope.Outsidelane:
                            double slope6 = 0.0d;
                            if (oSuper.OutLane(vSide.Value.ToAlignmentSide(), ref slope6))
                                vLaneSlope.Value = slope6;
                            break;
                        case UseSuperelevationLaneSlope.Outsideshoulderslope:
                            double slope7 = 0.0d;
                            if (oSuper.OutShoulder(vSide.Value.ToAlignmentSide(), ref slope7))
                                vLaneSlope.Value = slope7;
                            break;
                        case UseSuperelevationLaneSlope.No:
                            break;
                    }
                }
                catch (Exception)
                {
                    //oSuper == null ， Don’t Use SuperElevation
                }


                /*Superelevation End*/

                //Surface Name Input Check
                double dTargetOffset = 0;
                double dXOnTarget = 0;
                double dYOnTarget = 0;

                try
                {
                    // The only lookup whose failure stops the draw: an error is recorded and false
                    // is returned.
                    oSurfaceTarget = paramsSurface.Value("Daylight Surface");
                }
                catch (Exception)
                {
                    RecordError(CorridorError.SubassemblyError, "Daylight Surface");
                    return false;
                }

                //Shoulder Width Target Check
                try
                {
                    // Shoulder width becomes the horizontal distance from the origin to the
                    // target: origin at 3.5 and target at 4.4 give 0.9. If the offset cannot be
                    // computed, the entered width stays.
                    WidthOffsetTarget oTarget = paramsOffsetTarget.Value("Shoulder Width");
                    if (Utility.CalcOffsetToThisAlignment(oAlignmentID, ContextCorridorState.CurrentStation,
                        ref oTarget, vSide.Value.ToAlignmentSide(), ref dTargetOffset, ref dXOnTarget, ref dYOnTarget))
                        vShoulderWidth.Value = Math.Abs(oOrigin.Offset - dTargetOffset);
                }
                catch (Exception)
                {
                    //无法获取Target参数，使用设计值
                }

                //drain
                try
                {
                    // The drain axis from a target is measured from the alignment origin and
                    // reduced by ShoulderWidth, so this must run after the shoulder width lookup.
                    // For example, target 5.0, origin 3.5 and width 0.9 give 0.6.
                    WidthOffsetTarget oTarget = paramsOffsetTarget.Value(
                        "Position of drain axis in reference to Shoulder Hinge point");
                    if (Utility.CalcOffsetToThisAlignment(oAlignmentID, ContextCorridorState.CurrentStation,
                        ref oTarget, vSide.Value.ToAlignmentSide(), ref dTargetOffset, ref dXOnTarget, ref dYOnTarget))
                        vPositionofDrainAxisinReferencetoShoulderHingepoint.Value =
                            Math.Abs(oOrigin.Offset - dTargetOffset) - vShoulderWidth.Value;
                }
                catch (Exception)
                {
                    //无法获取Target参数，使用设计值
                }

                //Gutter Slope Height Target Check
                try
                {
                    SlopeElevationTarget oTarget =
                        paramsElevationTarget.Value("Gutter Depth below Shoulder Hinge Point");
                    // Stored as an absolute elevation; GetSubbaseDaylightPoint compares it with
                    // the origin plus the hinge elevation.
                    dGutterBottomEleFromTarget =
                        oTarget.GetElevation(oAlignmentID, ContextCorridorState.CurrentStation);
                    hasGutterDepthTarget = true;
                }
                catch (Exception)
                {
                    //无法获取Target参数，使用设计值
                }

                //Drain Slope Height Target Check
                try
                {
                    SlopeElevationTarget oTarget = paramsElevationTarget.Value("Drain Depth");
                    // Absolute drain bottom elevation; DrawImplement compares it with the absolute
                    // elevation of point 23.
                    dDrainBottomEleFromTarget =
                        oTarget.GetElevation(oAlignmentID, ContextCorridorState.CurrentStation);
                    hasDrainDepthTarget = true;
                }
                catch (Exception)
                {
                    //无法获取Target参数，使用设计值
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Publishes this draw's values under the names declared in GetOutputParameters. Most echo
        /// inputs after validation and overrides, for example TopsoilDepth 0 when
        /// DitchGutterForeslopeTopSoil is No. The hinge elevation and Gutter Created reflect the
        /// geometry built.
        /// </summary>
        private void OutputParameters()
        {
            ParamDoubleCollection oParams = ContextCorridorState.ParamsDouble;
            ParamDouble oParam;

            ParamLongCollection oLgParam = ContextCorridorState.ParamsLong;

            // The name, including its embedded quotes, must match the one in GetOutputParameters
            // exactly.
            oParam = oParams.Add("Maximum Elevation of \"Subbase Daylight Point\" above Surface for Cut",
                vMaximumElevationofSubbaseDaylightPointaboveSurfaceforCut.Value);

            // A null result from Add is skipped, and the value is then left without output
            // settings.
            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7506";
            }

            oParam = oParams.Add("Daylight Slope for Cut", vDaylightSlopeforCut.Value);

            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7507";
            }

            oParam = oParams.Add("Fill_Height1", vFillHeight1.Value);

            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7508";
            }

            oParam = oParams.Add("Fill_Slope1", vFillSlope1.Value);

            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7509";
            }

            oParam = oParams.Add("Fill_Slope2", vFillSlope2.Value);

            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7510";
            }

            oParam = oParams.Add("Topsoil Depth", vTopsoilDepth.Value);

            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7511";
            }

            // Includes any high-fill widening from this draw.
            oParam = oParams.Add("Shoulder Hinge Point Elevation", vShoulderHingeElevation);

            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7512";
            }

            // 1 when this draw built a gutter (asked for and in cut), otherwise 0.
            ParamLong oLParam = oLgParam.Add("Gutter Created", isGutter ? 1 : 0);
            if (oLParam != null)
            {
                oLParam.Access = ParamAccessType.Output;
                oLParam.TypeInfo = TypeInfoLong.None;
                oLParam.DisplayName = "7513";
            }
        }


        /// <summary>
        /// Declares the outputs with placeholder values. The names and DisplayName keys match
        /// OutputParameters, which writes the real values after each draw.
        /// </summary>
        public override void GetOutputParameters()
        {
            ParamDoubleCollection oParams = ContextCorridorState.ParamsDouble;
            ParamDouble oParam;

            ParamLongCollection oLgParam = ContextCorridorState.ParamsLong;

            oParam = oParams.Add(
                "Maximum Elevation of \"Subbase Daylight Point\" above Surface for Cut",
                0.0d);
            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7506";
            }

            oParam = oParams.Add("Daylight Slope for Cut", 0.0d);
            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7507";
            }

            oParam = oParams.Add("Fill_Height1", 0.0d);
            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7508";
            }

            oParam = oParams.Add("Fill_Slope1", 0.0d);
            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7509";
            }

            oParam = oParams.Add("Fill_Slope2", 0.0d);
            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7510";
            }

            oParam = oParams.Add("Topsoil Depth", 0.0d);
            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7511";
            }

            oParam = oParams.Add("Shoulder Hinge Point Elevation", 0.0d);
            if (oParam != null)
            {
                oParam.Access = ParamAccessType.Output;
                oParam.TypeInfo = TypeInfoDouble.None;
                oParam.DisplayName = "7512";
            }

            ParamLong oLParam = oLgParam.Add("Gutter Created", 1);
            if (oLParam != null)
            {
                oLParam.Access = ParamAccessType.Output;
                oLParam.DisplayName = "7513";
                oLParam.TypeInfo = TypeInfoLong.None;
            }
        }
    }
}
