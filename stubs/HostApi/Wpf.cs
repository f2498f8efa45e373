// Stand-in for the four WPF types the subassemblies use (WindowsBase / PresentationCore):
// System.Windows.Point and Vector, System.Windows.Media.Matrix and PointCollection. Mono's own
// WindowsBase gives a zero matrix for new Matrix(); here, as in WPF, the default is the identity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static Point operator +(Point point, Vector vector) => new Point(point.X + vector.X, point.Y + vector.Y);
        public static Point operator -(Point point, Vector vector) => new Point(point.X - vector.X, point.Y - vector.Y);
        public static Vector operator -(Point point1, Point point2) => new Vector(point1.X - point2.X, point1.Y - point2.Y);
        public override string ToString() => $"{X},{Y}";
    }

    public struct Vector
    {
        public Vector(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Length => Math.Sqrt(X * X + Y * Y);

        public void Normalize()
        {
            double length = Length;
            X /= length;
            Y /= length;
        }

        /// <summary>Signed angle in degrees from vector1 to vector2 (counter-clockwise positive).</summary>
        public static double AngleBetween(Vector vector1, Vector vector2) =>
            Math.Atan2(vector1.X * vector2.Y - vector1.Y * vector2.X, vector1.X * vector2.X + vector1.Y * vector2.Y) * 180.0 / Math.PI;

        public static Vector Multiply(double scalar, Vector vector) => new Vector(vector.X * scalar, vector.Y * scalar);
        public static Vector Multiply(Vector vector, Media.Matrix matrix) => matrix.Transform(vector);
    }
}

namespace System.Windows.Media
{
    /// <summary>Affine 2D matrix in WPF's row-vector form; default(Matrix) is the identity.</summary>
    public struct Matrix
    {
        // M11 and M22 are kept as their difference from 1 so that the default value is the identity.
        private double _m11Delta, _m12, _m21, _m22Delta, _offsetX, _offsetY;

        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            _m11Delta = m11 - 1; _m12 = m12; _m21 = m21; _m22Delta = m22 - 1; _offsetX = offsetX; _offsetY = offsetY;
        }

        public double M11 => _m11Delta + 1;
        public double M12 => _m12;
        public double M21 => _m21;
        public double M22 => _m22Delta + 1;

        public static Matrix Multiply(Matrix trans1, Matrix trans2) => new Matrix(
            trans1.M11 * trans2.M11 + trans1.M12 * trans2.M21,
            trans1.M11 * trans2.M12 + trans1.M12 * trans2.M22,
            trans1.M21 * trans2.M11 + trans1.M22 * trans2.M21,
            trans1.M21 * trans2.M12 + trans1.M22 * trans2.M22,
            trans1._offsetX * trans2.M11 + trans1._offsetY * trans2.M21 + trans2._offsetX,
            trans1._offsetX * trans2.M12 + trans1._offsetY * trans2.M22 + trans2._offsetY);

        /// <summary>Appends a rotation by angle degrees about the origin.</summary>
        public void Rotate(double angle)
        {
            double rad = angle * Math.PI / 180.0, cos = Math.Cos(rad), sin = Math.Sin(rad);
            this = Multiply(this, new Matrix(cos, sin, -sin, cos, 0, 0));
        }

        public Point Transform(Point point) =>
            new Point(point.X * M11 + point.Y * M21 + _offsetX, point.X * M12 + point.Y * M22 + _offsetY);

        public Vector Transform(Vector vector) =>
            new Vector(vector.X * M11 + vector.Y * M21, vector.X * M12 + vector.Y * M22);
    }

    public class PointCollection : IEnumerable<Point>
    {
        private readonly List<Point> _points;
        public PointCollection() { _points = new List<Point>(); }
        public PointCollection(IEnumerable<Point> collection) { _points = new List<Point>(collection); }
        public int Count => _points.Count;
        public Point this[int index] { get => _points[index]; set => _points[index] = value; }
        public void Add(Point value) { _points.Add(value); }
        public void Insert(int index, Point value) { _points.Insert(index, value); }
        public void RemoveAt(int index) { _points.RemoveAt(index); }
        public IEnumerator<Point> GetEnumerator() => _points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
