/*
 * Holds an ordered polyline of 2D points and answers geometric queries against it: whether a point
 * lies above it, and where a ray or a segment first crosses it. Each query walks consecutive point
 * pairs in list order, so the first matching segment wins. The constructor that takes a collection
 * keeps that same collection object, so later changes made through either reference are seen by
 * both.
 */
using Autodesk.AutoCAD.Geometry;

namespace C3DCzechSubassembly
{
    // Polyline representaion 
    public class SawToothLines
    {

        public System.Windows.Media.PointCollection Points;
 
        public SawToothLines()
        {
            Points = new System.Windows.Media.PointCollection();
        }

        public SawToothLines(System.Windows.Media.PointCollection pts)
        {
            Points = pts;
        }
        public void Add(double x, double y)
        {
            Points.Add( new System.Windows.Point(x, y) );
        }

        // If a point is above the lines
        public bool IsAbove(double x, double y)
        {
            // Only the segment whose X range holds x decides, with the left end inclusive and the
            // right end exclusive, so X must increase along the list. Example: with points
            // (0,0),(10,5), x=4 gives newY=2, so y=3 is above and y=2 is not. An x outside every
            // range throws, and that includes x equal to the last point's X.
            for (int i = 0; i < Points.Count - 1; ++i)
            {
                var p = Points[i];
                var p1 = Points[i + 1];

                if( x >= p.X && x < p1.X)
                {
                    // line formula: y - p.Y = (p1.Y - p.Y)/(p1.X - p.X)(x - p.X)
                    // solved for y:
                    double k = (p1.Y - p.Y) / (p1.X - p.X);
                    double newY = k * (x - p.X) + p.Y;
                    if (y > newY)
                        return true;
                    else
                        return false;
                }
            }
            throw new SubassemblyException(" Cannot calculate, SawToothLines.IsAbove(), maybe data points too small");
        }

        public void ExtendToInfinite()
        {

        }

        // Find a point intersecting with a given ray
        internal Autodesk.AutoCAD.Geometry.Point2d IntersectWith(Autodesk.AutoCAD.Geometry.Ray2d r)
        {
            // Returns the first intersection point of the first segment, in list order, that the
            // ray meets, and throws SubassemblyException when no segment does.
            for (int i = 0; i < Points.Count - 1; ++i)
            {
                var p = Points[i];
                var p1 = Points[i + 1];
                LineSegment2d seg = new LineSegment2d( 
                    new Point2d(p.X, p.Y), 
                    new Point2d(p1.X, p1.Y));

                var ret = seg.IntersectWith(r);
                if (ret == null)
                {
                }
                else
                {
                    // An empty result array counts as no hit, and the search moves to the next
                    // segment.
                    if (ret.Length == 0)
                        continue;
                    return ret[0];
                }
            }

            throw new SubassemblyException("");
        }

        // find the point intersect with lines
        internal bool HasIntersection(Autodesk.AutoCAD.Geometry.LineSegment2d seg, out System.Windows.Point poe)
        {
            // Works like IntersectWith but for a segment, and reports success instead of throwing.
            // On a miss, poe is the default point (0,0).
            for (int i = 0; i < Points.Count - 1; ++i)
            {
                var p = Points[i];
                var p1 = Points[i + 1];
                LineSegment2d line = new LineSegment2d(
                    new Point2d(p.X, p.Y),
                    new Point2d(p1.X, p1.Y));

                var ret = line.IntersectWith(seg);
                if (ret == null)
                {
                }
                else
                {
                    if (ret.Length == 0)
                        continue;
                    poe = new System.Windows.Point(ret[0].X, ret[0].Y);
                    return true;
                }
            }

            poe = new System.Windows.Point();
            return false;
        }
    }
}
