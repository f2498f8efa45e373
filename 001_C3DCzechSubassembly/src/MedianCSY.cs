/*
 * Builds a corridor cross-section for a median between two carriageways: a pavement layer stack at
 * each edge, stepped and sloped layer edges, a ditch axis with a topsoil point, a subbase drain
 * trench, and the corridor points, links and shapes that join them. DrawImplement corrects bad
 * inputs and, outside layout mode, reads the marked point, the targets and superelevation. It then
 * computes the vertices into the Point array by number, and adds points, then links, then shapes,
 * because each pass uses the handles stored by the one before. Fixed tables tie the point, link
 * and shape numbers together. FindMP08Point's choice of layer on each side selects which table
 * rows are used.
 */
using System;
using System.Collections;

using AcGe = Autodesk.AutoCAD.Geometry;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using oCivil = Autodesk.Civil.DatabaseServices;
using CivilApp = Autodesk.Civil.ApplicationServices;
using Runtime = Autodesk.Civil.Runtime;

namespace C3DCzechSubassembly
{
    /// <summary>
    /// Geometry is held as numbered points 1–46: the left stack 1–7 sits at offset 0 and the right
    /// stack 23–29 at the marked point's offset. The same numbers appear in every table below, so
    /// renumbering a point or link means updating all of them together.
    /// </summary>
    public class MedianCSY : SubassemblyBase
    {


        /// <summary>
        /// Distance from point 1 to point 23 in layout mode. It is also the fallback for that
        /// distance when no marked point is named or the lookup fails. It must be positive, else it
        /// reverts to 4.0.
        /// </summary>
        private InputParameter<double> vMedianWidth;
        /// <summary>
        /// In layout mode it is measured from the middle of the median, because half the width is
        /// added to it. Otherwise it is read as an offset from the alignment and is replaced by the
        /// Ditch Axis Position target's distance when that target resolves.
        /// </summary>
        private InputParameter<double> vDitchAxisPosition;
        /// <summary>
        /// Shifts only the offset of points 39 and 40. The slope rule for point 39's default
        /// elevation and the offsets of the drain and of point 41 use the unshifted axis distance.
        /// </summary>
        private InputParameter<double> vDitchAxisOffset;
        /// <summary>
        /// Grade applied over the longer edge-to-axis distance to give point 39's elevation when no
        /// Median Ditch Depth target is available. The default -0.02 puts the axis below both
        /// carriageway edges.
        /// </summary>
        private InputParameter<double> vMinimumDitchSlope;
        /// <summary>
        /// Layer thicknesses stacked downward by ComputeLowerPoint from points 1 and 23. Pavement
        /// and base depths may be zero, which makes that layer's two points coincide and clears any
        /// extension the layer has.
        /// </summary>
        private InputParameter<double> vPave1Depth;
        private InputParameter<double> vPave2Depth;
        private InputParameter<double> vPave3Depth;
        private InputParameter<double> vPave4Depth;
        private InputParameter<double> vBaseDepth;
        /// <summary>
        /// The left value ends the stack at point 7 and the right value ends it at point 29. Both
        /// must be strictly positive.
        /// </summary>
        private InputParameter<double> vSubbaseDepthLeft;
        private InputParameter<double> vSubbaseDepthRight;
        /// <summary>
        /// Height of point 41 above the left subbase line at the ditch axis. It must be positive.
        /// </summary>
        private InputParameter<double> vMedianSubbaseDepth;
        private InputParameter<double> vLaneSlopeLeft;
        private InputParameter<double> vLaneSlopeRight;
        /// <summary>
        /// Working lane slopes used for the layer edge angle, for the lane-slope lines that the
        /// edge intersections lie on, and for the rise of each EPS point. They hold the negated
        /// inputs unless SuperelevationHelper changes them.
        /// </summary>
        private double dLaneSlopeLeft;
        private double dLaneSlopeRight;
        /// <summary>
        /// Used as entered, without a sign change, by FindPoint17, FindPoint22, the drain top point
        /// and the subbase point under the ditch axis.
        /// </summary>
        private InputParameter<double> vSubbaseSlopeLeft;
        private InputParameter<double> vSubbaseSlopeRight;
        private double dSubbaseSlopeLeft;
        private double dSubbaseSlopeRight;
        /// <summary>
        /// Degrees, kept within 1 to 90. It is added to the lane slope's angle, so the layer edges
        /// lean relative to the lane surface, not to the horizontal.
        /// </summary>
        private InputParameter<double> vLayerEdgeAngle;
        /// <summary>
        /// Horizontal step from each edge intersection to the EPS point that seeds the next layer
        /// down. It is forced to zero when the matching layer's depth is zero.
        /// </summary>
        private InputParameter<double> vPave2Extension;
        private InputParameter<double> vPave3Extension;
        private InputParameter<double> vPave4Extension;
        private InputParameter<double> vBaseExtension;
        private InputParameter<double> vSubbaseExtension;
        /// <summary>
        /// Drain trench sizes. The top and bottom widths are both centred on the unshifted ditch
        /// axis. The depth is measured down from point 18 unless the Median Drain Depth target sets
        /// point 19's elevation directly.
        /// </summary>
        private InputParameter<double> vDrainDepth;
        private InputParameter<double> vDrainBottomWidth;
        private InputParameter<double> vDrainTopWidth;
        /// <summary>
        /// Set on each successful draw just before FindPoint22 reads it.
        /// </summary>
        private double dDrainSideSlope;
        /// <summary>
        /// Depth of point 40 below point 39. Point 40 starts the lines that locate points 42 and
        /// 43.
        /// </summary>
        private InputParameter<double> vTopsoildepth;
        /// <summary>
        /// Name of a corridor point that locates the right carriageway edge. It is upper-cased on
        /// each draw, so any spelling of "none" turns the lookup off.
        /// </summary>
        private InputParameter<string> vMarkedPointName;

        /// <summary>
        /// Angle and slope of the layer edges on each side, recomputed from the working lane slope
        /// and vLayerEdgeAngle on each successful draw.
        /// </summary>
        private double vAngleWithHorizontalLeft = 0.0;
        private double vAngleWithHorizontalRight = 0.0;
        private double vLayerEdgeSlopeLeft = 0.0;
        private double vLayerEdgeSlopeRight = 0.0;
        /// <summary>
        /// Horizontal distance from point 1 to the ditch axis. It must be at least 0 and below
        /// vOffsetPoint1ToMarkedPoint, or the draw records an error and adds nothing.
        /// </summary>
        private double vOffsetPoint1ToDitchAxis = 0.0;

        /// <summary>
        /// Filled by Utility.GetAlignmentAndOrigin. oOrigin's offset and elevation turn
        /// alignment-based offsets and target elevations into values relative to point 1.
        /// </summary>
        private oCivil.Alignment oAlignment;
        private AcDb.ObjectId oAlignmentId;
        private oCivil.PointInMem oOrigin;
        /// <summary>
        /// Working coordinates indexed by point number, with slot 0 unused. New objects are put in
        /// every slot at the start of each draw, so a point that a helper fails to place keeps a
        /// new PointInMem's coordinates.
        /// </summary>
        private oCivil.PointInMem[] Point = new oCivil.PointInMem[PointSize];

        /// <summary>
        /// Distance from point 1 to the right edge, point 23. It comes from the marked point, or
        /// from vMedianWidth in layout mode or when the lookup fails.
        /// </summary>
        private double vOffsetPoint1ToMarkedPoint = 0.0;
        /// <summary>
        /// Targets resolved in DrawImplement. The two elevation targets are set to null whenever
        /// reading them fails, and null sends the code to the slope and depth inputs instead.
        /// </summary>
        private oCivil.WidthOffsetTarget DitchAxisPosition;
        private oCivil.SlopeElevationTarget MedianDitchDepth;
        private oCivil.SlopeElevationTarget MedianDrainDepth;
        /// <summary>
        /// Corridor objects returned by the Add calls, stored under the same point, link and shape
        /// numbers the tables use. This lets links refer to points and shapes refer to links by
        /// number.
        /// </summary>
        private oCivil.Point[] corridorPoint = new oCivil.Point[PointSize];
        private oCivil.Link[] corridorLink = new oCivil.Link[LinkSize];
        private oCivil.Shape[] corridorShape = new oCivil.Shape[ShapeSize];

        /// <summary>
        /// Code strings given to points, links and shapes alongside the shared codes from
        /// CodesSpecific.
        /// </summary>
        public static String EPS_Pave3 = "EPS_Pave3";
        public static String EPS_Pave4 = "EPS_Pave4";
        public static String Pave4 = "Pave4";
        public static String CL_Sub = "CL_Sub";
        public static String Edge_Sub = "Edge_Sub";
        public static String MP01 = "MP01";
        public static String MP02 = "MP02";
        public static String MP03 = "MP03";
        public static String MP04 = "MP04";
        public static String MP05 = "MP05";
        public static String MP06 = "MP06";
        public static String MP07 = "MP07";
        public static String MP08 = "MP08";
        public static String MP09 = "MP09";
        public static String MP10 = "MP10";
        public static String MP11 = "MP11";

        public static String MS01 = "MS01";
        public static String MS02 = "MS02";
        public static String MS03 = "MS03";

        public static String ML = "ML";
        public static String SB = "SB";

        public static String MLT1 = "MLT1";

        /// <summary>
        /// Each length is one more than the highest number used, because slot 0 is padding. The
        /// description arrays and every loop bound below depend on these values.
        /// </summary>
        private const int PointSize = 47;  //index 1 to 46
        private const int LinkSize = 71;   //index 1 to 70
        private const int ShapeSize = 15;  //index 1 to 14

        /// <summary>
        /// Count of Status values, used as the row stride when left and right statuses are combined
        /// into a LinkNumOfShape13And14 row.
        /// </summary>
        private const int PaveLayerNum = 6;
        /// <summary>
        /// Link-number rings for shapes 13 and 14, one for each pair of left and right statuses.
        /// InitLinkNumOfShape13And14 builds it before any link exists.
        /// </summary>
        private int[][] LinkNumOfShape13And14;

        /// <summary>
        /// Row i gives the two point numbers joined by link i, and row 0 is padding. Rows run to
        /// 56, so CreateLinks adds links 1–56 from it. The left stack and drain use 1–29 and the
        /// right side 30–52. Links 53–54 run from each edge to the ditch axis, and 55–56 from point
        /// 40 to points 42 and 43. Links 57–70 come from the other tables.
        /// </summary>
        int[,] LinkPointMap = {
            {0,0},
            {1,2},//1
            {2,3},//2
            {3,4},//3
            {4,5},
            {5,6},
            {6,7},//6
            {1,44}, //7
            {2,44}, //8
            {2,8}, //9
            {8,9}, 
            {3,9},
            {3,10},//12
            {10,11},
            {4,11},
            {4,12}, //15
            {12,13},
            {5,13},
            {5,14}, //18
            {14,15},
            {6,15},
            {6,16}, //21
            {16,17},
            {7,18},//23
            {17,41},
            {18,19},
            {18,21},
            {19,20}, //27
            {20,21},
            {21,22}, //29

            //right
            {23,24},//30
            {23,45}, //31
            {24,45}, //32
            {24,30}, //33
            {30,31},
            {25,31},
            {25,32}, //36
            {32,33},
            {26,33},
            {26,34}, //39
            {34,35},
            {27,35},
            {27,36},//42
            {36,37},
            {28,37},
            {28,38}, //45
            {38,41},
            {22,29}, //47

            {24,25},//48
            {25,26},//49
            {26,27},//50
            {27,28},//51
            {28,29},//52

            {1,39},   //53
            {23,39},  //54

            {40,42},//55
            {40,43},//56
        };

        /// <summary>
        /// Point pairs for links 61–70, where link i uses row i−61. Each row joins an edge
        /// intersection to the EPS point stepped from it in the same call: 44→8 and 9→10 on the
        /// left, 45→30 and 31→32 on the right, and so on down the layers.
        /// </summary>
        int[,] PointNumofExtraLinks = {
            {44,8},   //61
            {9,10},   //62
            {11,12},  //63
            {13,14},  //64
            {15,16},  //65

            {45,30},  //66
            {31,32},  //67
            {33,34},  //68
            {35,36},  //69
            {37,38}   //70
        };

        /// <summary>
        /// Row 0 is the left side and row 1 the right. Columns 2k and 2k+1 are the upper and lower
        /// ends of the sloped edge of the layer with Status value k, the same pairs FindMP08Point
        /// tests. For example, Status.Base (4) on the right reads columns 8 and 9, which are points
        /// 36 and 37.
        /// </summary>
        int[,] MLLinkPointNum = {
            {1,44,8,9,10,11,12,13,14,15,16,17},
            {23,45,30,31,32,33,34,35,36,37,38,41}
        };

        /// <summary>
        /// Row i lists the link numbers, looked up in corridorLink, that bound shape i. Rows 13 and
        /// 14 are single-zero placeholders: CreateShapes stops before them, and CreateShape13And14
        /// builds those shapes from LinkNumOfShape13And14 instead.
        /// </summary>
        int[][] ShapePointMap = {
            new int[1], //index start from 1
            new int[]{7, 8, 1},	//1
            new int[]{9, 10, 11, 2}, //2
            new int[]{12, 13, 14, 3},  //3
            new int[]{15, 16, 17, 4},   //4
            new int[]{18, 19, 20, 5},  //5
            new int[]{21, 22, 24, 46, 45, 52, 47, 29, 26, 23, 6},   //6
            new int[]{26, 28, 27, 25},  //7
            new int[]{31,32,30},    //8
            new int[]{33,34,35,48}, //9
            new int[]{36,37,38,49}, //10
            new int[]{39,40,41,50}, //11
            new int[]{42,43,44,51}, //12
            new int[1],
            new int[1]
        };

        /// <summary>
        /// Registers each input under its corridor name with its default value. The checks in
        /// DrawImplement put these defaults back when a value fails.
        /// </summary>
        public MedianCSY()
        {
            vMedianWidth = new InputParameter<double>("MedianWidth", 4.0, ContextCorridorState);
            vDitchAxisPosition = new InputParameter<double>("DitchAxisPosition", 0.75, ContextCorridorState);
            vDitchAxisOffset = new InputParameter<double>("DitchAxisOffset", 0.0, ContextCorridorState);
            vMinimumDitchSlope = new InputParameter<double>("MinimumDitchSlope", -0.02, ContextCorridorState);
            vPave1Depth = new InputParameter<double>("Pave1Depth", 0.05, ContextCorridorState);
            vPave2Depth = new InputParameter<double>("Pave2Depth", 0.05, ContextCorridorState);
            vPave3Depth = new InputParameter<double>("Pave3Depth", 0.0, ContextCorridorState);
            vPave4Depth = new InputParameter<double>("Pave4Depth", 0.0, ContextCorridorState);
            vBaseDepth = new InputParameter<double>("BaseDepth", 0.15, ContextCorridorState);
            vSubbaseDepthLeft = new InputParameter<double>("SubbaseDepthLeft", 0.25, ContextCorridorState);
            vSubbaseDepthRight = new InputParameter<double>("SubbaseDepthRight", 0.25, ContextCorridorState);
            vMedianSubbaseDepth = new InputParameter<double>("MedianSubbaseDepth", 0.15, ContextCorridorState);
            vLaneSlopeLeft = new InputParameter<double>("LaneSlopeLeft", -0.025, ContextCorridorState);
            vLaneSlopeRight = new InputParameter<double>("LaneSlopeRight", -0.025, ContextCorridorState);
            vSubbaseSlopeLeft = new InputParameter<double>("SubbaseSlopeLeft", -0.03, ContextCorridorState);
            vSubbaseSlopeRight = new InputParameter<double>("SubbaseSlopeRight", -0.03, ContextCorridorState);
            vLayerEdgeAngle = new InputParameter<double>("LayerEdgeAngle", 45.0, ContextCorridorState);
            vPave2Extension = new InputParameter<double>("Pave2Extension", 0.05, ContextCorridorState);
            vPave3Extension = new InputParameter<double>("Pave3Extension", 0.05, ContextCorridorState);
            vPave4Extension = new InputParameter<double>("Pave4Extension", 0.05, ContextCorridorState);
            vBaseExtension = new InputParameter<double>("BaseExtension", 0.1, ContextCorridorState);
            vSubbaseExtension = new InputParameter<double>("SubbaseExtension", 0.15, ContextCorridorState);
            vDrainDepth = new InputParameter<double>("DrainDepth", 0.4, ContextCorridorState);
            vDrainBottomWidth = new InputParameter<double>("DrainBottomWidth", 0.5, ContextCorridorState);
            vDrainTopWidth = new InputParameter<double>("DrainTopWidth", 0.5, ContextCorridorState);
            vTopsoildepth = new InputParameter<double>("Topsoildepth", 0.15, ContextCorridorState);
            vMarkedPointName = new InputParameter<String>("MarkedPointName", "None", ContextCorridorState);
        }

        /// <summary>
        /// Works in three stages: correct the inputs, compute points 1–46, then add points, links
        /// and shapes. If the ditch axis falls outside the median, only an error is recorded and
        /// nothing is added.
        /// </summary>
        protected override void DrawImplement()
        {
            // Writes the upper-cased name back into the input, so the test against "NONE" below
            // matches any letter case.
            vMarkedPointName.Value = vMarkedPointName.Value.ToUpper();

            // Lane slopes are negated here, and again before the superelevation lookup. If that
            // lookup throws, as in layout mode with no alignment, the fallback negates them too.
            dLaneSlopeLeft = vLaneSlopeLeft.Value * -1;
            dLaneSlopeRight = vLaneSlopeRight.Value * -1;
            // Subbase slopes are used as entered, unlike the lane slopes.
            dSubbaseSlopeLeft = vSubbaseSlopeLeft.Value;
            dSubbaseSlopeRight = vSubbaseSlopeRight.Value;

            // Each check below records a warning and puts the input back to its default, so
            // drawing goes on with corrected values instead of stopping.
            if (vMedianWidth <= 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40013),
                    ResourceLoader.LoadString(3002));
                // Setting Value changes the input for the rest of this draw, so every later step
                // sees the default.
                vMedianWidth.Value = vMedianWidth.DefaultValue;
            }
            if (vPave1Depth < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3008));
                vPave1Depth.Value = vPave1Depth.DefaultValue;
            }
            if (vPave2Depth < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3010));
                vPave2Depth.Value = vPave2Depth.DefaultValue;
            }
            // A zero-depth layer gets a zero extension, so its EPS point coincides with its edge
            // intersection.
            if (vPave2Depth == 0.0)
            {
                vPave2Extension.Value = 0.0;
            }
            if (vPave3Depth < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3012));
                vPave3Depth.Value = vPave3Depth.DefaultValue;
            }
            if (vPave3Depth == 0.0)
            {
                vPave3Extension.Value = 0.0;
            }
            if (vPave4Depth < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3014));
                vPave4Depth.Value = vPave4Depth.DefaultValue;
            }
            if (vPave4Depth == 0.0)
            {
                vPave4Extension.Value = 0.0;
            }
            if (vBaseDepth < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3016));
                vBaseDepth.Value = vBaseDepth.DefaultValue;
            }
            if (vBaseDepth == 0.0)
            {
                vBaseExtension.Value = 0.0;
            }
            // Subbase, median subbase, drain bottom width and topsoil values must be strictly
            // positive, while the pavement and base depths may be zero.
            if (vSubbaseDepthLeft <= 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40013),
                    ResourceLoader.LoadString(3061));
                vSubbaseDepthLeft.Value = vSubbaseDepthLeft.DefaultValue;
            }
            if (vSubbaseDepthRight <= 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40013),
                    ResourceLoader.LoadString(3063));
                vSubbaseDepthRight.Value = vSubbaseDepthRight.DefaultValue;
            }
            if (vMedianSubbaseDepth <= 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40013),
                    ResourceLoader.LoadString(3020));
                vMedianSubbaseDepth.Value = vMedianSubbaseDepth.DefaultValue;
            }
            // Values outside 1 to 90 degrees revert to the default of 45.
            if (vLayerEdgeAngle < 1.0 || vLayerEdgeAngle > 90.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40016),
                    ResourceLoader.LoadString(3026));
                vLayerEdgeAngle.Value = vLayerEdgeAngle.DefaultValue;
            }
            if (vPave2Extension < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3028));
                vPave2Extension.Value = vPave2Extension.DefaultValue;
            }
            if (vPave3Extension < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3030));
                vPave3Extension.Value = vPave3Extension.DefaultValue;
            }
            if (vPave4Extension < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3032));
                vPave4Extension.Value = vPave4Extension.DefaultValue;
            }
            if (vBaseExtension < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3034));
                vBaseExtension.Value = vBaseExtension.DefaultValue;
            }
            if (vSubbaseExtension < 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40014),
                    ResourceLoader.LoadString(3036));
                vSubbaseExtension.Value = vSubbaseExtension.DefaultValue;
            }
            if (vDrainBottomWidth <= 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40013),
                    ResourceLoader.LoadString(3040));
                vDrainBottomWidth.Value = vDrainBottomWidth.DefaultValue;
            }
            if (vTopsoildepth <= 0.0)
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40013),
                    ResourceLoader.LoadString(3044));
                vTopsoildepth.Value = vTopsoildepth.DefaultValue;
            }

            // This only fills in numbers. CreateShape13And14 turns them into links once the links
            // exist.
            InitLinkNumOfShape13And14();    //init LinkNumOfShape13And14

            AcDb.TransactionManager transMgr = AcDb.HostApplicationServices.WorkingDatabase.TransactionManager;
            // Fills oAlignmentId and oOrigin, which the marked point, target and superelevation
            // lookups below rely on.
            Utility.GetAlignmentAndOrigin(ContextCorridorState, ref oAlignmentId, ref oOrigin);

            oCivil.PointCollection ptColl = ContextCorridorState.Points;
            oCivil.LinkCollection linkColl = ContextCorridorState.Links;
            oCivil.ShapeCollection shapeColl = ContextCorridorState.Shapes;

            Runtime.ParamOffsetTargetCollection offsetTargets = ContextCorridorState.ParamsOffsetTarget;
            Runtime.ParamElevationTargetCollection elevTargets = ContextCorridorState.ParamsElevationTarget;


            // Initialise the point array
            for (int i = 0; i < PointSize; i++)
            {
                // Fresh objects on each draw, so no coordinates carry over from a previous draw.
                Point[i] = new oCivil.PointInMem();
            }


            // Point 1 is the local origin, and points 2–7 drop straight down by each layer depth.
            // With the defaults (0.05, 0.05, 0, 0, 0.15, 0.25) the elevations are 0, -0.05, -0.10,
            // -0.10, -0.10, -0.25 and -0.50.
            Point[1].Offset = 0.0;
            Point[1].Elevation = 0.0;
            ComputeLowerPoint(Point[1], ref Point[2], vPave1Depth);
            ComputeLowerPoint(Point[2], ref Point[3], vPave2Depth);
            ComputeLowerPoint(Point[3], ref Point[4], vPave3Depth);
            ComputeLowerPoint(Point[4], ref Point[5], vPave4Depth);
            ComputeLowerPoint(Point[5], ref Point[6], vBaseDepth);
            ComputeLowerPoint(Point[6], ref Point[7], vSubbaseDepthLeft);

            // In layout mode no marked point or target is read, so both distances come from the
            // inputs alone. With the defaults the axis is at 4/2 + 0.75 = 2.75 from point 1 and
            // the right edge is at 4.0.
            if (ContextCorridorState.Mode == Autodesk.Civil.Runtime.CorridorMode.Layout)
            {
                vOffsetPoint1ToDitchAxis = vMedianWidth / 2.0 + vDitchAxisPosition;
                vOffsetPoint1ToMarkedPoint = vMedianWidth;
            }
            else
            {
                // Setup the marked point
                // if invalid offset to marked point then use median width
                if (vMarkedPointName.Value != "NONE")
                {
                    try
                    {
                        // Any exception in this block, including a failed name lookup, lands in
                        // the catch and falls back to the median width.
                        Runtime.ParamPoint markedPoint = ContextCorridorState.ParamsPoint[vMarkedPointName];
                        double baselineStation = 0.0;
                        double actualOffset = 0.0;

                        oAlignment = (oCivil.Alignment)(transMgr.GetObject(
                            oAlignmentId,
                            AcDb.OpenMode.ForRead,
                            false
                            ));

                        // Converts the marked point's station and offset into an offset from this
                        // alignment. Subtracting the origin offset then gives its distance from
                        // point 1: for example, an actual offset of 14.0 with an origin offset of
                        // 10.0 gives 4.0.
                        oAlignment.StationOffset(
                            markedPoint.Station,
                            markedPoint.Offset,
                            ref baselineStation,
                            ref actualOffset);

                        vOffsetPoint1ToMarkedPoint = actualOffset - oOrigin.Offset;
                    }
                    catch (System.Exception)
                    {
                        RecordWarning(
                            (Runtime.CorridorError)(int.MinValue + 0x4001A),
                            "");
                        // Records a warning with an empty message, then uses the median width as
                        // in layout mode.
                        vOffsetPoint1ToMarkedPoint = vMedianWidth;

                    }
                }
                else
                {
                    vOffsetPoint1ToMarkedPoint = vMedianWidth;
                }
                // Setup the median ditch axis
                try
                {
                    // When the offset target resolves, its distance to the alignment at the origin
                    // station replaces the input value.
                    DitchAxisPosition = offsetTargets.Value("Ditch Axis Position");
                    double baselineStation = 0.0;
                    double actualOffset = 0.0;

                    // overriding the Ditch Axis Posistion
                    vDitchAxisPosition.Value = DitchAxisPosition.GetDistanceToAlignment(
                        oAlignmentId,
                        oOrigin.Station,
                        ref baselineStation,
                        ref actualOffset);
                }
                catch (System.Exception)
                {
                    // With no target the input value stays, and the subtraction below reads it as
                    // an offset from the alignment.
                    DitchAxisPosition = null;
                }

                // acquiring the ditch depth from the elevation target
                try
                {
                    // The target is checked once here. If it is missing, or GetElevation throws,
                    // it is set to null, so the later call for point 39 only runs once a read
                    // has succeeded.
                    MedianDitchDepth = elevTargets.Value("Median Ditch Depth");
                    try
                    {
                        MedianDitchDepth.GetElevation(oAlignmentId, oOrigin.Station);

                    }
                    catch (Exception)
                    {

                        MedianDitchDepth = null;
                    }
                }
                catch (System.Exception)
                {
                    MedianDitchDepth = null;
                }

                // acquiring the drain depth from the elevation target
                try
                {
                    // Read once as a test, as with the ditch depth target. A failure sets it to
                    // null, so point 19 later falls back to the drain depth input.
                    MedianDrainDepth = elevTargets.Value("Median Drain Depth");
                    try
                    {
                        MedianDrainDepth.GetElevation(oAlignmentId, oOrigin.Station);

                    }
                    catch (Exception)
                    {

                        MedianDrainDepth = null;
                    }
                }
                catch (System.Exception)
                {
                    MedianDrainDepth = null;
                }

                // Put this after all the override and user-define if-blocks
                vOffsetPoint1ToDitchAxis = vDitchAxisPosition - oOrigin.Offset;

            }

            // The axis must be at or to the right of point 1 and strictly left of the right edge.
            // Otherwise an error is recorded and the else branch, which computes and adds
            // everything, is skipped, so no points, links or shapes are added.
            if (vOffsetPoint1ToDitchAxis < 0.0
                || vOffsetPoint1ToDitchAxis >= vOffsetPoint1ToMarkedPoint)
            {
                RecordError(
                    (Runtime.CorridorError)(int.MinValue + 0x40001),
                    ResourceLoader.LoadString(3502));
            }
            else
            {
                // The right edge is level with point 1.
                Point[23].Offset = Point[1].Offset + vOffsetPoint1ToMarkedPoint;
                Point[23].Elevation = Point[1].Elevation;

                Point[39].Offset = Point[1].Offset + vOffsetPoint1ToDitchAxis + vDitchAxisOffset;
                if (MedianDitchDepth != null)
                {
                    // override with the ditch depth from the elevation target
                    Point[39].Elevation = MedianDitchDepth.GetElevation(oAlignmentId, oOrigin.Station) - oOrigin.Elevation;

                }
                else
                {
                    // Without a target, the minimum slope is applied over the longer of the two
                    // distances from an edge to the axis. The right edge is used when the axis is
                    // nearer the left, so the grade from either edge is at least the minimum.
                    // Defaults: the right distance 1.25 is not above 2.75, so the elevation is 0 +
                    // 2.75 × -0.02 = -0.055.
                    if (Point[23].Offset - vOffsetPoint1ToDitchAxis > vOffsetPoint1ToDitchAxis)
                    {
                        // elevation of ditch axis = elevation of carriageway + distance * minimum slope
                        Point[39].Elevation = Point[23].Elevation + (Point[23].Offset - vOffsetPoint1ToDitchAxis) * vMinimumDitchSlope;
                    }
                    else
                    {
                        Point[39].Elevation = Point[1].Elevation + vOffsetPoint1ToDitchAxis * vMinimumDitchSlope;
                    }
                }


                Point[40].Offset = Point[39].Offset;
                // Topsoil point directly below the axis. The defaults give -0.055 - 0.15 = -0.205.
                Point[40].Elevation = Point[39].Elevation - vTopsoildepth;

                // The right stack drops from point 23 in the same way, with the right subbase
                // depth at the bottom.
                ComputeLowerPoint(Point[23], ref Point[24], vPave1Depth);
                ComputeLowerPoint(Point[24], ref Point[25], vPave2Depth);
                ComputeLowerPoint(Point[25], ref Point[26], vPave3Depth);
                ComputeLowerPoint(Point[26], ref Point[27], vPave4Depth);
                ComputeLowerPoint(Point[27], ref Point[28], vBaseDepth);
                ComputeLowerPoint(Point[28], ref Point[29], vSubbaseDepthRight);


                dLaneSlopeLeft = vLaneSlopeLeft.Value * -1;
                dSubbaseSlopeLeft = vSubbaseSlopeLeft.Value;
                dLaneSlopeRight = vLaneSlopeRight.Value * -1;
                dSubbaseSlopeRight = vSubbaseSlopeRight.Value;

                try
                {
                    oAlignment = (oCivil.Alignment)transMgr.GetObject(oAlignmentId, AcDb.OpenMode.ForRead, false);
                    // InLane takes each side's working slope by reference. Any exception in this
                    // block puts the negated inputs back.
                    SuperelevationHelper slopehelper = new SuperelevationHelper(oAlignment, oOrigin.Station);

                    slopehelper.InLane(oCivil.AlignmentSide.Left, ref dLaneSlopeLeft);
                    slopehelper.InLane(oCivil.AlignmentSide.Right, ref dLaneSlopeRight);
                }
                catch (Exception)
                {
                    dLaneSlopeLeft = vLaneSlopeLeft.Value * -1;
                    dLaneSlopeRight = vLaneSlopeRight.Value * -1;
                }

                // The edge slope is the tangent of the lane angle plus the edge angle. For a lane
                // slope of 0.025 and 45 degrees, tan(atan 0.025 + 45°) = 1.025 / 0.975 ≈ 1.051.
                vAngleWithHorizontalLeft = System.Math.Atan(dLaneSlopeLeft) + vLayerEdgeAngle * System.Math.PI / 180.0;
                vLayerEdgeSlopeLeft = System.Math.Tan(vAngleWithHorizontalLeft);

                vAngleWithHorizontalRight = System.Math.Atan(dLaneSlopeRight) + vLayerEdgeAngle * System.Math.PI / 180.0;
                vLayerEdgeSlopeRight = System.Math.Tan(vAngleWithHorizontalRight);

                // Left layer edges, top layer first. Each call intersects a line leaning at the
                // negated edge slope, starting from the previous EPS point (point 1 for the first
                // call), with the lane-slope line through the next lower stack point. It then
                // steps Extension in the vFlip direction to get that layer's EPS point, which
                // starts the next call. The output pairs are (44,8), (9,10), (11,12), (13,14) and
                // (15,16).
                FindIntersectionAndEPSPoint(Point[1], Point[2], vLayerEdgeSlopeLeft, dLaneSlopeLeft, vPave2Extension, 1, ref Point[44], ref Point[8]);
                FindIntersectionAndEPSPoint(Point[8], Point[3], vLayerEdgeSlopeLeft, dLaneSlopeLeft, vPave3Extension, 1.0, ref Point[9], ref Point[10]);
                FindIntersectionAndEPSPoint(Point[10], Point[4], vLayerEdgeSlopeLeft, dLaneSlopeLeft, vPave4Extension, 1.0, ref Point[11], ref Point[12]);
                FindIntersectionAndEPSPoint(Point[12], Point[5], vLayerEdgeSlopeLeft, dLaneSlopeLeft, vBaseExtension, 1.0, ref Point[13], ref Point[14]);
                FindIntersectionAndEPSPoint(Point[14], Point[6], vLayerEdgeSlopeLeft, dLaneSlopeLeft, vSubbaseExtension, 1.0, ref Point[15], ref Point[16]);

                // The right side repeats this from point 23 with vFlip -1, so offsets step toward
                // smaller values, producing (45,30), (31,32), (33,34), (35,36) and (37,38).
                FindIntersectionAndEPSPoint(Point[23], Point[24], vLayerEdgeSlopeRight, dLaneSlopeRight, vPave2Extension, -1.0, ref Point[45], ref Point[30]);
                FindIntersectionAndEPSPoint(Point[30], Point[25], vLayerEdgeSlopeRight, dLaneSlopeRight, vPave3Extension, -1.0, ref Point[31], ref Point[32]);
                FindIntersectionAndEPSPoint(Point[32], Point[26], vLayerEdgeSlopeRight, dLaneSlopeRight, vPave4Extension, -1.0, ref Point[33], ref Point[34]);
                FindIntersectionAndEPSPoint(Point[34], Point[27], vLayerEdgeSlopeRight, dLaneSlopeRight, vBaseExtension, -1.0, ref Point[35], ref Point[36]);
                FindIntersectionAndEPSPoint(Point[36], Point[28], vLayerEdgeSlopeRight, dLaneSlopeRight, vSubbaseExtension, -1.0, ref Point[37], ref Point[38]);

                // A point on the left subbase line at the unshifted axis offset. Point 41 and the
                // drain are placed from it.
                oCivil.PointInMem TempSubbasePoint = new oCivil.PointInMem();

                TempSubbasePoint.Offset = Point[1].Offset + vOffsetPoint1ToDitchAxis;
                // The elevation uses point 39's offset, so the ditch axis shift is included.
                // Defaults: -0.50 + 2.75 × -0.03 = -0.5825.
                TempSubbasePoint.Elevation = Point[7].Elevation + Point[39].Offset * dSubbaseSlopeLeft;
                Point[41].Offset = Point[1].Offset + vOffsetPoint1ToDitchAxis;

                // The median subbase top sits above that line, at -0.5825 + 0.15 = -0.4325 with
                // the defaults. It must be set before FindPoint17, which draws a line through it.
                Point[41].Elevation = TempSubbasePoint.Elevation + vMedianSubbaseDepth;
                FindPoint17();

                // The drain's top corner sits half the top width left of the axis and follows the
                // left subbase slope. Defaults: offset 2.75 - 0.25 = 2.5 and elevation -0.5825 -
                // 0.25 × -0.03 = -0.575.
                Point[18].Offset = TempSubbasePoint.Offset - vDrainTopWidth / 2;
                Point[18].Elevation = TempSubbasePoint.Elevation - vDrainTopWidth / 2 * dSubbaseSlopeLeft;

                // The target gives an absolute elevation, which is made relative by subtracting
                // the origin elevation. Without it, point 19 sits the drain depth below point 18:
                // -0.575 - 0.4 = -0.975 with the defaults.
                if (MedianDrainDepth != null)
                {
                    Point[19].Offset = TempSubbasePoint.Offset - vDrainBottomWidth / 2;
                    Point[19].Elevation = MedianDrainDepth.GetElevation(oAlignmentId, oOrigin.Station) - oOrigin.Elevation;
                }
                else
                {
                    Point[19].Offset = TempSubbasePoint.Offset - vDrainBottomWidth / 2;
                    Point[19].Elevation = Point[18].Elevation - vDrainDepth;
                }


                // Point 20 is the far bottom corner, point 46 the bottom centre, and point 21 the
                // far top corner, level with point 18 rather than on the subbase slope.
                Point[20].Offset = Point[19].Offset + vDrainBottomWidth;
                Point[20].Elevation = Point[19].Elevation;

                Point[46].Offset = Point[19].Offset + (vDrainBottomWidth / 2);
                Point[46].Elevation = Point[19].Elevation;

                Point[21].Offset = Point[18].Offset + vDrainTopWidth;
                Point[21].Elevation = Point[18].Elevation;

                // This is one side's horizontal change (half the width difference) per unit of
                // depth, used as run over rise in FindPoint22. Equal top and bottom widths give 0,
                // which is replaced by 0.0001 so the division there stays finite and the side comes
                // out almost vertical.
                dDrainSideSlope = System.Math.Abs((vDrainTopWidth - vDrainBottomWidth) / 2 / (Point[18].Elevation - Point[19].Elevation));
                if (dDrainSideSlope == 0)
                {
                    dDrainSideSlope = 0.0001;
                }

                // FindPoint22 needs points 20, 21, 29 and 41 and dDrainSideSlope. FindPoint42And43
                // needs points 1, 23, 39 and 40 and every edge point. So both run after all of
                // those are set.
                FindPoint22();
                FindPoint42And43();

                // Entry i is the code for point i, so the array must keep exactly PointSize
                // entries, including the padding at 0. Points 42 and 43 share one code, and so do
                // points 44 and 45.
                String[] pointDescription = { "", 	CodesSpecific.Codes.EPSPave1.Code,
                                             "", "", "", "", "", "",

                                             CodesSpecific.Codes.EPSPave2.Code,
                                             MP02,
                                             EPS_Pave3,
                                             MP03,
                                             EPS_Pave4,
                                             MP04,
                                             CodesSpecific.Codes.EPSBase.Code,
                                             MP05,
                                             CodesSpecific.Codes.EPSSubIn.Code,
                                             MP09,
                                             CodesSpecific.Codes.DrainTopOutside.Code,
                                             CodesSpecific.Codes.DrainBottomOutside.Code,
                                             CodesSpecific.Codes.DrainBottomInside.Code,
                                             CodesSpecific.Codes.DrainTopInside.Code,
                                             MP11,
                                             CodesSpecific.Codes.EPSPave1.Code,
                                             "", "", "", "", "", "",
											 CodesSpecific.Codes.EPSPave2.Code,
                                             MP02,
                                             EPS_Pave3,
                                             MP03,
                                             EPS_Pave4,
                                             MP04,
                                             CodesSpecific.Codes.EPSBase.Code,
                                             MP05,
                                             CodesSpecific.Codes.EPSSubIn.Code,
                                             MP06,
                                             MP07,
                                             MP10,
                                             MP08,
                                             MP08,
                                             MP01, MP01,        // MP01
											 CodesSpecific.Codes.DrainBottom.Code
			};
                // Adds points 1–46 in number order and keeps each handle for the link pass. Every
                // point is added, even one a helper could not place.
                for (int i = 1; i < PointSize; i++)
                {
                    corridorPoint[i] = ptColl.Add(Point[i].Offset, Point[i].Elevation, pointDescription[i]);
                }

                // Links go before shapes, since shapes are built from link handles.
                CreateLinks();

                CreateShapes();

            }
        }

        /// <summary>
        /// Adds links 1–56 from LinkPointMap, the four ML links 57–60 for the chosen layers, then
        /// links 61–70. It needs corridorPoint filled and must run before CreateShapes.
        /// </summary>
        private void CreateLinks()
        {
            // Entry i holds the comma-separated codes for link i, split into separate codes when
            // the link is added. Only entries below 57 are read.
            String[] linkDescription = {"", "", "", "", "", "", "",
                                           CodesSpecific.Codes.Pave1.Code, "",
                                           CodesSpecific.Codes.Pave1.Code,
                                           CodesSpecific.Codes.Pave1.Code, "",
                                           CodesSpecific.Codes.Pave2.Code,
                                           CodesSpecific.Codes.Pave2.Code, "",
                                           CodesSpecific.Codes.Pave3.Code,
                                           CodesSpecific.Codes.Pave3.Code, "",
                                           CodesSpecific.Codes.Base.Code,
                                           CodesSpecific.Codes.Base.Code, "",
                                           SB,
                                           SB,
                                           CodesSpecific.Codes.Datum.Code + "," + CodesSpecific.Codes.SubBase.Code,
                                           SB,
                                           CodesSpecific.Codes.Datum.Code + "," + CodesSpecific.Codes.DrainBottom.Code,
                                           CodesSpecific.Codes.SubBase.Code,
                                           CodesSpecific.Codes.Datum.Code + "," + CodesSpecific.Codes.DrainBottom.Code,
                                           CodesSpecific.Codes.Datum.Code + "," + CodesSpecific.Codes.DrainBottom.Code,

                                           CodesSpecific.Codes.Datum.Code + "," + CodesSpecific.Codes.SubBase.Code,
                                           "",CodesSpecific.Codes.Pave1.Code, "",
                                           CodesSpecific.Codes.Pave2.Code,
                                           CodesSpecific.Codes.Pave2.Code, "",
                                           CodesSpecific.Codes.Pave3.Code,
                                           CodesSpecific.Codes.Pave3.Code, "",
                                           Pave4,
                                           Pave4, "",
                                           CodesSpecific.Codes.Base.Code,
                                           CodesSpecific.Codes.Base.Code, "",
                                           SB,
                                           SB,
                                           CodesSpecific.Codes.Datum.Code + "," + CodesSpecific.Codes.SubBase.Code,
                                           "","","","","",

                                           CodesSpecific.Codes.Top.Code + "," + MLT1,
                                           CodesSpecific.Codes.Top.Code + "," + MLT1,
                                           "","","","","",""
                                       };

            for (int i = 1; i < LinkSize; i++)
            {
                // LinkPointMap.Length counts both columns, so halving it gives the 57 rows. Links
                // 57–70 are left to the calls below.
                if (i < (LinkPointMap.Length / 2))
                    corridorLink[i] = ContextCorridorState.Links.Add(corridorPoint[LinkPointMap[i, 0]], corridorPoint[LinkPointMap[i, 1]], linkDescription[i].Split(','));
            }

            // The left side uses links 57 (upper) and 59 (lower), and the right side uses 58 and
            // 60. These numbers must match the ones in LinkNumOfShape13And14.
            CreateMLLink(PaveStatusLeft, 0, corridorPoint[42], 57, 59);
            CreateMLLink(PaveStatusRight, 1, corridorPoint[43], 58, 60);

            CreateExtraLinks();
        }

        /// <summary>
        /// Adds links 61–70 with no code, using row i−61 of PointNumofExtraLinks for link i. These
        /// steps between layers appear in the rings of shapes 13 and 14.
        /// </summary>
        private void CreateExtraLinks()
        {
            //for index 61-70, is for additional links of MP08.
            for (int i = 61; i < LinkSize; i++)
            {
                corridorLink[i] = ContextCorridorState.Links.Add(
                        corridorPoint[PointNumofExtraLinks[i - 61, 0]],
                        corridorPoint[PointNumofExtraLinks[i - 61, 1]],
                        "");
            }
        }

        /// <summary>
        /// The layer that each side's MP08 point fell on, set by FindMP08Point, which leaves it
        /// unchanged when no layer is hit. CreateMLLink and CreateShape13And14 read it.
        /// </summary>
        Status PaveStatusLeft = Status.Pave1;
        Status PaveStatusRight = Status.Pave1;

        /// <summary>
        /// Order matters: value k selects columns 2k and 2k+1 of MLLinkPointNum and a row block in
        /// LinkNumOfShape13And14. PaveLayerNum must therefore equal the number of values, six.
        /// </summary>
        private enum Status
        {
            Pave1, Pave2, Pave3, Pave4, Base, Subbase
        }

        /// <summary>
        /// Splits the hit layer edge at MLPoint. One ML link runs from the edge's upper end and one
        /// from its lower end, both ending at MLPoint. An index of 0 reads the left row and 1 the
        /// right row.
        /// </summary>
        private void CreateMLLink(Status PaveStatus, int index, oCivil.Point MLPoint, int UpLinkNum, int DownLinkNum)
        {
            int UpLinkPointNum = 0;
            int DownLinkPointNum = 0;

            // For example, left Pave2 (1) reads columns 2 and 3, which are points 8 and 9.
            UpLinkPointNum = MLLinkPointNum[index, ((int)PaveStatus * 2)];
            DownLinkPointNum = MLLinkPointNum[index, ((int)PaveStatus * 2 + 1)];      //+1: DownLink

            corridorLink[UpLinkNum] = ContextCorridorState.Links.Add(corridorPoint[UpLinkPointNum], MLPoint, ML);
            corridorLink[DownLinkNum] = ContextCorridorState.Links.Add(corridorPoint[DownLinkPointNum], MLPoint, ML);
        }

        private void FindPoint42And43()
        {
            // Grade magnitudes of the top surface on each side of the axis. With the defaults,
            // point 39 is at (2.75, -0.055) and point 23 at 4.0, so the left grade is 0.055/2.75 =
            // 0.02 and the right is 0.055/1.25 = 0.044.
            double slopeLL = Math.Abs((Point[39].Elevation - Point[1].Elevation) / (Point[39].Offset - Point[1].Offset));
            double slopeLR = Math.Abs((Point[23].Elevation - Point[39].Elevation) / (Point[23].Offset - Point[39].Offset));

            // Left point numbers, read in pairs from index 1: (1,44), (8,9), (10,11), (12,13),
            // (14,15) and (16,17). Each pair is the two ends of one layer's sloped edge, top layer
            // first.
            int[] temporaryPointNumber = { 	0,
                                        1,	// index 1
                                        44,	// index 2
                                        8,	// index 3
                                        9,	// index 4
                                        10,
                                        11,
                                        12,
                                        13,
                                        14,
                                        15,	// index 10
                                        16,	// index 11
                                        17 };// index 12

            // From point 40 the left line runs with vFlip -1 toward the left stack, while the
            // right side below uses +1.
            FindMP08Point(temporaryPointNumber, slopeLL, -1.0, true, ref PaveStatusLeft, ref Point[42]);

            temporaryPointNumber = new int[] {   0,
			                                    23,	// index 1
			                                    45,	// index 2
			                                    30,	// index 3
			                                    31,	// index 4
			                                    32,
			                                    33,
			                                    34,
			                                    35,
			                                    36,
			                                    37,	// index 10
			                                    38,	// index 11
			                                    41 };// index 12

            FindMP08Point(temporaryPointNumber, slopeLR, 1.0, false, ref PaveStatusRight, ref Point[43]);

        }

        /// <summary>
        /// Tests the sloped edges from the top layer down, each as a bounded segment, against a
        /// line from point 40 at Slope in the vFlip direction. A returned Point2d.Origin is treated
        /// as no hit. The first hit sets PaveStatus and MP08Point. If no edge is hit, an error is
        /// recorded and both outputs keep their previous values.
        /// </summary>
        private void FindMP08Point(int[] N,
                double Slope,                    // N-> temporaryPointNumber
                double vFlip, bool bSideLeft,
                ref Status PaveStatus, ref oCivil.PointInMem MP08Point)
        {
            AcGe.Point2d ReturnPoint;

            //[Pave1]
            ReturnPoint = Utility.GetIntersectionOf_Line1_Point2Slope2_WithBounding(Point[N[1]].Offset,	// N[1]: Pave Layer 1 Point
                                                                                    Point[N[1]].Elevation,
                                                                                    Point[N[2]].Offset,		// N[2]: EPS of Pave Layer 1
                                                                                    Point[N[2]].Elevation,
                                                                                    vFlip,
                                                                                    Point[40].Offset,
                                                                                    Point[40].Elevation,
                                                                                    Slope,
                                                                                    Utility.BigDistance);
            // Each nested else tries the next layer down only after the one above it missed.
            if (ReturnPoint != AcGe.Point2d.Origin)
            {
                PaveStatus = Status.Pave1;
            }
            else
            {
                //[Pave2]
                ReturnPoint = Utility.GetIntersectionOf_Line1_Point2Slope2_WithBounding(Point[N[3]].Offset,	// N[3]: Pave Layer 2 Point
                                                                                       Point[N[3]].Elevation,
                                                                                       Point[N[4]].Offset,		// N[4]: EPS of Pave Layer 2
                                                                                       Point[N[4]].Elevation,
                                                                                       vFlip,
                                                                                       Point[40].Offset,
                                                                                       Point[40].Elevation,
                                                                                       Slope,
                                                                                       Utility.BigDistance);
                if (ReturnPoint != AcGe.Point2d.Origin)
                {
                    PaveStatus = Status.Pave2;
                }
                else
                {
                    //[Pave3]
                    ReturnPoint = Utility.GetIntersectionOf_Line1_Point2Slope2_WithBounding(Point[N[5]].Offset,	// N[5]: Pave Layer 3 Point
                                                                                           Point[N[5]].Elevation,
                                                                                           Point[N[6]].Offset,		// N[6]: EPS of Pave Layer 3
                                                                                           Point[N[6]].Elevation,
                                                                                           vFlip,
                                                                                           Point[40].Offset,
                                                                                           Point[40].Elevation,
                                                                                           Slope,
                                                                                           Utility.BigDistance);
                    if (ReturnPoint != AcGe.Point2d.Origin)
                    {
                        PaveStatus = Status.Pave3;
                    }
                    else
                    {
                        //[Pave4]
                        ReturnPoint = Utility.GetIntersectionOf_Line1_Point2Slope2_WithBounding(Point[N[7]].Offset,	// N[7]: Pave Layer 4 Point
                                                                                               Point[N[7]].Elevation,
                                                                                               Point[N[8]].Offset,		// N[8]: EPS of Pave Layer 4
                                                                                               Point[N[8]].Elevation,
                                                                                               vFlip,
                                                                                               Point[40].Offset,
                                                                                               Point[40].Elevation,
                                                                                               Slope,
                                                                                               Utility.BigDistance);
                        if (ReturnPoint != AcGe.Point2d.Origin)
                        {
                            PaveStatus = Status.Pave4;
                        }
                        else
                        {
                            //[Base]
                            ReturnPoint = Utility.GetIntersectionOf_Line1_Point2Slope2_WithBounding(Point[N[9]].Offset,	// N[9]: Base Layer Point
                                                                                                   Point[N[9]].Elevation,
                                                                                                   Point[N[10]].Offset,		// N[10]: EPS of Base Layer
                                                                                                   Point[N[10]].Elevation,
                                                                                                   vFlip,
                                                                                                   Point[40].Offset,
                                                                                                   Point[40].Elevation,
                                                                                                   Slope,
                                                                                                   Utility.BigDistance);
                            if (ReturnPoint != AcGe.Point2d.Origin)
                            {
                                PaveStatus = Status.Base;
                            }
                            else
                            {
                                //[Subbase]
                                ReturnPoint = Utility.GetIntersectionOf_Line1_Point2Slope2_WithBounding(Point[N[11]].Offset,	// N[11]: Subbase Layer Point
                                                                                                       Point[N[11]].Elevation,
                                                                                                       Point[N[12]].Offset,		// N[12]: EPS of Subbase Layer
                                                                                                       Point[N[12]].Elevation,
                                                                                                       vFlip,
                                                                                                       Point[40].Offset,
                                                                                                       Point[40].Elevation,
                                                                                                       Slope,
                                                                                                       Utility.BigDistance);
                                if (ReturnPoint != AcGe.Point2d.Origin)
                                {
                                    PaveStatus = Status.Subbase;
                                }
                                else
                                {
                                    RecordError(
                                            (Autodesk.Civil.Runtime.CorridorError)(int.MinValue + 0x40001),
                                            ResourceLoader.LoadString(3503));
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            // Reached only after a hit, since the miss branch returns before this.
            MP08Point.Offset = ReturnPoint.X;
            MP08Point.Elevation = ReturnPoint.Y;
        }

        /// <summary>
        /// Adds shapes 1–12 from the fixed link lists, then shapes 13 and 14, whose rings depend on
        /// the layers each side's MP08 point hit.
        /// </summary>
        private void CreateShapes()
        {
            String[] shapeDescription = { "",
                                              CodesSpecific.Codes.Pave1.Code,
                                              CodesSpecific.Codes.Pave2.Code,
                                              CodesSpecific.Codes.Pave3.Code,
                                              Pave4,
                                              CodesSpecific.Codes.Base.Code,
                                              CodesSpecific.Codes.SubBase.Code,
                                              MS01,
                                              CodesSpecific.Codes.Pave1.Code,
                                              CodesSpecific.Codes.Pave2.Code,
                                              CodesSpecific.Codes.Pave3.Code,
                                              Pave4,
                                              CodesSpecific.Codes.Base.Code,
                                              MS03,
                                              MS02
                                         };


            ArrayList shapeLinks = new ArrayList();

            // ShapePointMap.Length - 2 is 13, so only rows 1–12 are used here.
            for (int i = 1; i < ShapeSize && i < (ShapePointMap.Length - 2); i++)
            {
                shapeLinks.Clear();

                for (int j = 0; j < ShapePointMap[i].Length; j++)
                {
                    shapeLinks.Add(corridorLink[ShapePointMap[i][j]]);
                }

                // ToArray with typeof(Link) produces the typed array that Shapes.Add takes.
                corridorShape[i] = ContextCorridorState.Shapes.Add((oCivil.Link[])shapeLinks.ToArray(typeof(oCivil.Link)), shapeDescription[i]);
            }


            CreateShape13And14();
        }


        /// <summary>
        /// Row = left Status × 6 + right Status gives shape 13's links, and adding 36 gives shape
        /// 14's, so the 72 rows cover all 6 × 6 pairs twice. For example, left Base (4) with right
        /// Pave2 (1) uses rows 25 and 61.
        /// </summary>
        private void InitLinkNumOfShape13And14()
        {
            LinkNumOfShape13And14 = new int[LinkSize + 1][];

            // Shape 13 rows 0–35 all contain links 53 and 54 (edge to axis) and links 55–58. Each
            // layer deeper on the right adds a pair such as 31,66, and each layer deeper on the
            // left adds a pair such as 61,7.
            LinkNumOfShape13And14[0] = new int[] { 53, 54, 58, 56, 55, 57 };
            LinkNumOfShape13And14[1] = new int[] { 53, 54, 31, 66, 58, 56, 55, 57 };
            LinkNumOfShape13And14[2] = new int[] { 53, 54, 31, 66, 34, 67, 58, 56, 55, 57 };
            LinkNumOfShape13And14[3] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 58, 56, 55, 57 };
            LinkNumOfShape13And14[4] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 58, 56, 55, 57 };
            LinkNumOfShape13And14[5] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 43, 70, 58, 56, 55, 57 };

            LinkNumOfShape13And14[6] = new int[] { 53, 54, 58, 56, 55, 57, 61, 7 };
            LinkNumOfShape13And14[7] = new int[] { 53, 54, 31, 66, 58, 56, 55, 57, 61, 7 };
            LinkNumOfShape13And14[8] = new int[] { 53, 54, 31, 66, 34, 67, 58, 56, 55, 57, 61, 7 };
            LinkNumOfShape13And14[9] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 58, 56, 55, 57, 61, 7 };
            LinkNumOfShape13And14[10] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 58, 56, 55, 57, 61, 7 };
            LinkNumOfShape13And14[11] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 43, 70, 58, 56, 55, 57, 61, 7 };

            LinkNumOfShape13And14[12] = new int[] { 53, 54, 58, 56, 55, 57, 62, 10, 61, 7 };
            LinkNumOfShape13And14[13] = new int[] { 53, 54, 31, 66, 58, 56, 55, 57, 62, 10, 61, 7 };
            LinkNumOfShape13And14[14] = new int[] { 53, 54, 31, 66, 34, 67, 58, 56, 55, 57, 62, 10, 61, 7 };
            LinkNumOfShape13And14[15] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 58, 56, 55, 57, 62, 10, 61, 7 };
            LinkNumOfShape13And14[16] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 58, 56, 55, 57, 62, 10, 61, 7 };
            LinkNumOfShape13And14[17] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 43, 70, 58, 56, 55, 57, 62, 10, 61, 7 };

            LinkNumOfShape13And14[18] = new int[] { 53, 54, 58, 56, 55, 57, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[19] = new int[] { 53, 54, 31, 66, 58, 56, 55, 57, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[20] = new int[] { 53, 54, 31, 66, 34, 67, 58, 56, 55, 57, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[21] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 58, 56, 55, 57, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[22] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 58, 56, 55, 57, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[23] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 43, 70, 58, 56, 55, 57, 63, 13, 62, 10, 61, 7 };

            LinkNumOfShape13And14[24] = new int[] { 53, 54, 58, 56, 55, 57, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[25] = new int[] { 53, 54, 31, 66, 58, 56, 55, 57, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[26] = new int[] { 53, 54, 31, 66, 34, 67, 58, 56, 55, 57, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[27] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 58, 56, 55, 57, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[28] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 58, 56, 55, 57, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[29] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 43, 70, 58, 56, 55, 57, 64, 16, 63, 13, 62, 10, 61, 7 };

            LinkNumOfShape13And14[30] = new int[] { 53, 54, 58, 56, 55, 57, 65, 19, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[31] = new int[] { 53, 54, 31, 66, 58, 56, 55, 57, 65, 19, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[32] = new int[] { 53, 54, 31, 66, 34, 67, 58, 56, 55, 57, 65, 19, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[33] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 58, 56, 55, 57, 65, 19, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[34] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 58, 56, 55, 57, 65, 19, 64, 16, 63, 13, 62, 10, 61, 7 };
            LinkNumOfShape13And14[35] = new int[] { 53, 54, 31, 66, 34, 67, 37, 68, 40, 69, 43, 70, 58, 56, 55, 57, 65, 19, 64, 16, 63, 13, 62, 10, 61, 7 };

            // Shape 14 rows 36–71 contain links 55, 56, 59 and 60 with the lower edges and steps.
            // Each layer deeper on the right drops a pair from the front, and each layer deeper on
            // the left drops a pair near the end.
            LinkNumOfShape13And14[36] = new int[] { 56, 60, 66, 34, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 10, 61, 59, 55 };
            LinkNumOfShape13And14[37] = new int[] { 56, 60, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 10, 61, 59, 55 };
            LinkNumOfShape13And14[38] = new int[] { 56, 60, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 10, 61, 59, 55 };
            LinkNumOfShape13And14[39] = new int[] { 56, 60, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 10, 61, 59, 55 };
            LinkNumOfShape13And14[40] = new int[] { 56, 60, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 10, 61, 59, 55 };
            LinkNumOfShape13And14[41] = new int[] { 56, 60, 24, 22, 65, 19, 64, 16, 63, 13, 62, 10, 61, 59, 55 };

            LinkNumOfShape13And14[42] = new int[] { 56, 60, 66, 34, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 59, 55 };
            LinkNumOfShape13And14[43] = new int[] { 56, 60, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 59, 55 };
            LinkNumOfShape13And14[44] = new int[] { 56, 60, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 59, 55 };
            LinkNumOfShape13And14[45] = new int[] { 56, 60, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 59, 55 };
            LinkNumOfShape13And14[46] = new int[] { 56, 60, 70, 46, 24, 22, 65, 19, 64, 16, 63, 13, 62, 59, 55 };
            LinkNumOfShape13And14[47] = new int[] { 56, 60, 24, 22, 65, 19, 64, 16, 63, 13, 62, 59, 55 };

            LinkNumOfShape13And14[48] = new int[] { 56, 60, 66, 34, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 59, 55 };
            LinkNumOfShape13And14[49] = new int[] { 56, 60, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 59, 55 };
            LinkNumOfShape13And14[50] = new int[] { 56, 60, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 59, 55 };
            LinkNumOfShape13And14[51] = new int[] { 56, 60, 69, 43, 70, 46, 24, 22, 65, 19, 64, 16, 63, 59, 55 };
            LinkNumOfShape13And14[52] = new int[] { 56, 60, 70, 46, 24, 22, 65, 19, 64, 16, 63, 59, 55 };
            LinkNumOfShape13And14[53] = new int[] { 56, 60, 24, 22, 65, 19, 64, 16, 63, 59, 55 };

            LinkNumOfShape13And14[54] = new int[] { 56, 60, 66, 34, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 59, 55 };
            LinkNumOfShape13And14[55] = new int[] { 56, 60, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 59, 55 };
            LinkNumOfShape13And14[56] = new int[] { 56, 60, 68, 40, 69, 43, 70, 46, 24, 22, 65, 19, 64, 59, 55 };
            LinkNumOfShape13And14[57] = new int[] { 56, 60, 69, 43, 70, 46, 24, 22, 65, 19, 64, 59, 55 };
            LinkNumOfShape13And14[58] = new int[] { 56, 60, 70, 46, 24, 22, 65, 19, 64, 59, 55 };
            LinkNumOfShape13And14[59] = new int[] { 56, 60, 24, 22, 65, 19, 64, 59, 55 };

            LinkNumOfShape13And14[60] = new int[] { 56, 60, 66, 34, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 59, 55 };
            LinkNumOfShape13And14[61] = new int[] { 56, 60, 67, 37, 68, 40, 69, 43, 70, 46, 24, 22, 65, 59, 55 };
            LinkNumOfShape13And14[62] = new int[] { 56, 60, 68, 40, 69, 43, 70, 46, 24, 22, 65, 59, 55 };
            LinkNumOfShape13And14[63] = new int[] { 56, 60, 69, 43, 70, 46, 24, 22, 65, 59, 55 };
            LinkNumOfShape13And14[64] = new int[] { 56, 60, 70, 46, 24, 22, 65, 59, 55 };
            LinkNumOfShape13And14[65] = new int[] { 56, 60, 24, 22, 65, 59, 55 };

            LinkNumOfShape13And14[66] = new int[] { 56, 60, 66, 34, 67, 37, 68, 40, 69, 43, 70, 46, 24, 59, 55 };
            LinkNumOfShape13And14[67] = new int[] { 56, 60, 67, 37, 68, 40, 69, 43, 70, 46, 24, 59, 55 };
            LinkNumOfShape13And14[68] = new int[] { 56, 60, 68, 40, 69, 43, 70, 46, 24, 59, 55 };
            LinkNumOfShape13And14[69] = new int[] { 56, 60, 69, 43, 70, 46, 24, 59, 55 };
            LinkNumOfShape13And14[70] = new int[] { 56, 60, 70, 46, 24, 59, 55 };
            LinkNumOfShape13And14[71] = new int[] { 56, 60, 24, 59, 55 };
        }

        /// <summary>
        /// Needs corridorLink filled through 70 and both statuses set. The two selected rows give
        /// the rings, which are coded with entries 13 (MS03) and 14 (MS02).
        /// </summary>
        private void CreateShape13And14()
        {
            String[] shapeDescription = { "",
                                             CodesSpecific.Codes.Pave1.Code,
                                             CodesSpecific.Codes.Pave2.Code,
                                             CodesSpecific.Codes.Pave3.Code,
                                             Pave4,
                                             CodesSpecific.Codes.Base.Code,
                                             CodesSpecific.Codes.SubBase.Code,
                                             MS01,
                                             CodesSpecific.Codes.Pave1.Code,
                                             CodesSpecific.Codes.Pave2.Code,
                                             CodesSpecific.Codes.Pave3.Code,
                                             Pave4,
                                             CodesSpecific.Codes.Base.Code,
                                             MS03,
                                             MS02
                                        };
            ArrayList shapeLinks = new ArrayList();
            ArrayList shapeLinks2 = new ArrayList();

            // Adding 36 moves to the shape 14 block.
            int shape13Row = (int)PaveStatusLeft * PaveLayerNum + (int)PaveStatusRight;
            int shape14Row = (int)PaveStatusLeft * PaveLayerNum + (int)PaveStatusRight + 36;

            for (int i = 0; i < (LinkNumOfShape13And14[shape13Row]).Length; i++)
            {
                shapeLinks.Add(corridorLink[LinkNumOfShape13And14[shape13Row][i]]);
            }

            for (int i = 0; i < (LinkNumOfShape13And14[shape14Row]).Length; i++)
            {
                shapeLinks2.Add(corridorLink[LinkNumOfShape13And14[shape14Row][i]]);
            }

            corridorShape[13] = ContextCorridorState.Shapes.Add((oCivil.Link[])shapeLinks.ToArray(typeof(oCivil.Link)), shapeDescription[13]);
            corridorShape[14] = ContextCorridorState.Shapes.Add((oCivil.Link[])shapeLinks2.ToArray(typeof(oCivil.Link)), shapeDescription[14]);
        }

        /// <summary>
        /// The edge line uses the negated edge slope, and the lane line uses vLaneSlope through
        /// Point2. If no intersection is found, a warning is recorded and Intersection keeps its
        /// earlier coordinates, which the EPS step below still uses.
        /// </summary>
        private void FindIntersectionAndEPSPoint(oCivil.PointInMem Point1, oCivil.PointInMem Point2, double vLayerEdgeSlope, double vLaneSlope, double Extension, double vFlip, ref oCivil.PointInMem Intersection, ref oCivil.PointInMem EPSPoint)
        {
            if (!FindIntersection(Point1, -vLayerEdgeSlope, Point2, vLaneSlope, ref Intersection, vFlip))
            {
                RecordWarning(
                        (Autodesk.Civil.Runtime.CorridorError)(0x40019 + int.MinValue),
                        "");
            }
            // The offset moves Extension in the vFlip direction, and the elevation rises by
            // Extension × lane slope on both sides. With an extension of 0.05 and a lane slope of
            // 0.025, that is +0.05 in offset and +0.00125 in elevation.
            EPSPoint.Offset = Intersection.Offset + vFlip * Extension;
            EPSPoint.Elevation = Intersection.Elevation + Extension * vLaneSlope;
        }

        /// <summary>
        /// Intersects the left subbase edge, which runs from point 16 at slope
        /// -vLayerEdgeSlopeLeft, with the line through point 41 at the left subbase slope. Each
        /// line gets its second point one BigDistance away.
        /// </summary>
        public void FindPoint17()
        {
            AcGe.Point2d A1 = new AcGe.Point2d(Point[16].Offset, Point[16].Elevation);
            AcGe.Point2d A2 = new AcGe.Point2d(Point[16].Offset + Utility.BigDistance, Point[16].Elevation + Utility.BigDistance * -vLayerEdgeSlopeLeft);

            AcGe.Point2d B1 = new AcGe.Point2d(Point[41].Offset, Point[41].Elevation);
            AcGe.Point2d B2 = new AcGe.Point2d(Point[41].Offset - Utility.BigDistance, Point[41].Elevation + Utility.BigDistance * -dSubbaseSlopeLeft);

            AcGe.Line2d da = new AcGe.Line2d(A1, A2);
            AcGe.Line2d db = new AcGe.Line2d(B1, B2);

            // Two Line2d objects are unbounded, so a null result means they don't meet. A warning
            // is then recorded and point 17 keeps its fresh coordinates.
            AcGe.Point2d[] P = da.IntersectWith(db);
            if (P != null)
            {
                Point[17].Offset = P[0].X;
                Point[17].Elevation = P[0].Y;
            }
            else
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40019),
                    ResourceLoader.LoadString(3500));
            }
        }

        /// <summary>
        /// Draws the drain's far side from point 21, rising 1/dDrainSideSlope per unit of offset
        /// (for example 1/0.375 ≈ 2.67), and intersects it with a line from point 29 toward the
        /// drain. A miss on either path records a warning and leaves point 22 as it was.
        /// </summary>
        public void FindPoint22()
        {
            AcGe.Point2d A1 = new AcGe.Point2d(Point[21].Offset, Point[21].Elevation);
            AcGe.Point2d A2 = new AcGe.Point2d(Point[21].Offset + Utility.BigDistance, Point[21].Elevation + Utility.BigDistance / dDrainSideSlope);

            AcGe.Point2d B1 = new AcGe.Point2d(Point[29].Offset, Point[29].Elevation);
            AcGe.Point2d B2 = new AcGe.Point2d(Point[29].Offset - Utility.BigDistance, Point[41].Elevation + Utility.BigDistance * dSubbaseSlopeRight);

            AcGe.Line2d da = new AcGe.Line2d(A1, A2);
            AcGe.Line2d db = new AcGe.Line2d(B1, B2);

            AcGe.Point2d[] P = da.IntersectWith(db);

            if (P != null)
            {
                // The side line rises to the right of point 21, so a hit below point 21's
                // elevation lies on its backward extension. In that case point 22 is taken where
                // segment 21–20 meets the right subbase line through point 29.
                if (P[0].Y < Point[21].Elevation)
                {
                    AcGe.Point2d ReturnPoint = Utility.GetIntersectionOf_Line1_Point2Slope2_WithBounding(Point[21].Offset,
                                                                                                        Point[21].Elevation,
                                                                                                        Point[20].Offset,
                                                                                                        Point[20].Elevation,
                                                                                                        -1.0,
                                                                                                        Point[29].Offset,
                                                                                                        Point[29].Elevation,
                                                                                                        dSubbaseSlopeRight,
                                                                                                        Utility.BigDistance);
                    if (ReturnPoint != AcGe.Point2d.Origin)
                    {
                        Point[22].Offset = ReturnPoint.X;
                        Point[22].Elevation = ReturnPoint.Y;
                    }

                    else
                    {
                        RecordWarning(
                            (Runtime.CorridorError)(int.MinValue + 0x40019),
                            ResourceLoader.LoadString(3501));
                    }
                }
                else
                {
                    // Otherwise the hit is at or above point 21, on the drain's side line.
                    Point[22].Offset = P[0].X;
                    Point[22].Elevation = P[0].Y;
                }
            }
            else
            {
                RecordWarning(
                    (Runtime.CorridorError)(int.MinValue + 0x40019),
                    ResourceLoader.LoadString(3501));
            }

        }

        /// <summary>
        /// Wraps the unbounded intersection helper. It returns false and leaves Intersection
        /// unchanged when the helper returns Point2d.Origin.
        /// </summary>
        public bool FindIntersection(oCivil.PointInMem Point1, double Slope1, oCivil.PointInMem Point2, double Slope2, ref oCivil.PointInMem Intersection, double vFlip)
        {
            AcGe.Point2d ReturnPoint = Utility.GetIntersectionOf_Point1Slope1_Point2Slope2_WithNoBounding(Point1.Offset,
                                                                                                           Point1.Elevation,
                                                                                                           Slope1,
                                                                                                           vFlip,
                                                                                                           Point2.Offset,
                                                                                                           Point2.Elevation,
                                                                                                           Slope2,
                                                                                                           Utility.BigDistance);
            if (ReturnPoint != AcGe.Point2d.Origin)
            {
                Intersection.Offset = ReturnPoint.X;
                Intersection.Elevation = ReturnPoint.Y;
                return true;
            }
            return false;	//Error, no intersection.
        }

        /// <summary>
        /// Keeps the offset and lowers the elevation by depth, so a zero depth gives a coincident
        /// point.
        /// </summary>
        public void ComputeLowerPoint(oCivil.PointInMem UpperPoint, ref oCivil.PointInMem LowerPoint, double depth)
        {
            LowerPoint.Offset = UpperPoint.Offset;
            LowerPoint.Elevation = UpperPoint.Elevation - depth;
        }

        /// <summary>
        /// Registers the three target names that DrawImplement reads. They must match the strings
        /// passed to offsetTargets.Value and elevTargets.Value exactly, with one offset target and
        /// two elevation targets.
        /// </summary>
        public override void GetLogicalNames()
        {
            // Call parent's method
            base.GetLogicalNames();

            // Add our parameters
            Runtime.ParamLongCollection paramColl = ContextCorridorState.ParamsLong;
            Runtime.ParamLong param1 = paramColl.Add("Ditch Axis Position", (int)Runtime.ParamLogicalNameType.OffsetTarget);
            param1.DisplayName = "3048";
            param1 = paramColl.Add("Median Ditch Depth", (int)Runtime.ParamLogicalNameType.ElevationTarget);
            param1.DisplayName = "3049";
            param1 = paramColl.Add("Median Drain Depth", (int)Runtime.ParamLogicalNameType.ElevationTarget);
            param1.DisplayName = "3050";
        }
    }
}
