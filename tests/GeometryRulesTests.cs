/*
 * Checks geometry from the subassembly code. It covers the CutFillCSY cross-section drawn through
 * SubassemblyTests.Draw, and the path, intersection, saw-tooth and slope-intersection helpers run
 * on small figures whose answers can be worked out by hand. Section flattens a drawn state into
 * [offset, elevation] pairs in drawing order. CircularArc2dCenter fits a circle through three of
 * those pairs, so the other arc points can be measured against its radius.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using C3DCzechSubassembly;
using Xunit;
using WPoint = System.Windows.Point;

namespace Tests
{
    /// <summary>CutFillCSY's layout and the project's geometry rules it rests on.</summary>
    public class GeometryRulesTests
    {
        private static double[][] Section(string side, string rounding) =>
            SubassemblyTests.Draw("CutFillCSY", "Side=" + side, "RoundingOption=" + rounding)
                .Points.Select(p => new[] { p.Offset, p.Elevation }).ToArray();

        [Fact]
        public void CutFillLayoutRoundsOnOneCircleAndMirrorsForTheLeftSide()
        {
            // RoundingOption: 0 = Non, 1 = Circular (the enum in CutFillCSY).
            var right = Section("0", "1");
            // The rising guide: (0,0), then the rounding arc from (5,5) to (7,6).
            var arc = right.Skip(1).TakeWhile(p => p[1] > 0).ToArray();
            Assert.True(arc.Length >= 3);
            Assert.Equal(new[] { 5.0, 5.0 }, arc.First());
            Assert.Equal(7.0, arc.Last()[0], 9);
            // The circle through the first three arc points is the reference, so fewer than three
            // would make the indexing throw. Every arc point, those three included, must lie on it
            // to six places: one circle, not several.
            var center = new CircularArc2dCenter(arc[0], arc[1], arc[2]);
            Assert.All(arc, p => Assert.Equal(center.Radius, center.DistanceTo(p), 6));

            var leftStraight = Section("1", "0");
            var rightStraight = Section("0", "0");
            // Without rounding, the right side is two guides from the origin, one rising to (6,6)
            // and one falling to (6,-6), compared exactly.
            Assert.Equal(new[] { 0.0, 0.0, 5.0, 5.0, 6.0, 6.0, 0.0, 0.0, 5.0, -5.0, 6.0, -6.0 }, rightStraight.SelectMany(p => p));
            Assert.Equal(rightStraight.Select(p => new[] { -p[0], p[1] }), leftStraight);
        }

        /// <summary>
        /// Circumcentre of three points. For (0,0), (2,0), (0,2): d = 8, x = 8/8 = 1, y = 8/8 = 1,
        /// radius sqrt 2.
        /// </summary>
        private class CircularArc2dCenter
        {
            private readonly double x, y;
            public readonly double Radius;
            public CircularArc2dCenter(double[] a, double[] b, double[] c)
            {
                double d = 2 * (a[0] * (b[1] - c[1]) + b[0] * (c[1] - a[1]) + c[0] * (a[1] - b[1]));
                double a2 = a[0] * a[0] + a[1] * a[1], b2 = b[0] * b[0] + b[1] * b[1], c2 = c[0] * c[0] + c[1] * c[1];
                x = (a2 * (b[1] - c[1]) + b2 * (c[1] - a[1]) + c2 * (a[1] - b[1])) / d;
                y = (a2 * (c[0] - b[0]) + b2 * (a[0] - c[0]) + c2 * (b[0] - a[0])) / d;
                Radius = DistanceTo(a);
            }
            public double DistanceTo(double[] p) => Math.Sqrt((p[0] - x) * (p[0] - x) + (p[1] - y) * (p[1] - y));
        }

        [Fact]
        public void OffsetPathMeetsAtTheCornerOfTheExtendedOffsets()
        {
            var path = new SubassemblyPath();
            path.Add(0, 0);
            path.Add(10, 0);
            path.Add(10, 10);
            // The path turns left at (10,0). Offset 1 to its left gives the lines y = 1 and x = 9,
            // and the corner is where they meet, (9,1), with no extra vertex.
            var offset = path.GetOffsetPath(1);
            Assert.Equal(3, offset.VertexCount);
            Assert.Equal(new WPoint(0, 1), offset.VertexAt(0));
            Assert.Equal(9, offset.VertexAt(1).X, 9);
            Assert.Equal(1, offset.VertexAt(1).Y, 9);
            Assert.Equal(new WPoint(9, 10), offset.VertexAt(2));
        }

        [Fact]
        public void SplitAtAPointOnAnEdgeKeepsBothEndsAndJoinsTheHalvesThere()
        {
            var path = new SubassemblyPath();
            path.Add(0, 0);
            path.Add(10, 0);
            path.Add(10, 10);
            // Parameter 0.5 on the edge from vertex 1, (10,0), to vertex 2 gives (10,5), which
            // ends the first half and starts the second.
            path.SplitByPointOnEdge(new PointOnEdge { VertexIndex = 1, Parameter = 0.5 }, out var before, out var after);
            Assert.Equal(new[] { new WPoint(0, 0), new WPoint(10, 0), new WPoint(10, 5) }, before.GetPointCollection());
            Assert.Equal(new[] { new WPoint(10, 5), new WPoint(10, 10) }, after.GetPointCollection());
        }

        [Fact]
        public void RoundingPathRunsOnTheArcTangentToBothSides()
        {
            // The arc tangent to y = 0 at (0,0) and to x = 10 at (10,10) has centre (0,10) and
            // radius 10; all five vertices are checked against it.
            var path = SubassemblyPath.CreateRoundingPath(new WPoint(0, 0), new WPoint(10, 0), new WPoint(10, 10), 5);
            Assert.Equal(5, path.VertexCount);
            Assert.Equal(0, path.VertexAt(0).X, 9);
            Assert.Equal(10, path.VertexAt(4).Y, 9);
            for (int i = 0; i < 5; i++)
                Assert.Equal(10, (path.VertexAt(i) - new WPoint(0, 10)).Length, 9);
        }

        [Fact]
        public void AlgorithmIntersectTakesTheFirstCrossingInPolylineOrderAndThrowsWhenNone()
        {
            var polyline = new Point2dCollection();
            foreach (var p in new[] { new Point2d(0, 10), new Point2d(10, 10), new Point2d(10, 0), new Point2d(0, 0) })
                polyline.Add(p);
            // The segment x = 5 crosses the top edge at (5,10) and the bottom edge at (5,0). Only
            // the top crossing, first in vertex order, is returned.
            var hit = Algorithm.Intersect(new LineSegment2d(new Point2d(5, -5), new Point2d(5, 20)), polyline);
            Assert.Equal(new Point2d(5, 10), hit.Single());
            // The ray overload returns one point and throws on a miss, while the segment overload
            // returns an empty collection.
            Assert.Equal(new Point2d(10, 5), Algorithm.Intersect(new Ray2d(new Point2d(20, 5), new Vector2d(-1, 0)), polyline));
            Assert.Empty(Algorithm.Intersect(new LineSegment2d(new Point2d(20, -5), new Point2d(20, 20)), polyline));
            Assert.Throws<SubassemblyException>(() => Algorithm.Intersect(new Ray2d(new Point2d(20, 5), new Vector2d(1, 0)), polyline));
        }

        [Fact]
        public void SawToothIsAboveComparesWithTheSegmentUnderXAndThrowsOutsideItsRange()
        {
            var lines = new SawToothLines();
            lines.Add(0, 0);
            lines.Add(10, 10);
            // Between 0 and 10 the line is y = x. At x = 5, elevation 6 is above and 5, on the
            // line, is not. At x = 10, the last vertex, the x already counts as out of range.
            Assert.True(lines.IsAbove(5, 6));
            Assert.False(lines.IsAbove(5, 5));
            Assert.Throws<SubassemblyException>(() => lines.IsAbove(10, 20));
            Assert.Throws<SubassemblyException>(() => lines.IsAbove(-1, 20));
        }

        [Fact]
        public void SlopeIntersectionIsTheOriginWhenTheCrossingLiesOutsideTheSegments()
        {
            // y = 0 through (0,0) and slope -1 through (4,4) meet at (8,0). With the last argument
            // 10 that point is returned; with 5, Point2d.Origin comes back instead.
            var inside = Utility.GetIntersectionOf_Point1Slope1_Point2Slope2(0, 0, 0, 1, 4, 4, -1, 1, 10);
            Assert.Equal(8, inside.X, 9);
            Assert.Equal(0, inside.Y, 9);
            Assert.Equal(Point2d.Origin, Utility.GetIntersectionOf_Point1Slope1_Point2Slope2(0, 0, 0, 1, 4, 4, -1, 1, 5));
        }
    }
}
