/*
 * Builds a corridor cross-section as an ordered list of vertices, each carrying a point code and a
 * code for the link that leaves it, and writes it into a CorridorState as points, links and,
 * optionally, a closed shape. Callers add vertices directly or derive them from other geometry
 * (offset curves, rounded corners, surface intersections, splits), attach codes, and then call
 * Draw, which runs each vertex through Transform first. Vertices are value-type structs, so each
 * code setter reads a copy, changes it and writes it back. GetOffsetPath and CreateRoundingPath
 * return new paths with empty codes, while TrimTo, Reverse, Append, AddRange and Remove change
 * this path in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Civil;
using Autodesk.Civil.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

using Autodesk.AutoCAD.Geometry;

namespace C3DCzechSubassembly
{
    // Represents corrisponding Link between this vertex and following vertext
    // and C3D shape linked to this path.
    public class SubassemblyPath
    {
        /// <summary>
        /// Draw applies this mode to the last link of the open path and to the closing link. When
        /// it is BypassSurface every other link is drawn NotDisplayed; otherwise the other links
        /// are Normal.
        /// </summary>
        public Autodesk.Civil.DatabaseServices.CorridorLinkDisplay LinkDisplayMode { get; set; }
        /// <summary>
        /// Draw applies this to each vertex it emits, and the stored vertices are not changed;
        /// MirrorX replaces it.
        /// </summary>
        public System.Windows.Media.Matrix Transform { get; set; }
        private string _shapeCode;

        /// <summary>
        /// Being a struct, a copy taken from _vertexList must be stored back for a change to stick.
        /// linkCode belongs to the link from this vertex to the next one.
        /// </summary>
        private struct PathVertex
        {
            public System.Windows.Point point;
            public string pointCode;
            public string linkCode;
            public PathVertex(double x, double y) 
            { 
                point = new System.Windows.Point(x, y);
                pointCode = "";
                linkCode = ""; 
            }
        }

        public int VertexCount { get { return _vertexList.Count; } }
        public System.Windows.Point VertexAt(int index)
        {
            return _vertexList[index].point;
        }
        public string LinkCodeAt(int index)
        {
            return _vertexList[index].linkCode;
        }
        private List<PathVertex> _vertexList;

        /// <summary>
        /// When true, Draw also links the last vertex back to the first and adds a shape built from
        /// all the links.
        /// </summary>
        public bool IsFilled { get; set;}

        public SubassemblyPath()
        {
            _vertexList = new List<PathVertex>();
            LinkDisplayMode = CorridorLinkDisplay.Normal;
        }

        /// <summary>
        /// All Add overloads append one vertex with empty codes, except the one that takes a link
        /// code.
        /// </summary>
        public void Add(double x, double y)
        {
            PathVertex newVertex = new PathVertex(x, y);
            _vertexList.Add(newVertex);
        }

        public void Add(Point2d pt)
        {
            Add(pt.X, pt.Y);
        }

        public void Add(IPoint pt)
        {
            // Offset becomes X and Elevation becomes Y.
            Add(pt.Offset, pt.Elevation);
        }

        /// <summary>
        /// Offsets x,y by the current last vertex: last (5,2) plus (1,-1) adds (6,1). The path
        /// needs at least one vertex, because VertexAt(-1) throws. The new vertex has empty codes.
        /// </summary>
        public void AddRelativeToPrevious(double x, double y)
        {
            PathVertex newVertex = new PathVertex(x,y);
            var prevPoint = VertexAt(VertexCount-1);
            newVertex.point.X += prevPoint.X;
            newVertex.point.Y += prevPoint.Y;
            _vertexList.Add(new PathVertex(newVertex.point.X, newVertex.point.Y));
        }

        public void Add(System.Windows.Point pt)
        {
            PathVertex newVertex = new PathVertex(pt.X, pt.Y);
            _vertexList.Add(newVertex);
        }

        public void Add(System.Windows.Point pt, string linkCode)
        {
            PathVertex newVertex = new PathVertex(pt.X, pt.Y);
            newVertex.linkCode = linkCode;
            _vertexList.Add(newVertex);
        }

        public void SetPointCode(int index, string code)
        {
            // Out-of-range indexes are ignored silently, unlike VertexAt and Remove, which throw.
            if (index < 0 || !( index < _vertexList.Count)) return;
            PathVertex t = _vertexList[index];
            t.pointCode = code;
            _vertexList[index] = t;
        }

        public void SetLinkCode(int index, string code)
        {
            if (index < 0 || !(index < _vertexList.Count)) return;
            PathVertex t = _vertexList[index];
            t.linkCode = code;
            _vertexList[index] = t;
        }

        public void SetShapeCode(string code)
        {
            // Used only when a filled path is drawn.
            _shapeCode = code;
        }

        // The drawing operation for current class
        public void Draw(CorridorState cs)
        {
            // The transformed copies keep their codes, and _vertexList itself stays untransformed.
            List<PathVertex> transformedPoints = new List<PathVertex>();
            foreach (PathVertex v in _vertexList)
            {
                var newPoint = Transform.Transform(v.point);
                PathVertex newVertex = new PathVertex(0.0, 0.0);
                newVertex.point = newPoint;
                newVertex.linkCode = v.linkCode;
                newVertex.pointCode = v.pointCode;
                transformedPoints.Add(newVertex);
            }

            // Despite its name, this is the vertex count, not the last index.
            int lastIndex = transformedPoints.Count;

            // Add Points 
            Autodesk.Civil.DatabaseServices.Point[] newPoints;
            newPoints = new Autodesk.Civil.DatabaseServices.Point[lastIndex];
            var corridorPoints = cs.Points;
            int i = 0;
            for (i = 0; i < lastIndex; ++i)
            {
                var pathNode = transformedPoints[i];
                newPoints[i]  = corridorPoints.Add(
                    pathNode.point.X, pathNode.point.Y,
                    pathNode.pointCode.SplitByComma());
            }

            // Add Lines
            var corridorLinks = cs.Links;
            Autodesk.Civil.DatabaseServices.Link[] links;
            // Sized to hold the closing link as well; on an open path its last slot stays null.
            links = new Autodesk.Civil.DatabaseServices.Link[lastIndex];
            // Link i joins point i to point i+1 and takes vertex i's link code, so n vertices give
            // n-1 links here. The last vertex's link code is used only by the closing link.
            // Example with 4 vertices and BypassSurface: links 0 and 1 are NotDisplayed and link 2
            // is BypassSurface.
            for (i = 0; i < lastIndex - 1; ++i)
            {
                // Surface painting for this link
                CorridorLinkDisplay paintingMode = CorridorLinkDisplay.Normal;
                if (LinkDisplayMode == CorridorLinkDisplay.BypassSurface)
                    paintingMode = CorridorLinkDisplay.NotDisplayed;
                if (i == lastIndex - 2)
                    paintingMode = LinkDisplayMode;

                links[i] = corridorLinks.Add(
                    newPoints[i], 
                    newPoints[i + 1], 
                    transformedPoints[i].linkCode.SplitByComma(),
                    paintingMode);
            }

            // The closing link joins the last point to the first, which fills every slot of links
            // before the shape is built from them in path order.
            if (IsFilled)
            {
                // Add one more link if the shape is an area
                links[lastIndex - 1] = corridorLinks.Add(
                    newPoints[lastIndex - 1],
                    newPoints[0],
                    transformedPoints[lastIndex - 1].linkCode.SplitByComma(),
                    LinkDisplayMode);
                // Add a shape
                ShapeCollection corridorShapes = cs.Shapes;
                corridorShapes.Add(links, _shapeCode);
            }
        }

        // Make an offsetted path from current path
        // If the offset distance is not valid, return null
        public SubassemblyPath GetOffsetPath(double distance)
		{
            // Needs at least two vertices. Each consecutive pair becomes one segment of a
            // composite curve, which is offset as a whole.
            Autodesk.AutoCAD.Geometry.LineSegment2d[] lineSegs = new LineSegment2d[VertexCount-1];
            for (int i = 0; i < VertexCount - 1; ++i)
            {
                Point2d sp = VertexAt(i).ToAcadPoint();
                Point2d ep = VertexAt(i + 1).ToAcadPoint();
                LineSegment2d seg = new LineSegment2d(sp, ep);
                lineSegs[i] = seg;
            }
            CompositeCurve2d cvr2d = new CompositeCurve2d(lineSegs);

            // Calate Offsetting path
            Autodesk.AutoCAD.Geometry.Curve2d[] curves = cvr2d.GetTrimmedOffset(
               distance,
               OffsetCurveExtensionType.Extend);

            // If there is no offsetted path then return null
            if (curves == null)
                return null;

            // Create Offsetted SubassemblyPath
            SubassemblyPath retPath = new SubassemblyPath();

            // Only the first returned curve is used, and a single line gives a path of two
            // vertices.
            if (curves[0] is LineSegment2d)
            {
                LineSegment2d linSeg = (curves[0] as LineSegment2d);
                retPath.Add(linSeg.StartPoint);
                retPath.Add(linSeg.EndPoint);
                return retPath;
            }
            else if(curves[0] is CompositeCurve2d)
            {
                CompositeCurve2d cmpCrvs = (curves[0] as CompositeCurve2d);
                Curve2d[] crv2ds = cmpCrvs.GetCurves();
                // Each line piece adds its start point, and the last piece also adds its end
                // point, so neighbouring pieces share vertices. Pieces that are not lines add
                // nothing, and if the last piece is not a line no end point is added.
                for (int i = 0; i < crv2ds.Length; ++i)
                {
                    LineSegment2d seg = crv2ds[i] as LineSegment2d;
                    if (seg != null)
                    {
                        retPath.Add(seg.StartPoint);
                        if (i == crv2ds.Length - 1)
                        {
                            retPath.Add(seg.EndPoint);
                        }
                    }
                }
                return retPath;
            }

            // Any other type of first curve gives null, the same as having no offset.
            return null;
		}

        // used for BeginSurface
        // Trim current path(single line segment) and make this Path To
        // the intersecion,
        // - Attach the interseciton point as a new point
        internal void TrimTo(Autodesk.Civil.DatabaseServices.Surface surface, CorridorState corridorState, double flip)
        {
            // Find first line segment has intersection with surface
            for (int i = 0; i < VertexCount - 1; ++i)
            {
                // Segments are tried in order, and the first one that meets the surface, as
                // HasIntersection decides with the given flip, ends the path. Example: vertices
                // A,B,C,D with a hit on B–C give A,B,X, where X has empty codes. With no hit the
                // path stays as it was.
                var p = VertexAt(i);
                var p1 = VertexAt(i + 1);

                System.Windows.Point ret = new System.Windows.Point();
                if (ExtensionMethods.HasIntersection(surface, corridorState, 
                    p, p1, ref ret, flip))
                {
                    List<PathVertex> newVertices = new List<PathVertex>();
                    for (int n = 0; n <= i; ++n)
                    {
                        newVertices.Add(_vertexList[n]);
                    }

                    // Add the intersecion point as a last point
                    PathVertex newVertex = new PathVertex(0.0, 0.0);
                    newVertex.point = ret;
                    newVertices.Add( newVertex );

                    _vertexList = newVertices;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns a new collection with coordinates only; the codes are dropped.
        /// </summary>
        internal System.Windows.Media.PointCollection GetPointCollection()
        {
            System.Windows.Media.PointCollection pts = new System.Windows.Media.PointCollection();
            foreach (PathVertex v in _vertexList)
            {
                pts.Add(v.point);
            }
            return pts;
        }

        /// <summary>
        /// The appended vertices get empty codes.
        /// </summary>
        internal void AddRange(System.Windows.Media.PointCollection newPoints)
        {
            foreach (var pt in newPoints) {
                _vertexList.Add(new PathVertex(pt.X, pt.Y));
            }
        }

        // Reverse orders of points
        internal void Reverse()
        {
            // Codes stay with their vertex, so after reversal a vertex's link code labels the link
            // to what used to be its previous neighbour.
            _vertexList.Reverse();
        }

        // Add the points at the end of current points
        internal void Append(SubassemblyPath bottomPath)
        {
            // Vertices are copied with their codes, and bottomPath is left unchanged.
            foreach (var v in bottomPath._vertexList)
            {
                _vertexList.Add(v);
            }
        }

        // Make a round rect from 3 given points
        internal static SubassemblyPath CreateRoundingPath(
            System.Windows.Point prevPt, 
            System.Windows.Point midPt, 
            System.Windows.Point nextPt, 
            int tesselation)
        {
            // v1 is the incoming direction and v2 the outgoing direction at midPt. AngleBetween
            // gives their signed turn in degrees, which is converted to radians below.
            System.Windows.Vector v1 = new System.Windows.Vector(
                midPt.X - prevPt.X, midPt.Y - prevPt.Y);
            System.Windows.Vector v2 = new System.Windows.Vector(
                nextPt.X - midPt.X, nextPt.Y - midPt.Y);

            // rotation direction by z-axis
            double angleBtwRadians = 
                System.Windows.Vector.AngleBetween(v1, v2) 
                * Math.PI / 180.0;

            // angle from horizontal line
            double angleBetRadians2 = angleBtwRadians / 2.0;

            // v1.Length is the height side of triangle with horizontal baseline  
            double height = v1.Length;

            // Baseline length
            double width = height / Math.Tan(Math.Abs(angleBetRadians2));

            // One more side length 
            double oneMoreSide = Math.Sqrt(width * width + height * height);

            // make the final agular arc that consisted of tesselation times line segments
            System.Windows.Vector vArc = v1;
            System.Windows.Media.Matrix rotMat = new System.Windows.Media.Matrix();
            // Turns v1 by half the turn plus 90 degrees toward the turn side, so it points from
            // midPt into the corner. Scaling it to hypotenuse minus width puts arcPt on the
            // bisector. Example: prev (0,0), mid (10,0), next (10,10) give a turn of 90°, width 10
            // and hypotenuse 14.142. A rotation of 135° gives the direction (-0.707,0.707), which
            // is scaled to (-2.929,2.929), so arcPt is (7.071,2.929).
            rotMat.Rotate(angleBetRadians2 * 180.0 / Math.PI + Math.Sign(angleBetRadians2) * 90);
            vArc = System.Windows.Vector.Multiply(vArc, rotMat);
            vArc.Normalize();
            vArc = System.Windows.Vector.Multiply(oneMoreSide - width, vArc);

            Point2d arcPt = new Point2d(
                                midPt.X + vArc.X,
                                midPt.Y + vArc.Y);

            // The arc passes through prevPt, arcPt and nextPt. In the example that is the quarter
            // circle of radius 10 centred at (0,10).
            CircularArc2d arc = new CircularArc2d(
                prevPt.ToAcadPoint(),
                arcPt,
                nextPt.ToAcadPoint());

            // The path holds the arc's sample points in order, with empty codes.
            Point2d[] pts = arc.GetSamplePoints(tesselation);

            SubassemblyPath path = new SubassemblyPath();
            foreach (var pt in pts)
            {
                path.Add(pt);
            }
            return path;
        }


        // Make Matrix for Mirror
        // The matrix is used by pathGeom.Transform = new Matrix();
        // should not transpose this matrix
        internal void MirrorX()
        {
            // Only Transform changes, so the mirror shows up in Draw's output but not in the
            // stored vertices or in other queries.
            Transform = Transform.MirrorX();
        }

        internal System.Windows.Point GetPointOnEdge(PointOnEdge poe)
        {
            // VertexIndex must leave a following vertex. Parameter is not range-checked: 0 gives
            // the vertex, 1 gives the next one, and other values lie on the segment or beyond its
            // ends.
            if (poe.VertexIndex < 0 || poe.VertexIndex > VertexCount - 2) throw new ArgumentException();

            System.Windows.Point pt1 = VertexAt(poe.VertexIndex);
            System.Windows.Point pt2 = VertexAt(poe.VertexIndex + 1);

            System.Windows.Vector v = pt2 - pt1;
            // Linear interpolation: from (0,0) to (4,2) with Parameter 0.25 gives (1,0.5).
            v = System.Windows.Vector.Multiply(poe.Parameter, v);

            return pt1 + v;
        }

        internal void SplitByPointOnEdge(PointOnEdge poe, out SubassemblyPath before, out SubassemblyPath after)
        {
            before = new SubassemblyPath();
            after = new SubassemblyPath();

            // The split point ends before and starts after, so the two halves meet there.
            for (int i = 0; i < VertexCount; ++i)
            {
                PathVertex pt = _vertexList[i];
                // Example with vertices v0..v3 and VertexIndex 1: before is v0,v1,S and after is
                // S,v2,v3. GetPointOnEdge's range check runs only when the loop reaches
                // VertexIndex. A negative index therefore puts every vertex in after, and an index
                // at or past the count puts every vertex in before, with no split point in either
                // case.
                if (i < poe.VertexIndex)
                {
                    before._vertexList.Add(pt);
                }
                else if (i == poe.VertexIndex)
                {
                    before._vertexList.Add(pt);
                    // The split point is added to both halves with empty codes.
                    before.Add(GetPointOnEdge(poe));
                    after.Add(GetPointOnEdge(poe));
                }
                else
                {
                    after._vertexList.Add(pt);
                }
            }
        }

        // Set the link code all the same
        internal void SetLinkCodeAll(string code)
        {
            SetLinkCodeAll(code, true /* replaceOld */);
        }
        internal void SetLinkCodeAll(string code, bool replaceOld)
        {
            for (int i = 0; i < _vertexList.Count; ++i)
            {
                PathVertex pt = _vertexList[i];
                // With replaceOld false, the code is joined to any existing one with a comma, so
                // "A" then "B" gives "A,B", and an empty code simply becomes the new one. The last
                // vertex is changed too, though its link code matters only for a filled path.
                if( replaceOld)
                    pt.linkCode = code;
                else
                {
                    if (pt.linkCode == string.Empty)
                        pt.linkCode = code;
                    else
                        pt.linkCode += "," + code;
                }
                _vertexList[i] = pt;
            }
        }

        // Set link code at a given point
        internal void SetLinkCode(int index, string code, bool replaceOld)
        {
            // Uses the same merge rule as SetLinkCodeAll, but for one vertex; out-of-range indexes
            // are ignored.
            if (index < 0 || !(index < _vertexList.Count)) return;
            PathVertex t = _vertexList[index];
            if( replaceOld)
                t.linkCode = code;
            else
            {
                if (t.linkCode == string.Empty)
                    t.linkCode = code;
                else
                    t.linkCode += "," + code;
            }
            _vertexList[index] = t;
        }

        // remove a point from path points
        internal void Remove(int index)
        {
            // Unlike the setters, an invalid index throws an ArgumentOutOfRangeException from the
            // list.
            _vertexList.RemoveAt(index);
        }

        // Set a point code at a given point
        internal void SetPointCode(int index, string code, bool replaceOld)
        {
            // Uses the same merge rule for point codes. Repeating a call with replaceOld false
            // adds the code again, as in "A,A".
            if (index < 0 || !(index < _vertexList.Count)) return;
            PathVertex t = _vertexList[index];
            if( replaceOld)
                t.pointCode = code;
            else
            {
                if (t.pointCode == string.Empty)
                    t.pointCode = code;
                else 
                    t.pointCode += "," + code;
            }
            _vertexList[index] = t;
        }
    }
}
