// Stand-in for the CAD host's geometry library (Autodesk.AutoCAD.Geometry) and the two drawing
// entities the subassemblies use for measuring (Line, Circle). Only the members the plug-ins call;
// each computes for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static Point2d Origin => new Point2d(0, 0);
        public Vector2d GetVectorTo(Point2d point) => new Vector2d(point.X - X, point.Y - Y);
        public double GetDistanceTo(Point2d point) => GetVectorTo(point).Length;
        public Point2d Add(Vector2d vector) => new Point2d(X + vector.X, Y + vector.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => b.GetVectorTo(a);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point2d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
        public override string ToString() => $"({X},{Y})";
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public Vector2d GetNormal() => Length == 0 ? this : new Vector2d(X / Length, Y / Length);
        public Vector2d Negate() => new Vector2d(-X, -Y);
        public static Vector2d operator *(Vector2d vector, double factor) => new Vector2d(vector.X * factor, vector.Y * factor);
        internal double Cross(Vector2d v) => X * v.Y - Y * v.X;
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3d GetVectorTo(Point3d point) => new Vector3d(point.X - X, point.Y - Y, point.Z - Z);
        public double DistanceTo(Point3d point) => GetVectorTo(point).Length;
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    }

    public class Point2dCollection : IEnumerable<Point2d>
    {
        private readonly List<Point2d> _points = new List<Point2d>();
        public int Count => _points.Count;
        public Point2d this[int index] => _points[index];
        public void Add(Point2d value) { _points.Add(value); }
        public IEnumerator<Point2d> GetEnumerator() => _points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Empty in this stub; the library's Tolerance carries equal-point and equal-vector values that
    /// its geometry tests compare against.
    /// </summary>
    public class Tolerance
    {
    }

    public enum OffsetCurveExtensionType { Fillet, Chamfer, Extend }

    public abstract class Curve2d
    {
    }

    /// <summary>A straight line through two points (unbounded, or bounded by subclasses).</summary>
    public class Line2d
    {
        internal readonly Point2d Start;
        internal readonly Vector2d Direction;
        public Line2d(Point2d point1, Point2d point2) : this(point1, point1.GetVectorTo(point2)) { }
        public Line2d(Point2d point, Vector2d direction) { Start = point; Direction = direction; }

        /// <summary>Parameters along this and the other direction where the two carriers meet; null when parallel.</summary>
        internal static double[] Meet(Point2d p, Vector2d d, Point2d q, Vector2d e)
        {
            double den = d.Cross(e);
            if (Math.Abs(den) < 1e-12 * Math.Max(1, d.Length * e.Length)) return null;
            Vector2d w = p.GetVectorTo(q);
            return new[] { w.Cross(e) / den, w.Cross(d) / den };
        }

        /// <summary>The crossing within the bounds given; null when there is none, as every IntersectWith answers.</summary>
        internal static Point2d[] Hit(Point2d p, Vector2d d, bool pBounded, bool pRay, Point2d q, Vector2d e, bool qBounded, bool qRay)
        {
            double[] t = Meet(p, d, q, e);
            const double eps = 1e-9;
            if (t == null
                || ((pBounded || pRay) && t[0] < -eps) || (pBounded && t[0] > 1 + eps)
                || ((qBounded || qRay) && t[1] < -eps) || (qBounded && t[1] > 1 + eps))
                return null;
            return new[] { p.Add(d * t[0]) };
        }

        /// <summary>Null when the lines are parallel.</summary>
        public Point2d[] IntersectWith(Line2d line) => Hit(Start, Direction, false, false, line.Start, line.Direction, false, false);

        /// <summary>
        /// The tolerance argument is ignored here, so the fixed thresholds in Meet and Hit decide
        /// the result; in the library the given tolerance decides when lines count as parallel or
        /// meeting.
        /// </summary>
        public Point2d[] IntersectWith(Line2d line, Tolerance tolerance) => IntersectWith(line);
    }

    public class LineSegment2d : Curve2d
    {
        public LineSegment2d(Point2d point1, Point2d point2) { StartPoint = point1; EndPoint = point2; }
        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        internal Vector2d Direction => StartPoint.GetVectorTo(EndPoint);

        public Point2d[] IntersectWith(Line2d line) => Line2d.Hit(StartPoint, Direction, true, false, line.Start, line.Direction, false, false);
        public Point2d[] IntersectWith(LineSegment2d segment) => Line2d.Hit(StartPoint, Direction, true, false, segment.StartPoint, segment.Direction, true, false);
        public Point2d[] IntersectWith(Ray2d ray) => Line2d.Hit(StartPoint, Direction, true, false, ray.Start, ray.Direction, false, true);
    }

    public class Ray2d
    {
        internal readonly Point2d Start;
        internal readonly Vector2d Direction;
        public Ray2d(Point2d point, Vector2d direction) { Start = point; Direction = direction; }
        public Point2d[] IntersectWith(LineSegment2d segment) => Line2d.Hit(Start, Direction, false, true, segment.StartPoint, segment.Direction, true, false);
    }

    public class CompositeCurve2d : Curve2d
    {
        private readonly Curve2d[] _curves;
        public CompositeCurve2d(Curve2d[] curves) { _curves = curves.ToArray(); }
        public Curve2d[] GetCurves() => _curves.ToArray();

        /// <summary>
        /// Offsets every segment by the distance (positive to the left of the direction of travel)
        /// and extends or trims neighbours to their meeting point.
        /// </summary>
        public Curve2d[] GetTrimmedOffset(double distance, OffsetCurveExtensionType extensionType)
        {
            // extensionType is ignored, and every curve must be a LineSegment2d, since Cast throws
            // for any other kind; the library's method also offsets arcs and uses the extension
            // type to choose how gaps between offset pieces are closed.
            LineSegment2d[] segs = _curves.Cast<LineSegment2d>().ToArray();
            if (segs.Length == 0) return null;
            var moved = segs.Select(s =>
            {
                Vector2d n = s.Direction.GetNormal();
                Vector2d left = new Vector2d(-n.Y, n.X) * distance;
                return new LineSegment2d(s.StartPoint.Add(left), s.EndPoint.Add(left));
            }).ToArray();
            var corners = new List<Point2d> { moved[0].StartPoint };
            for (int i = 0; i < moved.Length - 1; i++)
            {
                double[] t = Line2d.Meet(moved[i].StartPoint, moved[i].Direction, moved[i + 1].StartPoint, moved[i + 1].Direction);
                corners.Add(t == null ? moved[i].EndPoint : moved[i].StartPoint.Add(moved[i].Direction * t[0]));
            }
            corners.Add(moved[moved.Length - 1].EndPoint);
            var result = new Curve2d[corners.Count - 1];
            for (int i = 0; i < result.Length; i++) result[i] = new LineSegment2d(corners[i], corners[i + 1]);
            return result.Length == 1 ? result : new Curve2d[] { new CompositeCurve2d(result) };
        }
    }

    public class CircularArc2d : Curve2d
    {
        private readonly Point2d _center;
        private readonly double _radius, _startAngle, _sweep;

        /// <summary>The arc from startPoint through point to endPoint.</summary>
        public CircularArc2d(Point2d startPoint, Point2d point, Point2d endPoint)
        {
            double ax = startPoint.X, ay = startPoint.Y, bx = point.X, by = point.Y, cx = endPoint.X, cy = endPoint.Y;
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            _center = new Point2d((a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d, (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d);
            _radius = _center.GetDistanceTo(startPoint);
            _startAngle = Angle(startPoint);
            double toMid = Ccw(Angle(point) - _startAngle), toEnd = Ccw(Angle(endPoint) - _startAngle);
            _sweep = toMid <= toEnd ? toEnd : toEnd - 2 * Math.PI;
        }

        private double Angle(Point2d p) => Math.Atan2(p.Y - _center.Y, p.X - _center.X);
        private static double Ccw(double a) => ((a % (2 * Math.PI)) + 2 * Math.PI) % (2 * Math.PI);

        /// <summary>numSample points evenly spaced from the start to the end, both included.</summary>
        public Point2d[] GetSamplePoints(int numSample)
        {
            var pts = new Point2d[numSample];
            for (int i = 0; i < numSample; i++)
            {
                double a = _startAngle + _sweep * i / Math.Max(1, numSample - 1);
                pts[i] = new Point2d(_center.X + _radius * Math.Cos(a), _center.Y + _radius * Math.Sin(a));
            }
            return pts;
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    using Autodesk.AutoCAD.Geometry;

    public class Line : IDisposable
    {
        private readonly Point3d _start, _end;
        public Line(Point3d pointer1, Point3d pointer2) { _start = pointer1; _end = pointer2; }
        public double Length => _start.DistanceTo(_end);
        /// <summary>The host frees the native object here; the stand-in holds none.</summary>
        public void Dispose() { }
    }

    /// <summary>A circle in a plane parallel to XY; the parameter is the angle in radians from the X axis.</summary>
    public class Circle : IDisposable
    {
        private readonly Point3d _center;
        private readonly double _radius;
        /// <summary>
        /// The normal is ignored, so the circle always lies parallel to XY at the center's height;
        /// the library's Circle lies in the plane its normal defines.
        /// </summary>
        public Circle(Point3d center, Vector3d normal, double radius) { _center = center; _radius = radius; }
        public double StartParam => 0;
        public double EndParam => 2 * Math.PI;
        public Point3d GetPointAtParameter(double value) =>
            new Point3d(_center.X + _radius * Math.Cos(value), _center.Y + _radius * Math.Sin(value), _center.Z);
        public void Dispose() { }
    }
}
