/*
 * Runs CutFillCSY and UnpavedShoulderCSY in design mode against ground given as offset:elevation
 * pairs, and calls the surface helpers directly. Design puts station 150 and attachment elevation
 * 100 ahead of each test's own options. GroundState builds a fresh database, alignment and surface
 * from a flat list of numbers. Point elevations are relative to the attachment, while targets and
 * output parameters are absolute.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Runtime;
using C3DCzechSubassembly;
using Xunit;
using Ground = System.Collections.Generic.KeyValuePair<double, double>;

namespace Tests
{
    /// <summary>Design mode against the existing ground: CutFillCSY and UnpavedShoulderCSY daylight.</summary>
    public class GroundTests
    {
        private static CorridorState Design(string name, params string[] options) =>
            SubassemblyTests.Draw(name, new[] { "Mode=Design", "Station=150", "Elevation=100" }.Concat(options).ToArray());

        [Fact]
        public void CutFillCutsADitchIntoHigherGroundAndFillsDownToLowerGround()
        {
            // Ground rising 1 in 10 outward from 101 at the hinge: cut.
            var cut = Design("CutFillCSY", "Ground=-100:91,0:101,100:111");
            Assert.Contains(cut.Points, p => p.Codes.Contains("Ditch_Bottom") && p.Codes.Contains("Daylight_Cut"));
            Assert.DoesNotContain(cut.Points, p => p.Codes.Contains("Daylight_Fill"));
            double offset = cut.ParamsDouble.Value("Daylight Offset"), elevation = cut.ParamsDouble.Value("Daylight Elevation");
            // The daylight point lies on the ground line, so an output offset of 20 would need
            // elevation 103.
            Assert.Equal(101 + offset / 10, elevation, 6);
            // On the left, attached at offset -5: the output is absolute, the point relative to the attachment.
            var left = Design("CutFillCSY", "Offset=-5", "Side=1", "Ground=-100:111,0:101,100:91");
            Assert.Equal(-5 + SubassemblyTests.PointCoded(left, "Daylight").Offset, left.ParamsDouble.Value("Daylight Offset"), 9);

            // Flat ground at 97 lies below the attachment at 100, so the side fills and daylights
            // at 97.
            var fill = Design("CutFillCSY", "Ground=-100:97,100:97");
            Assert.Contains(fill.Points, p => p.Codes.Contains("Daylight_Fill"));
            Assert.DoesNotContain(fill.Points, p => p.Codes.Contains("Daylight_Cut"));
            Assert.Equal(97, fill.ParamsDouble.Value("Daylight Elevation"), 6);
        }

        [Fact]
        public void CutFillDitchBottomFollowsTheDitchDepthTarget()
        {
            var cs = Design("CutFillCSY", "Ground=-100:102,100:102", "Target.Ditch Depth=99", "TopsoilDepth=0");
            // The absolute target 99 becomes -1 relative to the attachment elevation 100.
            Assert.Equal(99 - 100, SubassemblyTests.PointCoded(cs, "Ditch_Bottom").Elevation, 9);
        }

        [Fact]
        public void CutFillWhoseSlopesMissTheGroundEndsAtTheLastSlopePoint()
        {
            // With ground far below the slopes, the miss is recorded as an error rather than
            // thrown, and the fill point is still drawn.
            var cs = Design("CutFillCSY", "Ground=-1000:-100,1000:-100");
            Assert.Contains(cs.Errors, e => e.Message == "The fill slopes do not meet the daylight surface; the last slope point is used.");
            Assert.Equal(-106, SubassemblyTests.PointCoded(cs, "Daylight_Fill").Elevation, 9);
        }

        [Fact]
        public void CutFillRecordsItsErrorWhenNoDaylightSurfaceIsMapped()
        {
            // Without a Ground option no surface is mapped, so one error is recorded and nothing
            // is drawn.
            var cs = Design("CutFillCSY");
            var error = Assert.Single(cs.Errors);
            Assert.Equal(CorridorError.InvalidProfileDesignElevationTargetId, error.Error);
            Assert.Empty(cs.Points);
        }

        /// <summary>
        /// Rise over run of the one link coded Daylight, from its first point to its second; Single
        /// throws unless exactly one such link exists.
        /// </summary>
        private static double DaylightSlope(CorridorState cs)
        {
            var link = cs.Links.Single(l => l.Codes.Contains("Daylight"));
            return (link.Points[1].Elevation - link.Points[0].Elevation) / (link.Points[1].Offset - link.Points[0].Offset);
        }

        [Fact]
        public void UnpavedShoulderTakesTheCutOrFillSlopeFromTheGroundAndWidensOnHighFill()
        {
            // Ground at 101 means cut. -0.3333 is checked to six places, so the slope is that
            // value and not one third.
            Assert.Equal(-0.3333, DaylightSlope(Design("UnpavedShoulderCSY", "Ground=-100:101,100:101")), 6);
            var fill = Design("UnpavedShoulderCSY", "Ground=-100:97,100:97");
            Assert.Equal(-0.4, DaylightSlope(fill), 6);
            // Fill down to 97 is not high enough to widen, so USP12 stays at 0.75.
            Assert.Equal(0.75, SubassemblyTests.PointCoded(fill, "USP12").Offset, 9);
            // More than MinimumHeightOfHighFill (4) down to the ground along the fill slope: the wider shoulder.
            Assert.Equal(1.25, SubassemblyTests.PointCoded(Design("UnpavedShoulderCSY", "Ground=-100:94,100:94"), "USP12").Offset, 9);
            // Ground falling away faster than the fill slope: no height to measure, so no widening.
            var away = Design("UnpavedShoulderCSY", "Ground=-100:99,0:99,100:0");
            Assert.Empty(away.Errors);
            Assert.Equal(0.75, SubassemblyTests.PointCoded(away, "USP12").Offset, 9);
        }

        /// <summary>
        /// Pairs section[2i], section[2i+1] become ground points, and with an odd count the last
        /// number is dropped. The new database is made the working one before anything is added,
        /// and the returned state is also the active document's.
        /// </summary>
        private static CorridorState GroundState(out ObjectId surfaceId, out Surface surface, params double[] section)
        {
            var db = new Database();
            HostApplicationServices.WorkingDatabase = db;
            var cs = new CorridorState { Mode = CorridorMode.Design, CurrentStation = 150, CurrentElevation = 100 };
            CivilApplication.ActiveDocument.CorridorState = cs;
            cs.CurrentAlignmentId = db.Add(new Alignment(0, 1000, new double[0][]));
            surface = new Surface(Enumerable.Range(0, section.Length / 2).Select(i => new Ground(section[2 * i], section[2 * i + 1])));
            surfaceId = db.Add(surface);
            return cs;
        }

        [Fact]
        public void SampleSurfaceFuzzyClampsToTheEdgesOfTheSurface()
        {
            var cs = GroundState(out var surfaceId, out _, -50, 95, 0, 100, 60, 106);
            var sampled = Utility.SampleSurfaceFuzzy(cs, surfaceId, cs.CurrentAlignmentId, 150, -300, 300);
            // Sampling asks for -300 to 300, past the surface's -50 to 60, so the ends are clamped
            // to at most 0.2 inside its edges.
            Assert.InRange(sampled[0].X, -50, -49.8);
            Assert.InRange(sampled[sampled.Count - 1].X, 59.8, 60);
            Assert.Contains(new Autodesk.AutoCAD.Geometry.Point2d(0, 100), sampled);
            // The first sample lies on the edge from (-50,95) to (0,100): at X = -49.9 it would be
            // 95 + 5 * 0.1 / 50 = 95.01.
            Assert.Equal(95 + 5 * (sampled[0].X + 50) / 50, sampled[0].Y, 9);
        }

        [Fact]
        public void HasIntersectionRejectsAHitBeyondTheEndOfTheSegment()
        {
            // The ground rises 1 in 1 and crosses the attachment elevation 3 outward.
            var cs = GroundState(out _, out var surface, -100, -3, 100, 197);
            var hit = new System.Windows.Point();
            Assert.True(surface.HasIntersection(cs, new System.Windows.Point(0, 0), new System.Windows.Point(5, 0), ref hit));
            Assert.Equal(3, hit.X, 9);
            Assert.Equal(0, hit.Y, 9);
            // A segment ending at offset 2 stops short of the crossing at 3, so there is no hit.
            Assert.False(surface.HasIntersection(cs, new System.Windows.Point(0, 0), new System.Windows.Point(2, 0), ref hit));
        }
    }
}
