/*
 * Converts between the program's placement sides, Civil 3D corridor coordinates, WPF points and
 * AutoCAD geometry, and tests a surface against points and segments in the current section. The
 * surface helpers take local section coordinates (offset, elevation) relative to the corridor
 * state's current offset and elevation. They turn these into world XYZ with SoeToXyz, query the
 * surface, and turn any hit back with XyzToSoe. An optional flip factor multiplies local offsets
 * on the way in and out. The corridor state must already be positioned at the section being built,
 * because every conversion reads its current alignment, station, offset and elevation.
 */
using System;
using System.Windows.Media;
using System.Windows;
using Autodesk.AutoCAD.Geometry;

namespace C3DCzechSubassembly
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Any PlacementSide other than Left maps to AlignmentSide.Right.
        /// </summary>
        public static Autodesk.Civil.DatabaseServices.AlignmentSide ToAlignmentSide(this PlacementSide vSide)
        {
            if (vSide == PlacementSide.Left)
                return Autodesk.Civil.DatabaseServices.AlignmentSide.Left;
            else
                return Autodesk.Civil.DatabaseServices.AlignmentSide.Right;
        }
        /// <summary>
        /// Any AlignmentSide value other than Left maps to PlacementSide.Right.
        /// </summary>
        public static PlacementSide ToPlacementSide(this Autodesk.Civil.DatabaseServices.AlignmentSide alignSide)
        {
            if (alignSide == Autodesk.Civil.DatabaseServices.AlignmentSide.Left)
                return PlacementSide.Left;
            else
                return PlacementSide.Right;
        }
        /// <summary>
        /// Uses the point's own station, offset and elevation as absolute values on the current
        /// alignment, unlike the surface helpers below, which work relative to the corridor's
        /// current offset and elevation.
        /// </summary>
        public static Point3d ConvertToXYZ(this Autodesk.Civil.DatabaseServices.PointInMem pointInMem, Autodesk.Civil.Runtime.CorridorState corridorState)
        {
            double dX = 0;
            double dY = 0;
            double dZ = 0;

            corridorState.SoeToXyz(corridorState.CurrentAlignmentId, pointInMem.Station, pointInMem.Offset, pointInMem.Elevation, ref dX, ref dY, ref dZ);
            Point3d oPoint = new Point3d(dX, dY, dZ);
            return oPoint;
        }
        /// <summary>
        /// Tests whether a local section point lies strictly above the surface. It returns false
        /// when the point is on or below the surface, and also when the surface lookup throws.
        /// </summary>
        public static bool IsSectionPointAbove(this Autodesk.Civil.DatabaseServices.Surface surface, double offset, double elevation, Autodesk.Civil.Runtime.CorridorState corridorState, double flip)
        {
            double dX = 0;
            double dY = 0;
            double dZ = 0;

            // The local offset is scaled by flip and added to the current offset, so a flip of -1
            // places a positive offset on the opposite side of the current point.
            corridorState.SoeToXyz(corridorState.CurrentAlignmentId, corridorState.CurrentStation, corridorState.CurrentOffset + offset * flip, elevation, ref dX, ref dY, ref dZ);
            // The point's Z is the corridor's current elevation plus the converted elevation, and
            // this is the value compared with the surface.
            Point3d oPoint = new Point3d(dX, dY,corridorState.CurrentElevation + dZ);

            double Z = 0;
            try
            {
                // Any exception from the surface lookup is treated as "not above" rather than
                // passed to the caller.
                Z = surface.FindElevationAtXY(dX, dY);
            }
            catch
            {
                return false;
            }

            if (oPoint.Z > Z)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Finds where the local segment from ps to pe crosses the surface. On success it returns
        /// the hit in the same flipped local coordinates through intersection; otherwise it leaves
        /// intersection unchanged and returns false.
        /// </summary>
        public static bool HasIntersection(this Autodesk.Civil.DatabaseServices.Surface surface, Autodesk.Civil.Runtime.CorridorState corridorState, System.Windows.Point ps, System.Windows.Point pe, ref System.Windows.Point intersection,double flip)
        {
            double dX = 0;
            double dY = 0;
            double dZ = 0;

            corridorState.SoeToXyz(corridorState.CurrentAlignmentId, corridorState.CurrentStation, corridorState.CurrentOffset + ps.X * flip , ps.Y, ref dX, ref dY, ref dZ);
            Point3d oPointS = new Point3d(dX, dY, corridorState.CurrentElevation + dZ);

            corridorState.SoeToXyz(corridorState.CurrentAlignmentId, corridorState.CurrentStation, corridorState.CurrentOffset + pe.X * flip, pe.Y, ref dX, ref dY, ref dZ);
            Point3d oPointE = new Point3d(dX, dY, corridorState.CurrentElevation + dZ);


            Point3d? oIntPoint = null;
            try
            {
                // Casts a ray from the start point toward the end point. An exception leaves
                // oIntPoint null, so the method reports no intersection instead of failing.
                oIntPoint = surface.GetIntersectionPoint(oPointS, oPointS.GetVectorTo(oPointE));
            }
            catch
            {
            }
            if (oIntPoint.HasValue == true)
            {
                double Len = oPointS.DistanceTo(oIntPoint.Value);

                // A temporary line is built only to measure the start-to-end length, and it is
                // disposed at once.
                Autodesk.AutoCAD.DatabaseServices.Line oLine = new Autodesk.AutoCAD.DatabaseServices.Line(oPointS, oPointE);
                double lineLength = oLine.Length;
                oLine.Dispose();
                // The ray is unbounded, so hits farther from the start than the segment's end are
                // rejected.
                if (Len <= lineLength)
                {
                    double dMyX = 0;
                    double dMyY = 0;
                    double dMyZ = 0;

                    corridorState.XyzToSoe(corridorState.CurrentAlignmentId, oIntPoint.Value.X, oIntPoint.Value.Y, oIntPoint.Value.Z, ref dMyX, ref dMyY, ref dMyZ);

                    // The result is made relative again and unflipped. For example, with flip -1
                    // and a hit at CurrentOffset - 1.5, X = (-1.5) * -1 = 1.5, which is back in
                    // the caller's local frame.
                    intersection = new Point((dMyY - corridorState.CurrentOffset)*flip, dMyZ - corridorState.CurrentElevation);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same as the flipped overload with flip fixed at 1: local offsets are added to the
        /// current offset unchanged.
        /// </summary>
        public static bool HasIntersection(this Autodesk.Civil.DatabaseServices.Surface surface, Autodesk.Civil.Runtime.CorridorState corridorState, Point ps, Point pe, ref Point intersection)
        {
            double dX = 0;
            double dY = 0;
            double dZ = 0;

            corridorState.SoeToXyz(corridorState.CurrentAlignmentId, corridorState.CurrentStation, corridorState.CurrentOffset + ps.X, ps.Y, ref dX, ref dY, ref dZ);
            Point3d oPointS = new Point3d(dX, dY, corridorState.CurrentElevation + dZ);

            corridorState.SoeToXyz(corridorState.CurrentAlignmentId, corridorState.CurrentStation, corridorState.CurrentOffset + pe.X, pe.Y, ref dX, ref dY, ref dZ);
            Point3d oPointE = new Point3d(dX, dY, corridorState.CurrentElevation + dZ);


            Point3d? oIntPoint = null;
            try
            {
                oIntPoint = surface.GetIntersectionPoint(oPointS, oPointS.GetVectorTo(oPointE));
            }
            catch
            {
            }
            if (oIntPoint.HasValue == true)
            {
                double Len = oPointS.DistanceTo(oIntPoint.Value);

                Autodesk.AutoCAD.DatabaseServices.Line oLine = new Autodesk.AutoCAD.DatabaseServices.Line(oPointS, oPointE);
                double lineLength = oLine.Length;
                oLine.Dispose();
                if (Len <= lineLength)
                {
                    double dMyX = 0;
                    double dMyY = 0;
                    double dMyZ = 0;

                    corridorState.XyzToSoe(corridorState.CurrentAlignmentId,oIntPoint.Value.X, oIntPoint.Value.Y, oIntPoint.Value.Z, ref dMyX, ref dMyY, ref dMyZ);

                    intersection = new Point(dMyY - corridorState.CurrentOffset , dMyZ - corridorState.CurrentElevation);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Copies only station, offset and elevation into a new PointInMem, so later edits to the
        /// copy do not touch the source point.
        /// </summary>
        public static Autodesk.Civil.DatabaseServices.PointInMem DeepClone(this Autodesk.Civil.DatabaseServices.IPoint pt)
        {
            Autodesk.Civil.DatabaseServices.PointInMem newpt = new Autodesk.Civil.DatabaseServices.PointInMem();
            newpt.Offset = pt.Offset;
            newpt.Elevation = pt.Elevation;
            newpt.Station = pt.Station;

            return newpt;
        }
        public static System.Windows.Point ToWPFPoint(this Point2d pt)
        {
            return new System.Windows.Point(pt.X, pt.Y);
        }
        public static Point2d ToAcadPoint(this System.Windows.Point pt)
        {
            return new Point2d(pt.X, pt.Y);
        }
        public static Point3d ToAcad3DPoint(this System.Windows.Point pt)
        {
            return new Point3d(pt.X, pt.Y, 0);
        }
        /// <summary>
        /// X becomes offset and Y becomes elevation. Station is not set, so it keeps the default of
        /// a new PointInMem.
        /// </summary>
        public static Autodesk.Civil.DatabaseServices.IPoint ToCivilPoint(this System.Windows.Point pt)
        {
            Autodesk.Civil.DatabaseServices.PointInMem retVal = new Autodesk.Civil.DatabaseServices.PointInMem();
            retVal.Offset = pt.X;
            retVal.Elevation = pt.Y;
            return retVal;
        }
        /// <summary>
        /// Keeps point order. An empty input gives an empty collection.
        /// </summary>
        public static PointCollection ToPointCollection(this Point2dCollection pts)
        {
            PointCollection retVal = new PointCollection();
            foreach (Point2d pt in pts)
            {
                System.Windows.Point wpt = new System.Windows.Point(pt.X, pt.Y);
                retVal.Add(wpt);
            }
            return retVal;
        }
        /// <summary>
        /// Inverse of ToPointCollection, again keeping order.
        /// </summary>
        public static Point2dCollection ToPoint2dCollection(this PointCollection pts)
        {            
            Point2dCollection retVal = new Point2dCollection();                  
            foreach (System.Windows.Point wpt in pts)
            {
                Point2d pt = new Point2d(wpt.X, wpt.Y);
                retVal.Add(pt);
            }
            return retVal;
        }
        public static void Reverse(this Point2dCollection points)
        {
        }        
        
        /// <summary>
        /// Uses string.Split with no trimming, so "a,,b" yields "a", "" and "b". A null string
        /// throws.
        /// </summary>
        public static string[] SplitByComma(this string inString)
        {
            return inString.Split(',');
        }

        /// <summary>
        /// In WPF's row-vector convention, mat * mirMat applies mat first and then negates X,
        /// mirroring the result across the Y axis.
        /// </summary>
        public static Matrix MirrorX(this Matrix mat)
        {
            Matrix mirMat = new Matrix(-1,0,0,1,0,0);
            mat = Matrix.Multiply(mat, mirMat);
            return mat;
        }
    }


    public struct CodeType
    {
        public string Code;
        public int Index;
        public string Description;
    }
    internal enum PlacementSide
    {
        Right,
        Left
    }
}
