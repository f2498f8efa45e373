/*
 * Finds where rays, segments or other polylines meet a 2D polyline stored as a point collection.
 * Each pair of neighbouring points is treated as one segment, and the search stops at the first
 * segment that gives a hit. Other helpers build lines from a point, a slope and a horizontal sign,
 * and FuzzyEqual compares doubles within a fixed tolerance.
 */
using System;

#region

using Autodesk.AutoCAD.Geometry;

#endregion

namespace C3DCzechSubassembly
{
    public class SACode
    {
        public int Index;
        public string LocalizedCode;
        public string Code;
        public string Description;
    }

    public class Algorithm
    {
        /// <summary>
        /// Returns the first hit in point order, not the nearest one. With fewer than two points no
        /// segment is tested, so it throws.
        /// </summary>
        public static Point2d Intersect(Ray2d r, Point2dCollection points)
        {
            for (var n = 0; n < points.Count - 1; n++)
            {
                var p = new LineSegment2d(points[n], points[n + 1]);
                var r2 = r.IntersectWith(p);
                if (r2 != null && r2.Length > 0)
                {
                    return r2[0];
                }
            }

            // Thrown only when no segment of the collection is hit.
            throw new SubassemblyException((Autodesk.Civil.Runtime.CorridorError)unchecked((int)0x80040019),
                "No intersection found");

        }

        /// <summary>
        /// Returns every hit found on the first segment that is hit, or an empty array when none
        /// is.
        /// </summary>
        public static Point2d[] Intersect(LineSegment2d ls, Point2dCollection points)
        {
            for (var n = 0; n < points.Count - 1; n++)
            {
                var p = new LineSegment2d(points[n], points[n + 1]);
                var r = ls.IntersectWith(p);
                if (r != null && r.Length > 0) return r;

            }

            return new Point2d[0];
        }


        /// <summary>
        /// Walks the source segments in order and returns the hits of the first one that meets the
        /// target.
        /// </summary>
        public static Point2d[] Intersect(Point2dCollection source, Point2dCollection target)
        {
            for (var n = 0; n < source.Count - 1; n++)
            {
                var p = new LineSegment2d(source[n], source[n + 1]);
                var r = Intersect(p, target);
                if (r.Length > 0) return r;
            }

            return new Point2d[0];
        }


        public static Point2d[]
            IntersectionOfRays(Point2d p1, double s1, Point2d p2, double s2, double Flip)
        {
            // The second point lies 10 units along X times Flip. For example, p1=(0,0), s1=0.5 and
            // Flip=-1 give (-10,-5), which is slope s1 heading left.
            var pt1 = new Point2d(p1.X + 10 * Flip, p1.Y + 10 * s1);
            var l1 = new Line2d(p1, pt1);
            var pt2 = new Point2d(p2.X + 10 * Flip, p2.Y + 10 * s2);
            var l2 = new Line2d(p2, pt2);

            var result = l1.IntersectWith(l2);
            return result;
        }



        public static Point2d[]
            IntersectionOfRays(Point2d p1, double s1, Point2d p2, double s2, double Flip1, double Flip2)
        {
            var pt1 = new Point2d(p1.X + 10 * Flip1, p1.Y + 10 * s1);
            var l1 = new Line2d(p1, pt1);
            var pt2 = new Point2d(p2.X + 10 * Flip2, p2.Y + 10 * s2);
            var l2 = new Line2d(p2, pt2);

            var result = l1.IntersectWith(l2);

            return result;
        }

        /// <summary>
        /// Uses an absolute tolerance of 1e-7, so 1.00000001 equals 1.
        /// </summary>
        internal static bool FuzzyEqual(double startOffset, double p)
        {
            if (Math.Abs(startOffset - p) < 0.0000001) return true;
            return false;
        }
    }
}
