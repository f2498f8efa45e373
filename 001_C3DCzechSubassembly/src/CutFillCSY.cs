/*
 * Builds one side of a road cross-section for a corridor. In design mode it tests the daylight
 * surface just below the origin and draws either a fill slope, optionally ending in a toe ditch,
 * or a cut, which is a foreslope ditch or a flat gutter followed by a backslope. DrawImplement
 * validates the inputs, reads the origin, loads the surface and the optional elevation targets
 * into fields, then dispatches to a drawing method. Each drawing method builds local paths with X
 * increasing outward, trims them to the surface, codes them, closes a topsoil strip beneath,
 * mirrors for the left side and draws. The final slope vertex is kept in oDaylightPoint and
 * written as the daylight outputs.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using Autodesk.Civil.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Point = System.Windows.Point;
using PointCollection = System.Windows.Media.PointCollection;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Runtime;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.Modeler;
using Autodesk.Civil.Land;

namespace C3DCzechSubassembly
{
    /// <summary>
    /// The design-mode methods share state through private fields rather than arguments: flip,
    /// oDaylightSurface, oBackslopeElevation and the target flags. Because of this they rely on
    /// InitDesignModeParameters, OverrideInputParameters and SetCoordinateToLocal having run first
    /// in DrawImplement.
    /// </summary>
    public class CutFillCSY : SubassemblyBase
    {
        //输入参数
        #region define input parameters
        private double BigDistanceForRay = Utility.BigDistance;
        /// <summary>
        /// Side sign: 1 for the right side, and set to -1 for the left in DrawImplement. It is
        /// passed to every surface test and turns local X into side-signed X (x * flip) when
        /// comparing against sampled surface geometry.
        /// </summary>
        private double flip = 1;
        /// <summary>
        /// Circular replaces the corner where a slope meets the surface with a tessellated arc; Non
        /// leaves the sharp corner.
        /// </summary>
        private enum RoundingOption
        {
            Non,
            Circular
        }
        /// <summary>
        /// In cut, Yes selects DrawCutGutter instead of DrawCutDitch.
        /// </summary>
        private enum GutterCreated
        {
            Yes,
            No
        }
        /// <summary>
        /// Yes gives the ditch foreslope in DrawCutDitch a topsoil strip of TopsoilDepth; No gives
        /// that strip zero thickness.
        /// </summary>
        private enum DitchGutterForeslopeTopSoil
        {
            Yes,
            No
        }
        /// <summary>
        /// Yes gives the gutter rectangle in DrawCutGutter a topsoil depth. No makes the backslope
        /// topsoil in DrawBackslopeTopsoil lie on the path itself along the flat and the backslope.
        /// </summary>
        private enum DitchGutterBackslopeTopSoil
        {
            Yes,
            No
        }

        /// <summary>
        /// Yes ends the fill with a separate ditch path drawn by DrawToeDitch from the last fill
        /// segment, in place of rounding or omitting the daylight vertex.
        /// </summary>
        private enum ToeDitch
        {
            Yes,
            No
        }
        /// <summary>
        /// Include keeps the final vertex on the surface and codes it as daylight; Omit removes it,
        /// so the slope stops at the preceding vertex.
        /// </summary>
        private enum DaylightLink
        {
            Include,
            Omit
        }
        /// <summary>
        /// Cross-section form chosen for each station by GetSaType.
        /// </summary>
        private enum SAType
        {
            CutDitch,
            CutGutter,
            Fill
        }
        /// <summary>
        /// Slope inputs throughout are rise over run, so a segment of depth D at slope S spans D /
        /// S horizontally. This is why ValidateInputParameters forces every slope to be positive.
        /// </summary>
        InputParameter<PlacementSide> vSide;
        InputParameter<DaylightLink> vDaylightLink;
        /// <summary>
        /// Tolerance used by GetSaType: the origin is lowered by this value plus the vertical
        /// topsoil thickness before testing whether it still lies above the surface.
        /// </summary>
        InputParameter<Double> vMaximumElevationofSubbaseDaylightPointaboveSurfaceforCut;
        InputParameter<Double> vDitchForeslopeSlope;
        InputParameter<Double> vDitchGutterBackslopeSlope;
        InputParameter<DitchGutterForeslopeTopSoil> vDitchGutterForeslopeTopSoil;
        InputParameter<DitchGutterBackslopeTopSoil> vDitchGutterBackslopeTopSoil;
        InputParameter<GutterCreated> vGutterCreated;
        InputParameter<Double> vDitchDepth;
        InputParameter<Double> vDitchGutterBackslopeEdgeElevation;
        InputParameter<Double> vGutterDitchWidth;
        /// <summary>
        /// DepthA/SlopeA and DepthB/SlopeB are the two single-segment backslope trials in
        /// DrawBackslopeTopsoil. Depth1 to Depth6 with Slope1 to Slope6, plus Slope7, form the
        /// stepped backslope used when neither trial ends above the surface.
        /// </summary>
        InputParameter<Double> vDepthA;
        InputParameter<Double> vSlopeA;
        InputParameter<Double> vDepthB;
        InputParameter<Double> vSlopeB;
        InputParameter<Double> vDepth1;
        InputParameter<Double> vSlope1;
        InputParameter<Double> vDepth2;
        InputParameter<Double> vSlope2;
        InputParameter<Double> vDepth3;
        InputParameter<Double> vSlope3;
        InputParameter<Double> vDepth4;
        InputParameter<Double> vSlope4;
        InputParameter<Double> vDepth5;
        InputParameter<Double> vSlope5;
        InputParameter<Double> vDepth6;
        InputParameter<Double> vSlope6;
        InputParameter<Double> vSlope7;

        /// <summary>
        /// Fill slope breaks: FillHeight1 at FillSlope1, then FillHeight2 at FillSlope2, or at
        /// FillSlope3 when the end of the second segment would be above the surface. FillSlope1 is
        /// also the slope of the downward ray in DrawBackslopeTopsoil.
        /// </summary>
        InputParameter<Double> vFillHeight1;
        InputParameter<Double> vFillHeight2;
        InputParameter<Double> vFillSlope1;
        InputParameter<Double> vFillSlope2;
        InputParameter<Double> vFillSlope3;

        /// <summary>
        /// Roundinglength caps the distance from the corner to the arc start. RoundingTessellation,
        /// kept within 0 to 10, is passed as the last argument of CreateRoundingPath.
        /// </summary>
        InputParameter<RoundingOption> vRoundingOption;
        InputParameter<Double> vRoundinglength;
        InputParameter<Int32> vRoundingTessellation;

        /// <summary>
        /// Toe ditch shape, used only in fill with ToeDitch.Yes; its depth can be replaced through
        /// the Toe Ditch Depth elevation target.
        /// </summary>
        InputParameter<ToeDitch> vToeDitch;
        InputParameter<Double> vToeDitchForeslopeSlope;
        InputParameter<Double> vToeDitchBackslopeSlope;
        InputParameter<Double> vToeDitchDepth;
        /// <summary>
        /// Thickness of every topsoil strip. GetOffsetPath applies it to each link; DrawCutGutter
        /// applies it as a straight vertical step.
        /// </summary>
        InputParameter<Double> vTopsoilDepth;
        #endregion

        //LocalVariables
        #region define local variables
        private ObjectId oBaselineAlignmentId;
        /// <summary>
        /// Absolute offset, elevation and station of the attachment point; every path is built in
        /// coordinates relative to it.
        /// </summary>
        private PointInMem oOrigin;
        /// <summary>
        /// Opened for read in InitDesignModeParameters and passed to every intersection and
        /// above-surface test.
        /// </summary>
        private Surface oDaylightSurface;
        private ObjectId oDaylightSurfaceId;
        /// <summary>
        /// Surface section sampled 300 units to each side of the baseline at the origin station.
        /// </summary>
        private SawToothLines oDaylightSurfaceLine;
        /// <summary>
        /// Backslope edge elevation relative to the origin, set by SetCoordinateToLocal; the
        /// backslope segment in DrawBackslopeTopsoil climbs to this level.
        /// </summary>
        private double oBackslopeElevation;
        /// <summary>
        /// True when the gutter/ditch width input was zero. The width is then replaced by a tiny
        /// value and the ditch-in and ditch-out point codes are not added.
        /// </summary>
        private bool oOmitGutterDitchWidth;
        /// <summary>
        /// Final vertex of the drawn slope in local coordinates (X outward, Y relative to the
        /// origin elevation); WriteOutputParameters reads it.
        /// </summary>
        private Point oDaylightPoint;
        private bool hasDitchTarget = false; //remember to init the bool variable
        /// <summary>
        /// Absolute ditch bottom elevation from the Ditch Depth target; read only while
        /// hasDitchTarget is true.
        /// </summary>
        private double dOverridedDitchBottomElevation = 0.0;
        private bool hasToeDitchTarget = false;
        /// <summary>
        /// Absolute toe ditch bottom elevation from the Toe Ditch Depth target; read only while
        /// hasToeDitchTarget is true.
        /// </summary>
        private double dOverridedToeDitchBottomElevation = 0.0;
        #endregion

        /// <summary>
        /// Registers every input with its corridor parameter name and default. SetToDefault in
        /// ValidateInputParameters restores these defaults when an input is out of range.
        /// </summary>
        public CutFillCSY()
        {
            vSide = new InputParameter<PlacementSide>("Side", PlacementSide.Right, ContextCorridorState);
            vDaylightLink = new InputParameter<DaylightLink>("DaylightLink", DaylightLink.Include, ContextCorridorState);
            vMaximumElevationofSubbaseDaylightPointaboveSurfaceforCut = new InputParameter<double>("MaximumElevationofSubbaseDaylightPointaboveSurfaceforCut", 0.2, ContextCorridorState);
            vDitchForeslopeSlope = new InputParameter<double>("DitchForeslopeSlope", 0.333333333, ContextCorridorState);
            vDitchGutterBackslopeSlope = new InputParameter<double>("DitchGutterBackslopeSlope", 0.5, ContextCorridorState);
            vDitchGutterForeslopeTopSoil = new InputParameter<DitchGutterForeslopeTopSoil>("DitchGutterForeslopeTopSoil", DitchGutterForeslopeTopSoil.Yes, ContextCorridorState);
            vDitchGutterBackslopeTopSoil = new InputParameter<DitchGutterBackslopeTopSoil>("DitchGutterBackslopeTopSoil", DitchGutterBackslopeTopSoil.Yes, ContextCorridorState);
            vGutterCreated = new InputParameter<GutterCreated>("GutterCreated", GutterCreated.No, ContextCorridorState);
            vDitchDepth = new InputParameter<double>("DitchDepth", 0.2, ContextCorridorState);
            vDitchGutterBackslopeEdgeElevation = new InputParameter<double>("DitchGutterBackslopeEdgeElevation", 0.4, ContextCorridorState);
            vGutterDitchWidth = new InputParameter<double>("GutterDitchWidth", 0.4, ContextCorridorState);
            vDepthA = new InputParameter<double>("DepthA", 2, ContextCorridorState);
            vSlopeA = new InputParameter<double>("SlopeA", 0.5, ContextCorridorState);
            vDepthB = new InputParameter<double>("DepthB", 6, ContextCorridorState);
            vSlopeB = new InputParameter<double>("SlopeB", 1.75, ContextCorridorState);
            vDepth1 = new InputParameter<double>("Depth1", 3, ContextCorridorState);
            vSlope1 = new InputParameter<double>("Slope1", 0.4, ContextCorridorState);
            vDepth2 = new InputParameter<double>("Depth2", 0.1, ContextCorridorState);
            vSlope2 = new InputParameter<double>("Slope2", 0.1, ContextCorridorState);
            vDepth3 = new InputParameter<double>("Depth3", 5, ContextCorridorState);
            vSlope3 = new InputParameter<double>("Slope3", 0.571428, ContextCorridorState);
            vDepth4 = new InputParameter<double>("Depth4", 0.1, ContextCorridorState);
            vSlope4 = new InputParameter<double>("Slope4", 0.1, ContextCorridorState);
            vDepth5 = new InputParameter<double>("Depth5", 5, ContextCorridorState);
            vSlope5 = new InputParameter<double>("Slope5", 0.666666667, ContextCorridorState);
            vDepth6 = new InputParameter<double>("Depth6", 0.1, ContextCorridorState);
            vSlope6 = new InputParameter<double>("Slope6", 0.1, ContextCorridorState);
            vSlope7 = new InputParameter<double>("Slope7", 0.666666667, ContextCorridorState);
            vFillHeight1 = new InputParameter<double>("FillHeight1", 3, ContextCorridorState);
            vFillHeight2 = new InputParameter<double>("FillHeight2", 3, ContextCorridorState);
            vFillSlope1 = new InputParameter<double>("FillSlope1", 0.4, ContextCorridorState);
            vFillSlope2 = new InputParameter<double>("FillSlope2", 0.666666667, ContextCorridorState);
            vFillSlope3 = new InputParameter<double>("FillSlope3", 0.57142857, ContextCorridorState);
            vRoundingOption = new InputParameter<RoundingOption>("RoundingOption", RoundingOption.Circular, ContextCorridorState);
            vRoundinglength = new InputParameter<double>("Roundinglength", 2, ContextCorridorState);
            vRoundingTessellation = new InputParameter<int>("RoundingTessellation", 6, ContextCorridorState);
            vToeDitch = new InputParameter<ToeDitch>("ToeDitch", ToeDitch.No, ContextCorridorState);
            vToeDitchForeslopeSlope = new InputParameter<double>("ToeDitchForeslopeSlope", 0.33333333333, ContextCorridorState);
            vToeDitchBackslopeSlope = new InputParameter<double>("ToeDitchBackslopeSlope", 0.5, ContextCorridorState);
            vToeDitchDepth = new InputParameter<double>("ToeDitchDepth", 0.4, ContextCorridorState);
            vTopsoilDepth = new InputParameter<double>("TopsoilDepth", 0.15, ContextCorridorState);
        }

        /// <summary>
        /// Declares the three targets a user can map. The names are the keys read back by
        /// InitDesignModeParameters and OverrideInputParameters, so renaming one must be done in
        /// both places.
        /// </summary>
        public override void GetLogicalNames()
        {
            ParamLongCollection longParams = ContextCorridorState.ParamsLong;

            ParamLong pl = longParams.Add("Daylight Surface", (int)ParamLogicalNameType.Surface);
            pl.DisplayName = ResourceLoader.LoadString(1500);

            pl = longParams.Add("Ditch Depth", (int)ParamLogicalNameType.ElevationTarget);
            pl.DisplayName = ResourceLoader.LoadString(1501);

            pl = longParams.Add("Toe Ditch Depth", (int)ParamLogicalNameType.ElevationTarget);
            pl.DisplayName = ResourceLoader.LoadString(1502);
        }

        /// <summary>
        /// Declares the two write-only outputs with zero placeholders; WriteOutputParameters adds
        /// them again with the computed values after drawing.
        /// </summary>
        public override void GetOutputParameters()
        {
            ParamDoubleCollection doubleParams = ContextCorridorState.ParamsDouble;

            ParamDouble pd = doubleParams.Add("Daylight Offset", 0.0);
            pd.Access = ParamAccessType.Write;
            pd.DisplayName = ResourceLoader.LoadString(1503);

            pd = doubleParams.Add("Daylight Elevation", 0.0);
            pd.Access = ParamAccessType.Write;
            pd.DisplayName = ResourceLoader.LoadString(1504);
        }

        //Draw: override method, which is the entry point for subassembly logic
        //      Main design school process control
        protected override void DrawImplement()
        {
            // Validation runs first so that every later division by a slope sees a positive value.
            ValidateInputParameters();

            // Fills oBaselineAlignmentId and oOrigin, which both modes need.
            Utility.GetAlignmentAndOrigin(ContextCorridorState,
                    ref oBaselineAlignmentId, ref oOrigin);
            // Layout mode draws fixed guide geometry without a surface but still writes the
            // outputs from oDaylightPoint.
            if (ContextCorridorState.Mode == CorridorMode.Layout)
            {
                DrawLayoutMode();
                WriteOutputParameters();
            }
            else
            {
                // Set before any surface test or drawing so that the side-signed comparisons and
                // the mirroring agree.
                if (vSide.Value == PlacementSide.Left)
                    flip = -1;
                // The order matters. The surface must be loaded before GetSaType tests it, the
                // targets must be read before the drawing methods check their flags, and
                // SetCoordinateToLocal must run before DrawBackslopeTopsoil reads
                // oBackslopeElevation.
                InitDesignModeParameters();
                OverrideInputParameters();              //Override input parameters according to target parameters in design mode   
                SetCoordinateToLocal();

                // Each of the three drawing methods sets oDaylightPoint, which
                // WriteOutputParameters reports next.
                switch (GetSaType())
                {
                    case SAType.CutGutter:
                        DrawCutGutter();
                        break;
                    case SAType.CutDitch:
                        DrawCutDitch();
                        break;
                    case SAType.Fill:
                        DrawFill();
                        break;
                    default:
                        // GetSaType returns only the three values handled above, so the shown code
                        // does not reach this branch.
                        throw new SubassemblyException("");
                }

                WriteOutputParameters();
            }
        }


        /// <summary>
        /// Converts oDaylightPoint from local to absolute values. For example, an origin at offset
        /// 5 and elevation 100 with a daylight point of (8.2, -3.1) on the left side gives offset 5
        /// - 8.2 = -3.2 and elevation 96.9.
        /// </summary>
        private void WriteOutputParameters()
        {
            ParamDoubleCollection doubleParams = ContextCorridorState.ParamsDouble;
            {
                ParamDouble pd;
                double sign = 1;
                if (vSide.Value == PlacementSide.Left)
                    sign = -1;
                // On the left side the local X is negated so the reported offset carries the sign
                // of the side; the origin offset is already absolute.
                pd = doubleParams.Add("Daylight Offset", oOrigin.Offset + sign * oDaylightPoint.X);
                // Attributes are set only when Add returns a parameter object.
                if (pd != null)
                {
                    pd.Access = ParamAccessType.Write;
                    pd.TypeInfo = TypeInfoDouble.RelativeHWaylineOffset;
                    pd.DisplayName = ResourceLoader.LoadString(1503);
                }
            }

            {
                ParamDouble pd = doubleParams.Add("Daylight Elevation", oOrigin.Elevation + oDaylightPoint.Y);
                if (pd != null)
                {
                    pd.Access = ParamAccessType.Write;
                    pd.TypeInfo = TypeInfoDouble.HWSlopeElevation;
                    pd.DisplayName = ResourceLoader.LoadString(1504);
                }
            }
        }

        /// <summary>
        /// Clamps the backslope edge elevation so that it is never below the origin, then stores it
        /// relative to the origin. For example, origin elevation 100 and edge elevation 101.5 give
        /// oBackslopeElevation 1.5. An edge of 99 is raised to 100 with a warning and gives 0.
        /// </summary>
        private void SetCoordinateToLocal()
        {
            if (vDitchGutterBackslopeEdgeElevation.Value < oOrigin.Elevation)
            {
                RecordWarning(CorridorError.None
                    , ResourceLoader.LoadString(1506));
                vDitchGutterBackslopeEdgeElevation.Value = oOrigin.Elevation;
            }

            oBackslopeElevation = vDitchGutterBackslopeEdgeElevation.Value - oOrigin.Elevation;
        }

        /// <summary>
        /// Draws two fixed guide polylines from the origin, one rising toward (6, 6) and one
        /// falling toward (6, -6). Each is either rounded around that corner toward (7, ±6) or ends
        /// there straight, depending on RoundingOption; no surface is consulted.
        /// </summary>
        private void DrawLayoutMode()
        {
            SubassemblyPath guidePath = new SubassemblyPath();
            SubassemblyPath guideArc = new SubassemblyPath();
            guidePath.Add(0, 0);
            if (vRoundingOption.Value == RoundingOption.Circular)
            {
                guideArc = SubassemblyPath.CreateRoundingPath(new Point(5, 5), new Point(6, 6), new Point(7, 6), vRoundingTessellation.Value);
            }
            else
            {
                guideArc = new SubassemblyPath();
                guideArc.Add(5, 5);
                guideArc.Add(6, 6);
            }
            guidePath.Append(guideArc);
            guidePath.LinkDisplayMode = CorridorLinkDisplay.ExtendedCrossSectionExtents;
            if (vSide.Value == PlacementSide.Left)
                guidePath.MirrorX();
            guidePath.Draw(ContextCorridorState);

            guidePath = new SubassemblyPath();
            guideArc = new SubassemblyPath();
            guidePath.Add(0, 0);
            if (vRoundingOption.Value == RoundingOption.Circular)
            {
                guideArc = SubassemblyPath.CreateRoundingPath(new Point(5, -5), new Point(6, -6), new Point(7, -6), vRoundingTessellation.Value);
            }
            else
            {
                guideArc = new SubassemblyPath();
                guideArc.Add(5, -5);
                guideArc.Add(6, -6);
            }
            guidePath.Append(guideArc);
            if (vSide.Value == PlacementSide.Left)
                guidePath.MirrorX();
            guidePath.LinkDisplayMode = CorridorLinkDisplay.ExtendedCrossSectionExtents;
            guidePath.Draw(ContextCorridorState);
        }

        /// <summary>
        /// Draws the cut ditch: a foreslope from the hinge down to the ditch bottom, then half the
        /// ditch width flat, closed with a topsoil strip beneath. The other half width, the
        /// backslope and their topsoil are drawn by DrawBackslopeTopsoil, starting from the end of
        /// this flat.
        /// </summary>
        private void DrawCutDitch()
        {
            Point origPt = new Point(oOrigin.Offset, oOrigin.Elevation);
            // Thickness of the foreslope topsoil strip; it stays 0 when foreslope topsoil is off,
            // so the strip then coincides with the ditch links.
            double ditchTopsoilDepth = 0.0;

            if (vDitchGutterForeslopeTopSoil.Value == DitchGutterForeslopeTopSoil.Yes)            // 2016-10-31 Separate Ditch Foreslope and Backslope 
            {
                ditchTopsoilDepth = vTopsoilDepth.Value;
            }

            ///////////////////////////
            // MODEL 1: Ditch + Topsoil
            ///////////////////////////
            SubassemblyPath ditchPath = new SubassemblyPath();
            ditchPath.Add(0.0, 0.0);

            // A ditch target can only deepen the ditch. Its elevation sets the depth when it lies
            // below the origin; otherwise the input depth stays. For example, origin 100 and
            // target 99.3 give depth 0.7. The value is written into vDitchDepth, so the backslope
            // start computed below uses the same depth.
            if (hasDitchTarget)
            {
                if (dOverridedDitchBottomElevation < oOrigin.Elevation)
                    vDitchDepth.Value = oOrigin.Elevation - dOverridedDitchBottomElevation;

            }
            double soil_H = 0.0;
            double soil_V = 0.0;
            // The foreslope drops by the vertical topsoil thickness soil_V as well as by the ditch
            // depth. With TopsoilDepth 0.15, foreslope 1/3 and depth 0.2, soil_V is about 0.158,
            // so the bottom is reached at about (1.074, -0.358).
            calcSoil_H_V(ref soil_H, ref soil_V, vDitchForeslopeSlope.Value);
            ditchPath.AddRelativeToPrevious((vDitchDepth.Value + soil_V) / vDitchForeslopeSlope.Value, -vDitchDepth.Value - soil_V);
            // First half of the ditch bottom; the second half is the flat added at the start of
            // DrawBackslopeTopsoil.
            ditchPath.AddRelativeToPrevious(vGutterDitchWidth.Value / 2.0, 0.0);


            // Topsoil path
            SubassemblyPath topSoilPath = ditchPath.GetOffsetPath(-ditchTopsoilDepth);
            // The offset path's first vertex need not lie under the hinge, so the strip is cut or
            // extended to start at the hinge X.
            topSoilPath = TrimPathStartPoint(topSoilPath, ditchPath.VertexAt(0).X);

            // Ditch point code
            ditchPath.SetPointCode(0, $"{CodesSpecific.Codes.Hinge.Code},{CodesSpecific.Codes.HingeCut.Code}");
            ditchPath.SetPointCode(1, $"{CodesSpecific.Codes.DaylightCut.Code}");
            // The ditch-in code is added to vertex 1 only when a real width was given.
            if(!oOmitGutterDitchWidth)   
                ditchPath.SetPointCode(1, "Ditch_In", false);

            // Ditch link code
            ditchPath.SetLinkCode(0, $"{CodesSpecific.Codes.Top.Code},{CodesSpecific.Codes.Daylight.Code},{CodesSpecific.Codes.DitchIn.Code}");
            ditchPath.SetLinkCode(1, $"{CodesSpecific.Codes.Top.Code},{CodesSpecific.Codes.Daylight.Code}");
            ditchPath.SetShapeCode("TS");

            // Topsoil code
            topSoilPath.SetPointCode(1, "VH01");
            topSoilPath.SetLinkCode(1, $"{CodesSpecific.Codes.Datum.Code},Stripping");  
            topSoilPath.SetLinkCode(2, $"{CodesSpecific.Codes.Datum.Code},Stripping");  
            // Reversed so that, once appended after the ditch vertices, the outline runs out along
            // the surface and back along the topsoil, closing the filled shape.
            topSoilPath.Reverse();

            ditchPath.Append(topSoilPath);

            ditchPath.IsFilled = true;

            if (vSide.Value == PlacementSide.Left)
            {
                ditchPath.MirrorX();
            }
            // Drawn as its own shape before the backslope, which is a separate path starting at
            // the end of this ditch bottom.
            ditchPath.Draw(ContextCorridorState);

            // MODEL 4: Front Gutter + Topsoil
            PointInMem startPt = new PointInMem();
            // Recomputes the end of the half-width flat from the same depth and soil_V as the
            // ditch path. With the defaults and width 0.4 this is (1.274, -0.358).
            startPt.Offset = (vDitchDepth.Value + soil_V) / vDitchForeslopeSlope.Value + vGutterDitchWidth.Value / 2;
            startPt.Elevation = -vDitchDepth.Value - soil_V;
            DrawBackslopeTopsoil(startPt, vGutterDitchWidth.Value / 2);
        }

        /// <summary>
        /// Makes a path start exactly at startOffset. If its first vertex is already there, the
        /// path is returned as is. If startOffset lies before it, a vertex extrapolated back along
        /// the first segment is prepended. Otherwise the first segment spanning startOffset is cut
        /// there and earlier vertices are dropped; if none spans it, the path comes back unchanged.
        /// </summary>
        private SubassemblyPath TrimPathStartPoint(SubassemblyPath inPath, Double startOffset)
        {
            Point pointOnPath = inPath.VertexAt(0);     //The first point of offset path
            if (Algorithm.FuzzyEqual(startOffset, pointOnPath.X))   // Start offset is equal to first point of offset path
                return inPath;
            else if (startOffset < pointOnPath.X)       // Start offset is lager thann first point of offset path, need add a start point.
            {
                Point begPt = new Point();

                Point v0 = inPath.VertexAt(0);
                Point v1 = inPath.VertexAt(1);
                Double slope = (v1.Y - v0.Y) / (v1.X - v0.X);
                // For example, v0 (0.2, -0.5), v1 (1.2, -1.0) and startOffset 0 give slope -0.5,
                // so the new start is (0, -0.4).
                begPt.Y = v0.Y - slope * (v0.X - startOffset);
                begPt.X = startOffset;
                SubassemblyPath trimmedPath = new SubassemblyPath();
                trimmedPath.Add(begPt);
                trimmedPath.Append(inPath);
                return trimmedPath;
            }
            else    // Start offset is smaller thann first point of offset path, need trim to foud the first point in path.
            {
                for (int index = 0; index < inPath.VertexCount - 1; index++)
                {
                    Point v0 = inPath.VertexAt(index);
                    Point v1 = inPath.VertexAt(index + 1);
                    // Segments are tested in order and the first whose X range contains
                    // startOffset is used, so this relies on X increasing along the path.
                    if (v0.X <= startOffset && startOffset <= v1.X)
                    {
                        Point startPt = new Point();
                        startPt.X = startOffset;
                        Double slope = (v1.Y - v0.Y) / (v1.X - v0.X);
                        startPt.Y = v0.Y - slope * (v0.X - startPt.X);

                        SubassemblyPath trimmedPath = new SubassemblyPath();
                        trimmedPath.Add(startPt);
                        // Vertices after the cut point are copied unchanged into the new path.
                        PointCollection pc = new PointCollection();
                        for (int indexT = index + 1; indexT < inPath.VertexCount; indexT++)
                        {
                            pc.Add(inPath.VertexAt(indexT));
                        }
                        trimmedPath.AddRange(pc);
                        return trimmedPath;
                    }
                }

                return inPath;
            }
        }

        /// <summary>
        /// Draws the outer side of a cut from startPt: a flat of the given width, a backslope up to
        /// oBackslopeElevation, then further rise if needed. The result is trimmed to the surface,
        /// rounded or cut back per the inputs, coded, closed with a topsoil strip and drawn. It
        /// also sets oDaylightPoint.
        /// </summary>
        private void DrawBackslopeTopsoil(IPoint startPt, double width)
        {
            SubassemblyPath path = new SubassemblyPath();
            path.Add(startPt);
            path.AddRelativeToPrevious(width, 0);

            PointInMem endPt = new PointInMem();
            endPt.Elevation = oBackslopeElevation;
            // The backslope run is rise over slope. For example, start (1.274, -0.358), width 0.2,
            // oBackslopeElevation 0 and slope 0.5 give an end offset of 1.474 + 0.358 / 0.5 =
            // 2.190.
            endPt.Offset = startPt.Offset + width + (oBackslopeElevation - startPt.Elevation) / vDitchGutterBackslopeSlope.Value;
            path.Add(endPt);

            // When the backslope end already lies above the surface, nothing more is added, and
            // TrimTo below cuts the path back to the surface.
            if (ExtensionMethods.IsSectionPointAbove(oDaylightSurface, endPt.Offset, endPt.Elevation, ContextCorridorState, flip))
            {
            }
            else
            {
                // Trial A is one segment rising DepthA at SlopeA from the backslope end, kept if
                // its end clears the surface. With the defaults it rises 2 over 4.
                Point intersectionPoint = new Point();
                intersectionPoint.Y = endPt.Elevation + vDepthA.Value;
                intersectionPoint.X = endPt.Offset + vDepthA.Value / vSlopeA.Value;
                if (ExtensionMethods.IsSectionPointAbove(oDaylightSurface, intersectionPoint.X, intersectionPoint.Y, ContextCorridorState,flip))
                {
                    path.Add(intersectionPoint);
                }
                else
                {
                    // Trial B starts again from the backslope end, not from trial A, and rises
                    // DepthB at SlopeB: 6 over about 3.43 by default.
                    intersectionPoint.Y = endPt.Elevation + vDepthB.Value;
                    intersectionPoint.X = endPt.Offset + vDepthB.Value / vSlopeB.Value;
                    if (ExtensionMethods.IsSectionPointAbove(oDaylightSurface, intersectionPoint.X, intersectionPoint.Y,
                            ContextCorridorState, flip))
                    {
                        path.Add(intersectionPoint);
                    }
                    else
                    {
                        // Neither trial ends above the surface, so a stepped slope is added. With
                        // the defaults it rises 3 over 7.5, then a 1-unit bench rising 0.1, 5 over
                        // 8.75, a bench, 5 over 7.5 and a bench. It finishes with a 10000-unit
                        // rise at Slope7 for TrimTo to cut back.
                        path.AddRelativeToPrevious(vDepth1.Value / vSlope1.Value, vDepth1.Value);
                        path.AddRelativeToPrevious(vDepth2.Value / vSlope2.Value, vDepth2.Value);
                        path.AddRelativeToPrevious(vDepth3.Value / vSlope3.Value, vDepth3.Value);
                        path.AddRelativeToPrevious(vDepth4.Value / vSlope4.Value, vDepth4.Value);
                        path.AddRelativeToPrevious(vDepth5.Value / vSlope5.Value, vDepth5.Value);
                        path.AddRelativeToPrevious(vDepth6.Value / vSlope6.Value, vDepth6.Value);
                        path.AddRelativeToPrevious(10000 / vSlope7.Value, 10000);
                    }
                }
            }

            // TrimTo
            path.TrimTo(oDaylightSurface, ContextCorridorState, flip);

            // After TrimTo the vertex count depends on where the surface was met. roundingCnt
            // counts the trailing arc vertices so that the coding loops below can stop before the
            // arc.
            int roundingCnt = 0;
            if (vDaylightLink.Value == DaylightLink.Include)
            {
                if (vRoundingOption.Value == RoundingOption.Circular)
                {
                    try
                    {
                        // A SubassemblyException from the rounding is reported as a warning; the
                        // unrounded path is kept and roundingCnt stays 0.
                        path = ConstructRounding(path, oDaylightSurfaceLine, out roundingCnt, true, flip);
                    }
                    catch (SubassemblyException ex)
                    {
                        RecordWarning(CorridorError.None, ex.Message);
                    }
                }
            }
            else
            {
                // Omit: the last vertex is dropped by rebuilding the path from its point list.
                var c = path.GetPointCollection();
                c.RemoveAt(c.Count - 1);
                path = new SubassemblyPath();
                path.AddRange(c);
            }

            // Backslope bottom point for soil linework.
            {
                // If the path end still lies above the surface, a ray is cast from it outward and
                // 10 down at FillSlope1 to reach the ground. This happens in the Omit case or when
                // the path was not trimmed. The above-surface test works in absolute coordinates,
                // so the local point is converted with flip first.
                Point daylightPt = path.VertexAt(path.VertexCount - 1);
                bool isDaylightAbove;

                PointInMem pim = new PointInMem();
                pim.Offset = oOrigin.Offset + daylightPt.X * flip;
                pim.Elevation = oOrigin.Elevation + daylightPt.Y;
                pim.Station = ContextCorridorState.CurrentStation;

                isDaylightAbove = ContextCorridorState.IsAboveSurface(oDaylightSurface.Id, ContextCorridorState.CurrentAlignmentId, pim);
                if (isDaylightAbove)
                { 
                    Point fillBottomPt = new Point();
                    // With FillSlope1 0.4, the ray end is 25 further out and 10 lower.
                    fillBottomPt.X = daylightPt.X + 10 / vFillSlope1.Value;
                    fillBottomPt.Y = daylightPt.Y - 10;
                    Point interPt = new Point();
                    Point oDaylightPointTmp = new Point();

                    if (ExtensionMethods.HasIntersection(oDaylightSurface, ContextCorridorState, daylightPt,
                     fillBottomPt, ref interPt, flip))
                    { 
                        if (vRoundingOption.Value == RoundingOption.Circular)
                        {
                            // The rounding length is limited by the distance from the daylight
                            // point to the ground point. A shorter distance is kept and a warning
                            // recorded; a distance of 0.01 or less skips rounding and adds
                            // nothing.
                            double roundLength = ExtensionMethods.ToAcadPoint(daylightPt).GetDistanceTo(ExtensionMethods.ToAcadPoint(interPt));

                            if (roundLength > 0.01)
                            {
                                if (roundLength < vRoundinglength.Value)
                                {
                                    RecordWarning(CorridorError.None
                                            , ResourceLoader.LoadString(1508) + roundLength.ToString());
                                }
                                else
                                {
                                    roundLength = vRoundinglength.Value;
                                }

                                // 生成一个临时的Arc
                                Autodesk.AutoCAD.DatabaseServices.Circle tmpArc = new Autodesk.AutoCAD.DatabaseServices.Circle(
                                    new Autodesk.AutoCAD.Geometry.Point3d(interPt.X * flip, interPt.Y, 0), Vector3d.ZAxis, roundLength);

                                // 判断此Arc是否与sagePath有交点且为反弧形状，如果是，那么确认计算的圆弧位置无需改动。
                                // 采样：圆弧以0.5的距离值采样，如果有交点，那么此段采样线继续细分用0.01采样，确认是否为反弧类型。
                                for (double sarg = tmpArc.StartParam; sarg <= tmpArc.EndParam; sarg += 0.5)
                                {
                                    if (sarg == tmpArc.EndParam)//sagePath的最后一段，PointCollection从0开始取点，此处是为了防止超出PointCollection中最大的Index
                                    {
                                        continue;
                                    }
                                    // The circle is centred on the ground point in side-signed
                                    // coordinates with radius roundLength. Each coarse step covers
                                    // 0.5 of its parameter, and a coarse crossing triggers a full
                                    // rescan at 0.01 from the start parameter.
                                    Point3d pt1 = tmpArc.GetPointAtParameter(sarg);
                                    Point3d pt2 = tmpArc.GetPointAtParameter(sarg + 0.5);

                                    #region geometry check
                                    if (ExtensionMethods.HasIntersection(oDaylightSurface, ContextCorridorState, new Point(pt1.X, pt1.Y),
                                         new Point(pt2.X, pt2.Y), ref oDaylightPointTmp))
                                    {
                                        bool isFind = false;
                                        for (double darg = tmpArc.StartParam; darg <= tmpArc.EndParam; darg += 0.01)
                                        {
                                            if (darg == tmpArc.EndParam)//sagePath的最后一段，PointCollection从0开始取点，此处是为了防止超出PointCollection中最大的Index
                                            {
                                                continue;
                                            }

                                            Point3d pt3 = tmpArc.GetPointAtParameter(darg);
                                            Point3d pt4 = tmpArc.GetPointAtParameter(darg + 0.01);

                                            if (ExtensionMethods.HasIntersection(oDaylightSurface, ContextCorridorState, new Point(pt3.X, pt3.Y),
                                                 new Point(pt4.X, pt4.Y), ref oDaylightPointTmp))
                                            {
                                                // 判断X坐标则判断出凸弧与凹弧
                                                if (flip == -1)
                                                {
                                                    // Only a crossing outward of the circle centre is
                                                    // accepted: larger X on the right, smaller
                                                    // side-signed X on the left. oDaylightPointTmp keeps
                                                    // the last crossing found either way.
                                                    if (interPt.X * flip > oDaylightPointTmp.X)
                                                    {
                                                        //找到交点时停止循环比较
                                                        isFind = true;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    if (interPt.X < oDaylightPointTmp.X)
                                                    {
                                                        //找到交点时停止循环比较
                                                        isFind = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (isFind)
                                        {
                                            break;
                                        }
                                    }
                                    #endregion
                                }
                                // The temporary circle is only used for sampling and is not added
                                // to the database here.
                                tmpArc.Dispose();

                                // Control point: the ground point moved back toward the daylight
                                // point by roundLength. The arc therefore starts on the ray, turns
                                // at the ground point and ends at the surface crossing, which is
                                // converted back to local X by multiplying with flip.
                                Vector2d vec = ExtensionMethods.ToAcadPoint(daylightPt).GetVectorTo(ExtensionMethods.ToAcadPoint(interPt)).GetNormal();

                                Autodesk.AutoCAD.Geometry.Point2d logicalCtrlPt =
                                   ExtensionMethods.ToAcadPoint(interPt).Add(vec.Negate() * roundLength);
                                Point ctrlPt = new Point(logicalCtrlPt.X, logicalCtrlPt.Y);

                                Point nextPt = new Point(oDaylightPointTmp.X * flip, oDaylightPointTmp.Y);

                                var roundingPath = SubassemblyPath.CreateRoundingPath(ctrlPt, interPt, nextPt, vRoundingTessellation.Value);
                                for (int index = 0; index < roundingPath.GetPointCollection().Count; index++)
                                {
                                    // Arc vertices carry the "Rounding" code, which the
                                    // link-coding loops below check so that arc links keep their
                                    // codes.
                                    path.Add(roundingPath.GetPointCollection()[index], "Rounding");
                                }
                                roundingCnt = roundingPath.GetPointCollection().Count();
                            }  
                        }
                        else
                        {
                            // Without circular rounding, the ground point becomes the new last
                            // vertex.
                            path.Add(interPt);
                        }
                    }
                }

            }
            
            ///////////////////////////
            // Model 5: Topsoil
            ///////////////////////////
            SubassemblyPath topSoilPath = path.GetOffsetPath(-vTopsoilDepth.Value);
            // The topsoil strip lies below every link of the finished path. With backslope topsoil
            // off, its first three vertices (start, flat end, backslope end) are taken from the
            // path itself, and it follows the offset only from offset vertex 2 onward.
            if (vDitchGutterBackslopeTopSoil.Value == DitchGutterBackslopeTopSoil.No)
            {
                PointCollection pc1 = topSoilPath.GetPointCollection();
                topSoilPath = new SubassemblyPath();
                topSoilPath.Add(path.VertexAt(0));
                topSoilPath.Add(path.VertexAt(1));
                topSoilPath.Add(path.VertexAt(2));
                for (int i = 2; i < pc1.Count; i++)
                    topSoilPath.Add(pc1[i]);
            }
            

            //Recod last point in path
            oDaylightPoint = path.VertexAt(path.VertexCount - 1);


            path.SetPointCode(0, $"{CodesSpecific.Codes.DaylightCut.Code},{CodesSpecific.Codes.DitchBottom.Code}");
            path.SetPointCode(1, $"{CodesSpecific.Codes.DaylightCut.Code}");
            if(!oOmitGutterDitchWidth)
                path.SetPointCode(1, CodesSpecific.Codes.DitchOut.Code, false);
            path.SetPointCode(2, $"{CodesSpecific.Codes.DaylightCut.Code},VP01");
            // Bench vertices are coded in pairs from index 3 up to just before the rounding arc.
            // For example, 9 vertices and no rounding give the pairs (3,4), (5,6) and (7,8).
            int vertexCount = path.VertexCount;
            for (int index = 3; index < vertexCount - roundingCnt - 1; index += 2)
            {
                path.SetPointCode(index, $"{CodesSpecific.Codes.BenchIn.Code}");
                path.SetPointCode(index + 1, $"{ CodesSpecific.Codes.BenchOut.Code}");
            }
            // When an arc was added, vertexCount - roundingCnt is the index of its first vertex.
            path.SetPointCode(vertexCount - roundingCnt, "VZ01");

            if (vDaylightLink.Value == DaylightLink.Include)
            {
                path.SetPointCode(path.VertexCount - 1, $"{CodesSpecific.Codes.Daylight.Code},{CodesSpecific.Codes.DaylightCut.Code}");
                topSoilPath.SetPointCode(topSoilPath.VertexCount - 1, "CFP04");
            }

            int vertexCount2 = topSoilPath.VertexCount;
            // Topsoil vertices before the arc are numbered from VH02 at index 0; the arc's first
            // and last offset vertices get VHZ1 and VHZ2.
            for (int index = 0; index < vertexCount2 - roundingCnt; index++)
            {
                topSoilPath.SetPointCode(index, "VH0" + (index + 2).ToString());
            }
            topSoilPath.SetPointCode(vertexCount2 - roundingCnt, "VHZ1");
            topSoilPath.SetPointCode(topSoilPath.VertexCount - 1, "VHZ2");

            // Topsoil link code
            topSoilPath.SetLinkCodeAll($"{CodesSpecific.Codes.Datum.Code},Stripping");      
            topSoilPath.SetLinkCode(0, "");      


            // Backslope link code
            path.SetLinkCodeAll(CodesSpecific.Codes.Top.Code + "," + CodesSpecific.Codes.Daylight.Code,false);     
            if (vDaylightLink.Value == DaylightLink.Include)
                path.SetLinkCode(path.VertexCount - 1, "CFL01");  
            path.SetLinkCode(1, CodesSpecific.Codes.DitchOut.Code, false);        

            // After all backslope links receive the top and daylight codes, each non-arc link from
            // link 2 on gets the cut code. Odd links also get the bench code, since each runs from
            // a BenchIn vertex to a BenchOut vertex.
            for (int index = 2; index < vertexCount - 1; index++)
            {
                if(!path.LinkCodeAt(index).Contains("Rounding"))
                {
                    path.SetLinkCode(index, $"{CodesSpecific.Codes.DaylightCut.Code}",false);
                }
                if (index % 2 != 0)
                {
                    if(!path.LinkCodeAt(index).Contains("Rounding"))
                        path.SetLinkCode(index, $"{CodesSpecific.Codes.Bench.Code}",false);
                }
            }
            path.SetShapeCode("TS");

            // Reversing and appending closes the outline back along the topsoil to the start, so
            // IsFilled yields one shape.
            topSoilPath.Reverse();
            path.Append(topSoilPath);
            path.IsFilled = true;
            if (vSide.Value == PlacementSide.Left)
                path.MirrorX();
            path.Draw(ContextCorridorState);

        }

        /// <summary>
        /// Draws the cut with a gutter: a rectangle half the gutter width wide at origin level, as
        /// deep as the topsoil depth. The depth is zero when backslope topsoil is off.
        /// DrawBackslopeTopsoil then continues the cut; unlike the ditch, there is no foreslope and
        /// the flat stays at origin elevation.
        /// </summary>
        private void DrawCutGutter()
        {

            double dits_topsoilDepth = 0.0;
            if (vDitchGutterBackslopeTopSoil.Value == DitchGutterBackslopeTopSoil.Yes)  // 2016-10-31 Separate Ditch Foreslope and Backslope 
            {
                dits_topsoilDepth = vTopsoilDepth.Value;
            }

            // MODEL 1: In-Ditch + Topsoil
            SubassemblyPath inDitch = new SubassemblyPath();
            inDitch.Add(0.0, 0.0);
            inDitch.AddRelativeToPrevious(vGutterDitchWidth.Value / 2, 0.0);
            inDitch.AddRelativeToPrevious(0.0, -dits_topsoilDepth);    // topsoil vertical depth
            inDitch.AddRelativeToPrevious(-vGutterDitchWidth.Value / 2, 0.0);
            inDitch.IsFilled = true;
            if (!oOmitGutterDitchWidth)
                inDitch.SetPointCode(0, $"{CodesSpecific.Codes.DitchIn.Code}");
            inDitch.SetPointCode(3, "VH01");

            inDitch.SetLinkCode(0, $"{CodesSpecific.Codes.Top.Code},{CodesSpecific.Codes.Daylight.Code}");
            inDitch.SetLinkCode(2, $"{CodesSpecific.Codes.Datum.Code},Stripping");
            inDitch.SetShapeCode("TS");

            if (vSide.Value == PlacementSide.Left)
                inDitch.MirrorX();
            inDitch.Draw(ContextCorridorState);

            // MODEL 4: Front Gutter + Topsoil  (Backslope)
            PointInMem startPt = new PointInMem();
            // The backslope side starts at the end of the first half width, at origin level, and
            // adds the second half width of flat, so the gutter spans the full width.
            startPt.Offset = vGutterDitchWidth.Value / 2;
            startPt.Elevation = 0;


            DrawBackslopeTopsoil(startPt, vGutterDitchWidth.Value / 2);
        }

        /// <summary>
        /// Draws the fill. ConstructFillPoints supplies the slope ending on the surface. Then a toe
        /// ditch is drawn from the last segment, or the daylight end is rounded, or that end is
        /// removed for Omit. The path is coded, given a topsoil strip and drawn. oDaylightPoint is
        /// the end of this path even when a toe ditch continues from it.
        /// </summary>
        private void DrawFill()
        {
            List<Point> ctrlPointList = ConstructFillPoints();  // 控制点位置表

            // Offset Path
            SubassemblyPath fillPath = new SubassemblyPath();
            fillPath.AddRange(new PointCollection(ctrlPointList));
            int roundingCnt = 0;

            if (vToeDitch.Value == ToeDitch.Yes)
            {
                // The ditch starts at the fill's ground point; the preceding vertex is passed so
                // the ditch topsoil can start at the end of the fill's own strip.
                Point lastPt = fillPath.VertexAt(fillPath.VertexCount - 1);
                Point secondPtFromEnd = fillPath.VertexAt(fillPath.VertexCount - 2);

                DrawToeDitch(secondPtFromEnd, lastPt);
            }
            else
            {
                if (vDaylightLink.Value == DaylightLink.Include)
                {
                    if (vRoundingOption.Value == RoundingOption.Circular)
                        fillPath = ConstructRounding(fillPath, oDaylightSurfaceLine, out roundingCnt, false, flip);
                }
                else
                {
                    // Omit drops the ground vertex, so the fill stops at its last break point.
                    fillPath.Remove(fillPath.VertexCount - 1);
                }
            }

            if (vSide.Value == PlacementSide.Left)
            {
                fillPath.MirrorX();
            }

            // Recode last point in path
            oDaylightPoint = fillPath.VertexAt(fillPath.VertexCount - 1);

            ///////////////////////////
            // TOPSOIL PATH
            ///////////////////////////
            double topsoilDepth = vTopsoilDepth.Value;
            SubassemblyPath topSoilPath = fillPath.GetOffsetPath(-topsoilDepth);
            // The topsoil is trimmed to start below the hinge at X = 0. MirrorX only sets the
            // transform applied at Draw, so the vertices here are still unmirrored.
            topSoilPath = TrimPathStartPoint(topSoilPath, 0.0);

            // Fill path code
            fillPath.SetPointCode(0, $"{CodesSpecific.Codes.Hinge.Code},{CodesSpecific.Codes.HingeFill.Code}");
            fillPath.SetPointCode(fillPath.VertexCount - 1, $"{CodesSpecific.Codes.DaylightFill.Code}");

            int vertexCountF = fillPath.VertexCount;
            // Intermediate fill vertices are coded NP01, NP02 and so on up to just before the
            // rounding arc; NZ01 goes on the arc's first vertex.
            for (int index = 1; index < vertexCountF - roundingCnt - 1; index++)
            {
                fillPath.SetPointCode(index, $"NP0{index}");
            }
            fillPath.SetPointCode(vertexCountF-roundingCnt, $"NZ01");

            // Fill path link code
            fillPath.SetLinkCodeAll($"{CodesSpecific.Codes.Top.Code},{CodesSpecific.Codes.Daylight.Code}",false);

            // Every link that is not part of the rounding arc also gets the fill daylight code.
            for (int i = 0; i < vertexCountF; i++)
            {
                if(!fillPath.LinkCodeAt(i).Contains("Rounding"))
                {
                    fillPath.SetLinkCode(i, $"{CodesSpecific.Codes.DaylightFill.Code}",false);
                }
            }
            
            // The end vertex is coded as daylight only when it lies on the surface and no toe
            // ditch continues from it; otherwise its link code is cleared.
            if (vDaylightLink.Value == DaylightLink.Include && vToeDitch.Value == ToeDitch.No)
            {
                fillPath.SetPointCode(fillPath.VertexCount - 1, CodesSpecific.Codes.Daylight.Code, false);
                fillPath.SetLinkCode(fillPath.VertexCount - 1, "CFL01");
                topSoilPath.SetPointCode(topSoilPath.VertexCount - 1, "CFP01");
            }
            else
            {
                fillPath.SetLinkCode(fillPath.VertexCount - 1, "");
            }
            // Topsoil path code
            topSoilPath.SetPointCode(0, "CFP01");
            int vertexCountT = topSoilPath.VertexCount;
            // After CFP01 on the first topsoil vertex, the following vertices are numbered NH01
            // and upward until the arc.
            for (int index = 1; index < vertexCountT - roundingCnt; index++)
                topSoilPath.SetPointCode(index, $"NH0{index}");
            topSoilPath.SetPointCode(vertexCountT-roundingCnt, $"NHZ1");
            topSoilPath.SetPointCode(topSoilPath.VertexCount - 1, $"NHZ2");

            // Topsoil path link code
            topSoilPath.SetLinkCodeAll($"{CodesSpecific.Codes.Datum.Code}");
            topSoilPath.SetLinkCodeAll($"Stripping", false);

            // Fill + Topsoil path code
            fillPath.SetShapeCode("TS");

            topSoilPath.Reverse();
            fillPath.Append(topSoilPath);
            fillPath.IsFilled = true;

            fillPath.Draw(ContextCorridorState);
        }

        /// <summary>
        /// Builds the fill as a vertex list: two breaks of FillHeight1 and FillHeight2, then a
        /// 100-unit drop at FillSlope2 used as a ray. Segments are tested against the surface in
        /// order, and the first crossing ends the slope. The returned list starts at the origin and
        /// has 2 to 4 points. The last point is on the surface, or at the ray end when nothing
        /// crosses.
        /// </summary>
        private List<Point> ConstructFillPoints()
        {
            List<Point> pointlist = new List<Point>();

            Point origin = new Point(0, 0);
            pointlist.Add(origin);

            Point curPt, nextPt, nextPt2;
            Vector vec;

            // With the defaults, FillHeight1 3 at slope 0.4 puts the first break at (7.5, -3), and
            // FillHeight2 3 at 0.667 puts the second at (12, -6).
            vec = new Vector(vFillHeight1.Value / vFillSlope1.Value, -vFillHeight1.Value);
            curPt = origin + vec;
            pointlist.Add(curPt);

            vec = new Vector(vFillHeight2.Value / vFillSlope2.Value, -vFillHeight2.Value);
            nextPt = curPt + vec;
            // If the second break would be above the surface, FillSlope3 is used instead; with the
            // defaults its run is 3 / 0.571, about 5.25, in place of 4.5.
            if (ExtensionMethods.IsSectionPointAbove(oDaylightSurface,
                nextPt.X, nextPt.Y, ContextCorridorState, flip))
            {
                // use beta2 to make fill path shorter if nextPt is above daylight surface.
                vec = new Vector(vFillHeight2.Value / vFillSlope3.Value, -vFillHeight2.Value);
                nextPt = curPt + vec;
            }

            pointlist.Add(nextPt);

            // The last segment continues at FillSlope2 for 100 down and serves as the ray for the
            // intersection search below.
            vec = new Vector(100 / vFillSlope2.Value, -100);
            nextPt2 = nextPt + vec;
            pointlist.Add(nextPt2);

            // ajust the last point using the path segments as rays to the daylight surface
            int updateIndex;
            int rayBaseIndex = 4;  // 4 point include origin is max count to construct fill path.
            bool hasEvaluated = false;
            Point intersectionPt = pointlist[pointlist.Count - 1];

            Autodesk.AutoCAD.DatabaseServices.BlockTable acBlkTbl;
            Autodesk.AutoCAD.DatabaseServices.BlockTableRecord acBlkTblRec;

            acBlkTbl = (Autodesk.AutoCAD.DatabaseServices.BlockTable)Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.
                GetObject(Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.BlockTableId,
                    Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false);
            acBlkTblRec = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.TransactionManager.
                        GetObject(acBlkTbl[Autodesk.AutoCAD.DatabaseServices.BlockTableRecord.ModelSpace],
                        Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite, false);

            // Segments 0-1, 1-2 and 2-3 are tested in order. On the first crossing, rayBaseIndex
            // becomes the index of that segment's end; for example, a crossing on segment 1-2
            // gives rayBaseIndex 2 and keeps points 0 and 1.
            for (updateIndex = 0; updateIndex < rayBaseIndex - 1; updateIndex++)
            {
                if (ExtensionMethods.HasIntersection(oDaylightSurface, ContextCorridorState, pointlist[updateIndex],
                    pointlist[updateIndex + 1], ref intersectionPt, flip))
                {
                    hasEvaluated = true;
                    rayBaseIndex = updateIndex + 1;
                    break;
                }
            }

            List<Vector> vlist = new List<Vector>();
            // With no crossing, the ray end is used as the daylight point, an error is recorded,
            // and rayBaseIndex becomes 3.
            if (!hasEvaluated) // if not hadEvaluated, use [point3, point4] as rays to intersect the daylight surface
            {
                intersectionPt = pointlist[pointlist.Count - 1];
                rayBaseIndex = pointlist.Count - 1;
                RecordError(CorridorError.None, ResourceLoader.LoadString(1509));
            }
            // vlist holds each full segment before the crossing plus the partial segment from its
            // start to the intersection, so vlist.Count equals rayBaseIndex (1 to 3).
            for (int k = 0; k < rayBaseIndex - 1; k++)// construct 1 ~ 3 vector according to rayBase
            {
                vlist.Add(pointlist[k + 1] - pointlist[k]);
            }
            vlist.Add(intersectionPt - pointlist[rayBaseIndex - 1]); // construct rest of the vectors.

            // The list is rebuilt from the origin by adding up the vectors; the last point reached
            // equals the intersection point.
            pointlist.Clear();

            // Construct the daylight control point using vlist path.
            Point curntPt = origin;
            pointlist.Add(curntPt);

            if (vlist.Count == 1)
            {
                pointlist.Add(curntPt + vlist[0]);
            }
            else if (vlist.Count == 2)
            {
                curntPt = curntPt + vlist[1];
                pointlist.Add(curntPt);
                curntPt = curntPt + vlist[0];
                pointlist.Add(curntPt);
            }
            else if (vlist.Count == 3)
            {
                curntPt = curntPt + vlist[2];
                pointlist.Add(curntPt);
                curntPt = curntPt + vlist[1];
                pointlist.Add(curntPt);
                curntPt = curntPt + vlist[0];
                pointlist.Add(curntPt);
            }

            return pointlist;
        }

        /// <summary>
        /// Draws a ditch beyond the fill toe: a foreslope down from startPt, then a backslope ray
        /// trimmed to the surface, with topsoil beneath that starts under the fill toe. The
        /// vertices are local, and this method mirrors its own path for the left side.
        /// </summary>
        private void DrawToeDitch(Point prevPt, Point startPt)
        {

            double dit_bottomDepth = vToeDitchDepth.Value;
            // The toe ditch target can only deepen the ditch, measured from the absolute toe
            // elevation. For example, origin 100 and a toe at local Y -4.2 give 95.8. A target of
            // 95.1 yields depth 0.7, while a target at or above 95.8 keeps ToeDitchDepth.
            if (hasToeDitchTarget)
            {
                if (dOverridedToeDitchBottomElevation < oOrigin.Elevation + startPt.Y)
                    dit_bottomDepth = oOrigin.Elevation + startPt.Y - dOverridedToeDitchBottomElevation;
            }

            double dit_topsoilDepth = vTopsoilDepth.Value;

            ///////////////////////////
            // MODEL 1: Ditch + Topsoil
            ///////////////////////////
            SubassemblyPath ditchPath = new SubassemblyPath();
            ditchPath.Add(startPt);
            ditchPath.AddRelativeToPrevious(dit_bottomDepth / vToeDitchForeslopeSlope.Value, -dit_bottomDepth);
            // Just need extend the ditch-out to intersect with daylight surface!
            double backslopeHorizOffset = BigDistanceForRay / (Math.Sqrt(1 + vToeDitchBackslopeSlope.Value * vToeDitchBackslopeSlope.Value));
            // BigDistanceForRay is split along the backslope so the ray has exactly that length.
            // With slope 0.5 the run is L / 1.118, about 0.894 L, and the rise about 0.447 L.
            double backslopeVertOffset = vToeDitchBackslopeSlope.Value * backslopeHorizOffset;

            SubassemblyPath tmpPath = new SubassemblyPath();
            tmpPath.Add(ditchPath.VertexAt(1));
            tmpPath.AddRelativeToPrevious(backslopeHorizOffset, backslopeVertOffset);
            // Trimming the two-vertex ray to the surface leaves its second vertex at the crossing,
            // which becomes the ditch's outer daylight point.
            tmpPath.TrimTo(oDaylightSurface, ContextCorridorState, flip);

            ditchPath.Add(tmpPath.VertexAt(1));

            // Topsoil path
            SubassemblyPath topSoilPath = ditchPath.GetOffsetPath(-vTopsoilDepth.Value);

            // make sure top soil path smaller than ditch foreslope.
            SubassemblyPath lastFillSegment = new SubassemblyPath();
            lastFillSegment.Add(prevPt);
            lastFillSegment.Add(startPt);
            // Offsetting the last fill segment by the topsoil depth gives the point under the fill
            // toe. It replaces the strip's first vertex so the ditch topsoil starts there.
            SubassemblyPath benchPath = lastFillSegment.GetOffsetPath(-vTopsoilDepth.Value);

            PointCollection pc = topSoilPath.GetPointCollection();
            pc.RemoveAt(0);
            pc.Insert(0, benchPath.VertexAt(1));

            topSoilPath = new SubassemblyPath();   // if not re new piont code will loss
            topSoilPath.AddRange(pc);


            // Ditch point code
            ditchPath.SetPointCode(1, CodesSpecific.Codes.DaylightFill.Code + "," + CodesSpecific.Codes.DitchBottom.Code);
            ditchPath.SetPointCode(2, CodesSpecific.Codes.DaylightFill.Code + "," + CodesSpecific.Codes.Daylight.Code);

            // Ditch link code
            ditchPath.SetLinkCode(0, $"{CodesSpecific.Codes.Top.Code},{CodesSpecific.Codes.Daylight.Code},{CodesSpecific.Codes.DaylightFill.Code},{CodesSpecific.Codes.DitchIn.Code}");
            ditchPath.SetLinkCode(1, $"{CodesSpecific.Codes.Top.Code},{CodesSpecific.Codes.Daylight.Code},{CodesSpecific.Codes.DaylightFill.Code},{CodesSpecific.Codes.DitchOut.Code}");
            ditchPath.SetLinkCode(2, "CFL01");
            // Topsoil point code
            topSoilPath.SetPointCode(0, "CFP01");
            topSoilPath.SetPointCode(1, "CFP02");
            topSoilPath.SetPointCode(2, "CFP03");

            // Topsoil link code
            topSoilPath.SetLinkCode(1, $"{CodesSpecific.Codes.Datum.Code}");
            topSoilPath.SetLinkCode(2, $"{CodesSpecific.Codes.Datum.Code}");
            ditchPath.SetShapeCode("TS");
            topSoilPath.Reverse();

            ditchPath.Append(topSoilPath);

            if (vSide.Value == PlacementSide.Left)
                ditchPath.MirrorX();
            ditchPath.IsFilled = true;
            ditchPath.Draw(ContextCorridorState);
        }

        /// <summary>
        /// Rounds the corner where the last segment of rawPath meets the surface. A 50-unit ray
        /// from the second-to-last vertex along that segment finds the ground point. The arc runs
        /// from a control point on the segment, through the ground point, to the circle's crossing
        /// with the surface. The result is rawPath without its last vertex plus the arc vertices,
        /// and roundingCnt is the arc's vertex count.
        /// </summary>
        private SubassemblyPath ConstructRounding(SubassemblyPath rawPath, SawToothLines oDaylightSurfaceLine, out int roundingCnt, bool isBackSlope, double flip)
        {
            Point endPoint = rawPath.VertexAt(rawPath.VertexCount - 1);
            double roundLength = vRoundinglength.Value;

            if (rawPath.GetPointCollection().Count >= 2)
            {
                Point daylightPt = new Point();
                Point interPt = new Point();
                Point prePt = rawPath.VertexAt(rawPath.VertexCount - 2);
                //向外偏移后检测与surface的交点

                Point2d skeletonP = prePt.ToAcadPoint();
                Autodesk.AutoCAD.Geometry.Point2d offsetP = ExtensionMethods.ToAcadPoint(endPoint);         //endPoint
                //offsetP + lastSegmentSkeletonP vector = outReal_OffsetP

                Vector2d outVec = offsetP.GetVectorTo(prePt.ToAcadPoint());
                outVec = outVec.Negate();
                // The ray runs from prePt 50 units in the direction from prePt to endPoint.
                skeletonP = skeletonP.Add(outVec.GetNormal() * 50);

                Point outReal_OffsetP = new Point(skeletonP.X, skeletonP.Y);
                if (!ExtensionMethods.HasIntersection(oDaylightSurface, ContextCorridorState, prePt, outReal_OffsetP, ref interPt, flip))
                {
                    // With no ground crossing within 50 units, the path is returned unchanged and
                    // roundingCnt is its full vertex count.
                    roundingCnt = rawPath.VertexCount;
                    return rawPath;
                }

                skeletonP = interPt.ToAcadPoint();

                //修正roundLength取值范围
                roundLength = skeletonP.GetDistanceTo(prePt.ToAcadPoint());
                // As in DrawBackslopeTopsoil, the distance from prePt to the ground point caps
                // roundLength; a shorter distance is kept with a warning.
                if (roundLength < vRoundinglength.Value)
                {
                    RecordWarning(CorridorError.None
                        , ResourceLoader.LoadString(1508) + roundLength.ToString());
                }
                else
                {
                    roundLength = vRoundinglength.Value;
                }


                // 生成一个临时的Arc
                 
                Autodesk.AutoCAD.DatabaseServices.Circle tmpArc = new Autodesk.AutoCAD.DatabaseServices.Circle(
                    new Point3d(interPt.X * flip, interPt.Y, 0), Vector3d.ZAxis, roundLength);

                // 判断此Arc是否与sagePath有交点且为反弧形状，如果是，那么确认计算的圆弧位置无需改动。
                // 采样：圆弧以0.5的距离值采样，如果有交点，那么此段采样线继续细分用0.01采样，确认是否为反弧类型。
                for (double sarg = tmpArc.StartParam; sarg <= tmpArc.EndParam; sarg += 0.5)
                {                   
                    if (sarg == tmpArc.EndParam)//sagePath的最后一段，PointCollection从0开始取点，此处是为了防止超出PointCollection中最大的Index
                    {
                        continue;
                    }
                    // The circle is centred on the ground point in side-signed coordinates, and
                    // its parameter advances 0.5 per coarse step.
                    Point3d pt1 = tmpArc.GetPointAtParameter(sarg);
                    Point3d pt2 = tmpArc.GetPointAtParameter(sarg + 0.5);

                    #region geometry check
                    if (ExtensionMethods.HasIntersection(oDaylightSurface, ContextCorridorState, new Point(pt1.X, pt1.Y), 
                        new Point(pt2.X, pt2.Y), ref daylightPt))
                    {
                        bool isFind = false;
                        // Unlike the sampling in DrawBackslopeTopsoil, the fine scan here starts
                        // at the current coarse parameter.
                        for (double darg = sarg; darg <= tmpArc.EndParam; darg += 0.01)
                        {
                            if (darg == tmpArc.EndParam)//sagePath的最后一段，PointCollection从0开始取点，此处是为了防止超出PointCollection中最大的Index
                            {
                                continue;
                            }

                            Point3d pt3 = tmpArc.GetPointAtParameter(darg);
                            Point3d pt4 = tmpArc.GetPointAtParameter(darg + 0.01);
                         
                            if (ExtensionMethods.HasIntersection(oDaylightSurface, ContextCorridorState, new Point(pt3.X, pt3.Y), 
                                new Point(pt4.X, pt4.Y), ref daylightPt))
                            {
                                // 判断X坐标则判断出凸弧与凹弧
                                if (flip == -1)
                                {
                                    if (interPt.X * flip > daylightPt.X)
                                    {
                                        //找到交点时停止循环比较
                                        isFind = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (interPt.X  < daylightPt.X)
                                    {
                                        //找到交点时停止循环比较
                                        isFind = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (isFind)
                        {
                            break;
                        }
                    }
                    #endregion
                     
                }
                tmpArc.Dispose();
                
                // Control point: the ground point moved back toward prePt by roundLength. For
                // example, prePt (12, -6), endPoint (15, -8) and a ground point at (13.5, -7) are
                // 1.80 apart, below a Roundinglength of 2. roundLength then stays 1.80 and the
                // control point lands at about (12, -6).
                Vector2d vec = endPoint.ToAcadPoint().GetVectorTo(prePt.ToAcadPoint()).GetNormal();

                // Construct rounding point
                Autodesk.AutoCAD.Geometry.Point2d logicalCtrlPt =
                    skeletonP.Add(vec * roundLength);

                Point ctrlPt = new Point(logicalCtrlPt.X , logicalCtrlPt.Y );

                // The surface crossing is turned back from side-signed to local X by multiplying
                // with flip.
                Point nextPt = new Point(daylightPt.X * flip, daylightPt.Y );
                SubassemblyPath roundingPath = SubassemblyPath.CreateRoundingPath(ctrlPt, interPt, nextPt, vRoundingTessellation.Value);

                SubassemblyPath backSlopePath = new SubassemblyPath();
                // All raw vertices except the last are copied; the arc takes the last vertex's
                // place.
                for (int i = 0; i < rawPath.GetPointCollection().Count; i++)
                {
                    if (i <= rawPath.GetPointCollection().Count - 2)
                    {
                        backSlopePath.Add(rawPath.GetPointCollection()[i]);
                    }
                }       
                for (int i = 0; i < roundingPath.GetPointCollection().Count; i++)
                {
                    backSlopePath.Add(roundingPath.GetPointCollection()[i], "Rounding");
                }

                roundingCnt = roundingPath.VertexCount;
                return backSlopePath;
            }
            else
            {
                // With fewer than two vertices there is no segment to round, so the path is
                // returned as is.
                roundingCnt = rawPath.VertexCount;
                return rawPath;     // Without Dayight detect routine
            }
        }

        /// <summary>
        /// Walks the path segments in order and returns the first segment index and parameter t in
        /// [0, 1) whose point lies exactly length away from measurePt. It tries root t1 before t2,
        /// and with no such point it returns vertex 0 with parameter 0.
        /// </summary>
        private PointOnEdge GetPointOnEdgeByDistance(SubassemblyPath fillPath, Point measurePt, double length)
        {
            for (int index = 0; index < fillPath.VertexCount - 1; index++)
            {
                Point pStart = fillPath.VertexAt(index);
                Point pEnd = fillPath.VertexAt(index + 1);

                double t1, t2;

                if (
                FindParameter(pStart, pEnd, measurePt, length, out t1, out t2)
                )
                {
                    if (t1 >= 0 && t1 < 1)
                    {
                        return new PointOnEdge() { VertexIndex = index, Parameter = t1 };
                    }
                    else if (t2 >= 0 && t2 < 1)
                    {
                        return new PointOnEdge() { VertexIndex = index, Parameter = t2 };
                    }
                }
            }


            return new PointOnEdge() { VertexIndex = 0, Parameter = 0 };
        }

        /// <summary>
        /// Solves |Ps + t (Pe - Ps) - Po| = D as the quadratic r t² + d t + (X0² + y0² - D²) = 0.
        /// For example, Ps (0, 0), Pe (10, 0), Po (0, 0) and D 4 give r 100, d 0 and discriminant
        /// 6400, so t1 is 0.4 and t2 is -0.4. A negative discriminant means the circle of radius D
        /// misses the line, and both outputs are 0 with false returned.
        /// </summary>
        private bool FindParameter(Point Ps, Point Pe, Point Po, double D, out double t1, out double t2)
        {
            double X0 = Po.X - Ps.X;  //线段前点到目标点的偏移量
            double x = Pe.X - Ps.X;   //线段前点到后点的偏移量

            double y0 = Po.Y - Ps.Y;  //线段前点到目标点的偏移量
            double y = Pe.Y - Ps.Y;   //线段前点到后点的偏移量

            double r = x * x + y * y;  //(x0,y0)长度
            double d = -2 * (X0 * x + y0 * y);
            double dForSqrt = d * d - 4 * r * (X0 * X0 + y0 * y0 - D * D);

            if (dForSqrt >= 0)
            {
                dForSqrt = Math.Sqrt(dForSqrt);
                t1 = (-d + dForSqrt) / (2 * r);
                t2 = (-d - dForSqrt) / (2 * r);

                return true;
            }
            else
            {
                t1 = 0;
                t2 = 0;

                return false;
            }
        }

        /// <summary>
        /// Searches the sampled surface polyline from its last segment back to its first and
        /// returns the first point found at distance length from measurePt, using the same root
        /// order as GetPointOnEdgeByDistance. If none is found it throws a SubassemblyException
        /// whose message ends with the length.
        /// </summary>
        private Point GetPointByDistance(SawToothLines oDaylightSurfaceLine, Point measurePt, double length)
        {
            for (int index = oDaylightSurfaceLine.Points.Count - 2; index >= 0; index--)
            {
                Point pStart = oDaylightSurfaceLine.Points[index];
                Point pEnd = oDaylightSurfaceLine.Points[index + 1];

                double t1, t2;

                if (
                FindParameter(pStart, pEnd, measurePt, length, out t1, out t2)
                )
                {
                    if (t1 >= 0 && t1 < 1)
                    {
                        Point interSectP = new Point();
                        Vector interSectV = pEnd - pStart;
                        interSectV = Vector.Multiply(t1, interSectV);
                        interSectP = pStart + interSectV;

                        return interSectP;
                    }
                    else if (t2 >= 0 && t2 < 1)
                    {
                        Point interSectP = new Point();
                        Vector interSectV = pEnd - pStart;
                        interSectV = Vector.Multiply(t2, interSectV);
                        interSectP = pStart + interSectV;

                        return interSectP;
                    }
                }
            }

            throw new SubassemblyException(ResourceLoader.LoadString(1507) + length.ToString());
        }

        /// <summary>
        /// Converts the topsoil thickness, measured normal to a slope, into horizontal and vertical
        /// extents: soil_H = t * sqrt(1 + 1 / s²) and soil_V = |soil_H * s|. For example, t 0.15
        /// and s 1/3 give soil_H of about 0.474 and soil_V of about 0.158.
        /// </summary>
        public void calcSoil_H_V(ref double soil_H, ref double soil_V, double slope)
        {
            soil_H = vTopsoilDepth.Value * Math.Sqrt(1 + 1.0 / (slope * slope));
            soil_V = Math.Abs(soil_H * slope);
        }

        /// <summary>
        /// Lowers a copy of the origin by the cut tolerance plus the vertical topsoil thickness on
        /// the ditch foreslope, then asks whether that point is above the surface. If so the
        /// section is fill; otherwise it is cut, with a gutter when GutterCreated is Yes. For
        /// example, origin 100, tolerance 0.2 and dVert 0.158 test elevation 99.642.
        /// </summary>
        private SAType GetSaType()
        {
            IPoint targetDitchBottomPoint;
            IPoint targetDaylightPoint;

            targetDitchBottomPoint = oOrigin.DeepClone();
            targetDaylightPoint = targetDitchBottomPoint.DeepClone();
            double dHoriz = 0.0;
            double dVert = 0.0;
            calcSoil_H_V(ref dHoriz, ref dVert, vDitchForeslopeSlope.Value);
            targetDaylightPoint.Elevation -= (vMaximumElevationofSubbaseDaylightPointaboveSurfaceforCut.Value + dVert);
            // When Daylight Point is above surface then is FILL other ways is CUT
            if (ContextCorridorState.IsAboveSurface(oDaylightSurfaceId, oBaselineAlignmentId, targetDaylightPoint))
            {
                return SAType.Fill;
            }
            else if (vGutterCreated.Value == GutterCreated.Yes)
            {
                return SAType.CutGutter;
            }
            else return SAType.CutDitch;
        }

        /// <summary>
        /// Loads the surface for this station. It reads the surface id from the Daylight Surface
        /// target, opens the surface for read through the working database's transaction manager,
        /// and samples it into oDaylightSurfaceLine. A missing target becomes a
        /// SubassemblyException that stops the draw.
        /// </summary>
        private void InitDesignModeParameters()
        {

            try
            {
                oDaylightSurfaceId = (ContextCorridorState.ParamsSurface["Daylight Surface"] as ParamSurface).Value;
            }
            catch (System.ArgumentException)
            {
                throw new SubassemblyException(
                    CorridorError.InvalidProfileDesignElevationTargetId,
                    ResourceLoader.LoadString(1500));
            }

            Autodesk.AutoCAD.DatabaseServices.TransactionManager dbTransMn = HostApplicationServices.WorkingDatabase.TransactionManager;
            oDaylightSurface = dbTransMn.GetObject(oDaylightSurfaceId, OpenMode.ForRead) as Surface;

            try
            {
                // Sampling spans offsets -300 to 300 at the origin station; an ArgumentException
                // here also aborts the draw, with an empty message.
                Point2dCollection pc = Utility.SampleSurfaceFuzzy(ContextCorridorState, oDaylightSurfaceId, oBaselineAlignmentId
                            , oOrigin.Station, -300, 300);
                oDaylightSurfaceLine = new SawToothLines(pc.ToPointCollection());
            }
            catch (System.ArgumentException)
            {
                throw new SubassemblyException(CorridorError.InvalidProfileDesignElevationTargetId, "");
            }
        }

        /// <summary>
        /// Reads the optional ditch and toe ditch elevation targets at the origin station. When a
        /// target is not mapped or its lookup throws, the exception is swallowed and this call sets
        /// neither the flag nor the elevation.
        /// </summary>
        private void OverrideInputParameters()
        {
            /***************** for input parameters ***************/
            Autodesk.AutoCAD.DatabaseServices.TransactionManager dbTransMn = HostApplicationServices.WorkingDatabase.TransactionManager;
            try
            {
                SlopeElevationTarget slopeEleTarget = (ContextCorridorState.ParamsElevationTarget["Ditch Depth"] as ParamElevationTarget).Value;
                double overridedDitchBottomEle = slopeEleTarget.GetElevation(oBaselineAlignmentId, oOrigin.Station);
                hasDitchTarget = true;
                dOverridedDitchBottomElevation = overridedDitchBottomEle;
            }
            catch (System.Exception)
            {
            }

            try
            {
                SlopeElevationTarget slopeEleTarget = (ContextCorridorState.ParamsElevationTarget["Toe Ditch Depth"] as ParamElevationTarget).Value;
                double overridedDitchBottomEle = slopeEleTarget.GetElevation(oBaselineAlignmentId, oOrigin.Station);
                hasToeDitchTarget = true;
                dOverridedToeDitchBottomElevation = overridedDitchBottomEle;
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Replaces each out-of-range input with its default and records a warning. Slopes must be
        /// positive because paths divide by them, and most depths must also be positive.
        /// DitchDepth, GutterDitchWidth, TopsoilDepth and the cut tolerance may be zero, and
        /// RoundingTessellation must lie between 0 and 10.
        /// </summary>
        private void ValidateInputParameters()
        {
            if (vMaximumElevationofSubbaseDaylightPointaboveSurfaceforCut.Value < 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1012));
                vMaximumElevationofSubbaseDaylightPointaboveSurfaceforCut.SetToDefault();
            }
            if (vDitchForeslopeSlope.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1014));
                vDitchForeslopeSlope.SetToDefault();
            }
            if (vDitchGutterBackslopeSlope.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1016));
                vDitchGutterBackslopeSlope.SetToDefault();
            }

            if (vDitchDepth.Value < 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1030));
                vDitchDepth.SetToDefault();
            }
            if (vGutterDitchWidth.Value < 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1034));
                vGutterDitchWidth.SetToDefault();
            }

            // Only an exact zero width reaches here, since a negative width was already reset
            // above. It is replaced by 0.00001 so the ditch and gutter still get separate
            // vertices, and the flag suppresses the ditch-in and ditch-out codes.
            oOmitGutterDitchWidth = false;
            if (vGutterDitchWidth.Value == 0)
            {
                oOmitGutterDitchWidth = true;
                vGutterDitchWidth.Value = 0.00001;
            }

            if (vDepthA.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1036));
                vDepthA.SetToDefault();
            }
            if (vSlopeA.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1038));
                vSlopeA.SetToDefault();
            }
            if (vDepthB.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1040));
                vDepthB.SetToDefault();
            }
            if (vSlopeB.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1042));
                vSlopeB.SetToDefault();
            }
            if (vDepth1.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1044));
                vDepth1.SetToDefault();
            }
            if (vSlope1.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1046));
                vSlope1.SetToDefault();
            }
            if (vDepth2.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1048));
                vDepth2.SetToDefault();
            }
            if (vSlope2.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1050));
                vSlope2.SetToDefault();
            }
            if (vDepth3.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1052));
                vDepth3.SetToDefault();
            }
            if (vSlope3.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1054));
                vSlope3.SetToDefault();
            }
            if (vDepth4.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1056));
                vDepth4.SetToDefault();
            }
            if (vSlope4.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1058));
                vSlope4.SetToDefault();
            }
            if (vDepth5.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1060));
                vDepth5.SetToDefault();
            }
            if (vSlope5.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1062));
                vSlope5.SetToDefault();
            }
            if (vDepth6.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1064));
                vDepth6.SetToDefault();
            }
            if (vSlope6.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1066));
                vSlope6.SetToDefault();
            }
            if (vSlope7.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1068));
                vSlope7.SetToDefault();
            }
            if (vFillHeight1.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1070));
                vFillHeight1.SetToDefault();
            }
            if (vFillHeight2.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1072));
                vFillHeight2.SetToDefault();
            }
            if (vFillSlope1.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1074));
                vFillSlope1.SetToDefault();
            }
            if (vFillSlope2.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1076));
                vFillSlope2.SetToDefault();
            }
            if (vFillSlope3.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1078));
                vFillSlope3.SetToDefault();
            }
            if (vRoundinglength.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1084));
                vRoundinglength.SetToDefault();
            }
            if (vRoundingTessellation.Value < 0 || vRoundingTessellation.Value > 10)
            {
                RecordWarning(CorridorError.None
                , ResourceLoader.LoadString(1086));
                vRoundingTessellation.SetToDefault();
            }
            if (vToeDitchForeslopeSlope.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1092));
                vToeDitchForeslopeSlope.SetToDefault();
            }
            if (vToeDitchBackslopeSlope.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1094));
                vToeDitchBackslopeSlope.SetToDefault();
            }
            if (vToeDitchDepth.Value <= 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1096));
                vToeDitchDepth.SetToDefault();
            }
            if (vTopsoilDepth.Value < 0)
            {
                RecordWarning(CorridorError.AssemblyParamIncompatible
                , ResourceLoader.LoadString(1098));
                vTopsoilDepth.SetToDefault();
            }
        }
    }
}
