/*
 * Checks drawing in design mode. Most tests draw a subassembly through SubassemblyTests.Draw with
 * option strings, and Design puts the design mode, station 150 and elevation 100 ahead of each
 * test's own options; the test then reads coded points, double outputs and recorded errors from
 * the returned CorridorState. The other tests call SuperelevationClass.getSlope on alignments
 * built with right outside lane cross slopes, the wideningTable loaded from WideningTable.xml
 * beside the test assembly, and Utility.CalcAlignmentOffsetToThisAlignment against a database made
 * the working one. The test that moves the XML file away puts it back in a finally block, because
 * later loads need the file in place.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Runtime;
using C3DCzechSubassembly;
using Xunit;

namespace Tests
{
    /// <summary>Design mode: the subassemblies against an alignment, its curves, superelevation and targets.</summary>
    public class DesignTests
    {
        private static CorridorState Design(string name, params string[] options) =>
            SubassemblyTests.Draw(name, new[] { "Mode=Design", "Station=150", "Elevation=100" }.Concat(options).ToArray());

        /// <summary>
        /// Reads through the collection's indexer, so a name the subassembly never set throws
        /// ArgumentException rather than giving zero.
        /// </summary>
        private static double Output(CorridorState cs, string name) => cs.ParamsDouble.Value(name);

        [Fact]
        public void DividedLaneIsWidenedOnAnArcAndFollowsTheOutsideElevationTarget()
        {
            // Outside travel lane 3.5 m on a 100 m radius: the table gives 0.50.
            var widened = Design("DividedLaneOutsideSuperCSY", "Arc=100:200:100");
            // The expected ETW offset is 7.75 plus the 0.50 from the table, which is 8.25.
            Assert.Equal(7.75 + 0.5, SubassemblyTests.PointCoded(widened, "ETW").Offset, 9);

            var targeted = Design("DividedLaneOutsideSuperCSY", "Width=8", "Target.Outside Elevation=99.8");
            // The outside elevation target is 0.2 below the Elevation of 100, over a width of 8,
            // so the lane slope is −0.2 / 8 = −0.025. The ETW point's elevation is checked as that
            // −0.2 drop, not as 99.8.
            Assert.Equal((99.8 - 100) / 8, Output(targeted, "Lane Slope"), 9);
            Assert.Equal(-0.2, SubassemblyTests.PointCoded(targeted, "ETW").Elevation, 9);
        }

        [Fact]
        public void UndividedLaneWidthsFollowTheLeftAndRightWidthTargets()
        {
            var cs = Design("UndividedLaneOutsideSuperCSY", "Target.Left Width=-5", "Target.Right Width=6");
            // Sorting the offsets puts the left edge, the negative one, first, whatever order the
            // two ETW points were added in.
            var etw = cs.Points.Where(p => p.Codes.Contains("ETW")).Select(p => p.Offset).OrderBy(o => o).ToArray();
            Assert.Equal(new[] { -5.0, 6.0 }, etw);
            Assert.Empty(cs.Errors);
        }

        [Fact]
        public void MedianDitchFollowsItsDepthTargetAndEndsAtTheMarkedPoint()
        {
            var ditch = Design("MedianCSY", "Target.Ditch Axis Position=2", "Target.Median Ditch Depth=99.8");
            var axis = SubassemblyTests.PointCoded(ditch, "MP06");
            Assert.Equal(2, axis.Offset, 9);
            // The axis point is expected 0.2 below: the target 99.8 less the Elevation of 100, as
            // with ETW above.
            Assert.Equal(99.8 - 100, axis.Elevation, 9);

            var marked = Design("MedianCSY", "MarkedPointName=edge", "Point.EDGE=150:6");
            // Exactly two EPS_Pave1 points are expected, at offsets 0 and 6, in the order they
            // were added.
            Assert.Equal(new[] { 0.0, 6.0 }, marked.Points.Where(p => p.Codes.Contains("EPS_Pave1")).Select(p => p.Offset));
            Assert.Empty(marked.Errors);
        }

        [Fact]
        public void MedianLaneSlopesComeFromSuperelevationAndOtherwiseFromTheLaneInputs()
        {
            // The left EPS_Pave2 point lies the extension out from MP01 along the lane slope.
            double LeftLaneSlope(CorridorState cs)
            {
                // First takes the earliest added EPS_Pave2 and MP01 points, and the test relies on
                // these being the left ones named in the comment above.
                var eps = cs.Points.First(p => p.Codes.Contains("EPS_Pave2"));
                var corner = cs.Points.First(p => p.Codes.Contains("MP01"));
                return (eps.Elevation - corner.Elevation) / (eps.Offset - corner.Offset);
            }
            // Drawn without Design, the lane inputs give 0.025; with the superelevation option the
            // same two points give 0.04.
            Assert.Equal(0.025, LeftLaneSlope(SubassemblyTests.Draw("MedianCSY")), 9);
            Assert.Equal(0.04, LeftLaneSlope(Design("MedianCSY", "SE=0:StartNormalCrownTangent:0.04:0.04")), 9);
        }

        private static Alignment WithCriticalStations(params (double station, SECriticalStationType type, double slope)[] stations)
        {
            // Each critical station sets only the right outside lane cross slope, which
            // AssertSlopes' right-side getSlope queries must be reading.
            var alignment = new Alignment(0, 1000, new double[0][]);
            foreach (var (station, type, slope) in stations)
            {
                var critical = new SuperelevationCriticalStation(station, type);
                critical.CrossSlopes[SuperelevationCrossSegmentType.RightOutLaneCrossSlope] = slope;
                alignment.SuperelevationCriticalStations.Add(critical);
            }
            return alignment;
        }

        private static void AssertSlopes(Alignment alignment, params (double station, double lane, double subbase)[] expected)
        {
            foreach (var (station, lane, subbase) in expected)
            {
                // Both outputs are reset for every station. The subbase starts at −0.03, the same
                // value that is passed as the argument before them.
                double laneSlope = 0, subbaseSlope = -0.03;
                new SuperelevationClass().getSlope(alignment, station, AlignmentSide.Right, -0.03, ref laneSlope, ref subbaseSlope);
                Assert.Equal(lane, laneSlope, 9);
                Assert.Equal(subbase, subbaseSlope, 9);
            }
        }

        [Fact]
        public void SuperelevationRampsTheSubbaseSlopeOverTenStationsAroundTheEndOfNormalCrown()
        {
            // Lane slopes blend in a straight line between neighbouring critical stations. At 80,
            // four fifths of the way from −0.025 to 0, the slope is −0.005. At 105, one tenth of
            // the way from 0 to −0.025, it is −0.0025. The subbase is −0.015 at 95 and 105, five
            // stations either side of the end of normal crown, and −0.03 at 80 and 120.
            AssertSlopes(WithCriticalStations((0.0, SECriticalStationType.StartNormalCrownTangent, -0.025),
                (100.0, SECriticalStationType.EndNormalCrownTangent, 0.0), (150.0, SECriticalStationType.StartDevelopSuperelevation, -0.025)),
                (80.0, -0.005, -0.03), (95.0, -0.00125, -0.015), (105.0, -0.0025, -0.015), (120.0, -0.01, -0.03));
        }

        [Fact]
        public void SuperelevationRampsWithNoStationBesideTheEndOfNormalCrownAndWithStationsSharingAStation()
        {
            // With no critical station before the end of normal crown, 95 gets lane slope 0. With
            // none after it, 105 gets 0. A start of transition at the same station as the end of
            // normal crown leaves 95 at −0.00125, as in the previous test.
            AssertSlopes(WithCriticalStations((100.0, SECriticalStationType.EndNormalCrownTangent, 0.0),
                (150.0, SECriticalStationType.StartDevelopSuperelevation, -0.025)), (95.0, 0.0, -0.015));
            AssertSlopes(WithCriticalStations((0.0, SECriticalStationType.StartNormalCrownTangent, -0.025),
                (100.0, SECriticalStationType.EndNormalCrownTangent, 0.0)), (105.0, 0.0, -0.015));
            AssertSlopes(WithCriticalStations((0.0, SECriticalStationType.StartNormalCrownTangent, -0.025),
                (100.0, SECriticalStationType.StartTransition, 0.0), (100.0, SECriticalStationType.EndNormalCrownTangent, 0.0),
                (150.0, SECriticalStationType.StartDevelopSuperelevation, -0.025)), (95.0, -0.00125, -0.015));
        }

        [Fact]
        public void WideningIsTheFirstWidthAndRadiusNotBelowTheQueryScaled()
        {
            var table = new wideningTable();
            // The table must load before set and getWideningWidth. A 3.25 width on a 120 radius
            // gives 0.25, which the third argument scales to 0.2.
            Assert.True(table.initTableFromXmlFile());
            table.set(3.25, 120, 0.8);
            Assert.Equal(0.25 * 0.8, table.getWideningWidth(), 9);
            table.set(4.0, 120, 1);
            // A width of 4.0 here, and a radius of 300 below, each give a widening of 0 rather
            // than an error.
            Assert.Equal(0, table.getWideningWidth());
            table.set(3.75, 300, 1);
            Assert.Equal(0, table.getWideningWidth());
        }

        [Fact]
        public void WideningTableThatFailsToLoadIsReadAgainOnTheNextCall()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(wideningTable).Assembly.Location), "WideningTable.xml");
            // The rename leaves the file missing for the next two loads. The finally block moves
            // it back even when an assertion fails, which later loads of the table depend on.
            File.Move(file, file + ".away");
            try
            {
                Assert.False(new wideningTable().initTableFromXmlFile());
                // A second new table also fails, and a later one succeeds, so a failed load is
                // tried again rather than remembered.
                Assert.False(new wideningTable().initTableFromXmlFile());
            }
            finally
            {
                File.Move(file + ".away", file);
            }
            Assert.True(new wideningTable().initTableFromXmlFile());
        }

        [Fact]
        public void OffsetTargetOnTheLeftIsFoundAsANegativeOffset()
        {
            var db = new Database();
            // The alignment is added to a fresh database made the working one, since the stubs
            // open objects by ObjectId through HostApplicationServices.WorkingDatabase, as the
            // surface opening in CorridorState does.
            HostApplicationServices.WorkingDatabase = db;
            ObjectId alignmentId = db.Add(new Alignment(0, 1000, new double[0][]));
            var target = new WidthOffsetTarget(-4);
            double offset = 0, x = 0, y = 0;
            // A target 4 to the left comes back as offset −4, because offsets on the left side are
            // negative.
            Assert.True(Utility.CalcAlignmentOffsetToThisAlignment(alignmentId, 150, ref target, AlignmentSide.Left, ref offset, ref x, ref y));
            Assert.Equal(-4, offset, 9);
        }
    }
}
