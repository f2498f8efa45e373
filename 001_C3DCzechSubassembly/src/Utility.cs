/*
 * Static helpers for placing subassembly geometry. They turn the corridor state into an alignment,
 * origin and offset, read surface elevations at a station and offset, sample a surface
 * cross-section, intersect slope lines in the offset-elevation plane, and find the signed offset
 * from one alignment to another. The surface helpers open objects read-only through the working
 * database's TransactionManager and let lookup failures propagate as exceptions. IsPointOnSurface,
 * SampleSurface and SampleSurfaceFuzzy turn those exceptions into a bool, an ArgumentException or
 * a retry. The offset helpers treat left as negative and right as positive.
 */
using System;
using System.Collections.Generic;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace C3DCzechSubassembly
{
    static class Utility
    {
        public const double BigDistance = 1e6;

        /// <summary>
        /// In Layout mode the offset is returned unchanged. Otherwise, on an offset alignment with a
        /// fixed assembly offset, that offset is added; for example 2.5 plus a fixed 3.0 gives 5.5.
        /// </summary>
        public static double AdjustOffset(CorridorState oRwyState, double dOffset)
        {
            double dNewOffset = 0;
            if (oRwyState == null)
            {
                throw new ArgumentNullException("oRwyState");
            }


            if (oRwyState.Mode == CorridorMode.Layout)
            {
                dNewOffset = dOffset;
            }
            else
            {
                if (oRwyState.CurrentAlignmentIsOffsetAlignment & oRwyState.CurrentAssemblyOffsetIsFixed)
                {
                    dNewOffset = dOffset + oRwyState.CurrentAssemblyFixedOffset;
                }
                else
                {
                    dNewOffset = dOffset;
                }

            }
            return dNewOffset;
        }

        /// <summary>
        /// Gives the alignment and origin used for placement; in Layout mode oAlignmentId is left as
        /// passed in and the origin is zero.
        /// </summary>
        public static void GetAlignmentAndOrigin(CorridorState rwState, ref ObjectId oAlignmentId, ref PointInMem oOrigin)
        {


            if (rwState == null)
            {
                throw new ArgumentNullException("rwState");
            }

            // A null origin is replaced by a new PointInMem, which reaches the caller through the
            // ref parameter.
            if (oOrigin == null)
            {
                oOrigin = new PointInMem();
            }

            if (rwState.Mode == CorridorMode.Layout)
            {

                //if not CL,then offset will not be relative right here, it will be updated by Method 1.
                oOrigin.Station = 0;
                oOrigin.Offset = 0;
                oOrigin.Elevation = 0;

            }
            else
            {

                // With a fixed assembly offset on an offset alignment, the origin is measured from
                // the baseline. For example, a current offset of 1.0 and a fixed offset of 3.0
                // give an origin offset of 4.0, and the elevations are combined the same way.
                bool oOffsetFixed = rwState.CurrentAlignmentIsOffsetAlignment & rwState.CurrentAssemblyOffsetIsFixed;

                oOrigin.Station = rwState.CurrentStation;
                if (oOffsetFixed)
                {
                    oAlignmentId = rwState.CurrentBaselineId;

                    //Method 1
                    oOrigin.Offset = rwState.CurrentOffset + rwState.CurrentAssemblyFixedOffset;
                    oOrigin.Elevation = rwState.CurrentElevation + rwState.CurrentAssemblyFixedElevation;
                }
                else
                {
                    // Otherwise the current alignment and its own offset and elevation are used
                    // unchanged.
                    oAlignmentId = rwState.CurrentAlignmentId;
                    oOrigin.Offset = rwState.CurrentOffset;
                    oOrigin.Elevation = rwState.CurrentElevation;
                }
            }
        }


        public static double CalcElevationOnSurface(ObjectId surfaceId, ObjectId alignmentId, double stationOnAlignment, double offsetToAlignment)
        {
            Autodesk.Civil.DatabaseServices.Surface surface = null;
            Alignment alignment = null;

            double d1 = 0, d2 = 0;
            double dEl = 0.0;

            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            // Both objects are opened read-only. The as-casts give null for an id of another type.
            surface = tm.GetObject(surfaceId, OpenMode.ForRead, false, false) as Autodesk.Civil.DatabaseServices.Surface;
            alignment = tm.GetObject(alignmentId, OpenMode.ForRead, false, false) as Alignment;

            // Station and offset are turned into plan X,Y on the alignment, and the surface is
            // queried there. If that point is off the surface, the exception propagates;
            // IsPointOnSurface and SampleSurface rely on this.
            alignment.PointLocation(stationOnAlignment, offsetToAlignment, ref d1, ref d2);
            dEl = surface.FindElevationAtXY(d1, d2);


            return dEl;
        }

        public static bool CalcOffsetToThisAlignment(ObjectId thisAlignmentId, double stationOnThisAlignment, ref WidthOffsetTarget offsetTarget, AlignmentSide enumSide, ref double offsetToThisAlignment, ref double xOnTarget, ref double yOnTarget)
        {
            bool bRet = false;
            try
            {
                // Left results are forced negative and Right results positive, whatever sign the
                // target returns; any other side keeps the returned sign. Any exception yields
                // false, with the ref outputs left as they were or partly set.
                offsetToThisAlignment = offsetTarget.GetDistanceToAlignment(thisAlignmentId, stationOnThisAlignment, enumSide, ref xOnTarget, ref yOnTarget);
                if (enumSide == AlignmentSide.Left)
                {
                    offsetToThisAlignment = -1 * Math.Abs(offsetToThisAlignment);
                }
                else
                {
                    if (enumSide == AlignmentSide.Right)
                    {
                        offsetToThisAlignment = Math.Abs(offsetToThisAlignment);
                    }
                }
                bRet = true;

            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }

        public static IPoint FindSurfaceEndPoint(ObjectId surfaceID, ObjectId alignmentID, double stationOnAlignment, AlignmentSide side)
        {
            // Bisection toward the surface edge on one side. The search is bracketed between
            // offset 0, which is taken to be on the surface without testing, and 2000 units out.
            // upperBound keeps the last offset found on the surface.
            double i_side = 0;
            if (side == AlignmentSide.Left)
            {
                i_side = -1;
            }
            else
            {
                i_side = 1;
            }
            double lowerBound = 0;
            double upperBound = 0;
            double mid = 0;

            upperBound = 0;
            lowerBound = 2000 * i_side;
            mid = (upperBound + lowerBound) / 2;

            // The loop stops once the half-step is 0.1 or less. On the right side the first probe
            // is at 1000, then at 1500 if that was on the surface or 500 if not. The bracket
            // halves each time, so 14 probes are made.
            while (Math.Abs(mid - upperBound) > 0.1)
            {
                if (IsPointOnSurface(surfaceID, alignmentID, stationOnAlignment, mid))
                {
                    upperBound = mid;
                }
                else
                {
                    lowerBound = mid;
                }
                mid = (upperBound + lowerBound) / 2;
            }

            // The returned point lies at upperBound, the inner side of the last bracket, so it is
            // on the surface and its elevation can be read.
            PointInMem oSampledPoint = new PointInMem();
            oSampledPoint.Station = stationOnAlignment;
            oSampledPoint.Offset = upperBound;
            double dEl = 0;
            dEl = Utility.CalcElevationOnSurface(surfaceID, alignmentID, stationOnAlignment, upperBound);
            oSampledPoint.Elevation = dEl;

            return oSampledPoint;
        }
      
        public static bool IsPointOnSurface(ObjectId surID, ObjectId aliID, double station, double offset)
        {
            try
            {
                double dEl = 0;
                // Only success matters here: any exception from the elevation lookup is read as
                // off the surface.
                dEl = Utility.CalcElevationOnSurface(surID, aliID, station, offset);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static List<PointInMem> SampleSurface(CorridorState cs, ObjectId surfaceId, ObjectId alignmentId, double stationOnAlignment, double startOffset, double endOffset)
        {
            List<PointInMem> returnedList = new List<PointInMem>();
            SampledSectionLinkCollection currentSampledSLC = null;

            IPoint oStartPoint = null;
            IPoint oEndPoint = null;


            oStartPoint = new PointInMem();
            oEndPoint = new PointInMem();

            oStartPoint.Station = stationOnAlignment;
            oStartPoint.Offset = startOffset;

            double dEl = 0;
            try
            {
                // Both ends are checked before sampling. An end off the surface is reported as an
                // ArgumentException, which SampleSurfaceFuzzy catches so it can retry with shorter
                // offsets.
                dEl = Utility.CalcElevationOnSurface(surfaceId, alignmentId, stationOnAlignment, startOffset);
                oStartPoint.Elevation = dEl;
            }
            catch (Autodesk.Civil.PointNotOnEntityException)
            {
                throw new ArgumentException("startOffset is not on surface");
            }

            oEndPoint.Station = stationOnAlignment;
            oEndPoint.Offset = endOffset;
            try
            {
                dEl = Utility.CalcElevationOnSurface(surfaceId, alignmentId, stationOnAlignment, endOffset);
                oEndPoint.Elevation = dEl;
            }
            catch (Autodesk.Civil.PointNotOnEntityException)
            {
                throw new ArgumentException("endOffset is not on surface");
            }


            currentSampledSLC = cs.SampleSection(surfaceId, alignmentId, oStartPoint, oEndPoint);

            // Each link contributes only its start point, so the end point is appended below to
            // close the profile. With no links, the list holds just that end point.
            foreach (SampledSectionLink ssl in currentSampledSLC)
            {
                PointInMem oSectionPoint = new PointInMem();
                oSectionPoint.Station = stationOnAlignment;
                oSectionPoint.Offset = ssl.StartPointOffset;
                oSectionPoint.Elevation = ssl.StartPointElevation;
                returnedList.Add(oSectionPoint);
            }

            PointInMem oEndListPoint = new PointInMem();
            oEndListPoint.Station = oEndPoint.Station;
            oEndListPoint.Offset = oEndPoint.Offset;
            oEndListPoint.Elevation = oEndPoint.Elevation;
            returnedList.Add(oEndListPoint);



            return returnedList;
        }

        public static Point2dCollection SampleSurfaceFuzzy(CorridorState cs, ObjectId surfaceId, ObjectId alignmentId, double stationOnAlignment, double startOffset, double endOffset)
        {
            // The edges are searched at the corridor's current station, and the sampling below
            // also uses cs.CurrentStation.
            IPoint LeftEnd=FindSurfaceEndPoint(surfaceId, alignmentId, cs.CurrentStation, AlignmentSide.Left);
            IPoint RightEnd = FindSurfaceEndPoint(surfaceId, alignmentId, cs.CurrentStation, AlignmentSide.Right);

            // Offsets are clamped to the surface edges: the start takes the larger of the left
            // edge and startOffset, and the end takes the smaller of the right edge and endOffset.
            // For a left edge at -40 and a startOffset of -60, the start becomes -40.
            double dStartOffset = LeftEnd.Offset > startOffset ? LeftEnd.Offset : startOffset;
            double dEndOffset = RightEnd.Offset > endOffset ? endOffset : RightEnd.Offset;

            List<PointInMem> oSectionpoints = null;
            // Each failed attempt pulls both offsets toward the alignment by one tenth of their
            // clamped values: 100%, then 90%, down to 10%. The first success ends the loop.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    oSectionpoints = Utility.SampleSurface(cs, surfaceId, alignmentId, cs.CurrentStation, dStartOffset * (10 - i) / 10, dEndOffset * (10 - i) / 10);
                }
                catch (ArgumentException) { continue; }
                break;
            }
             
            // Null here means every attempt threw an ArgumentException.
            if (oSectionpoints == null)
            {
                throw new ArgumentException("Cannot sample surface after trying 5 times");
            }

            

            Point2dCollection sectionPoint = new Point2dCollection();


            ////////Convert List<PointInMom> To Point2dCollection
            foreach (var point in oSectionpoints)
            {
                // Each sampled point becomes a Point2d of (offset, elevation), in list order.
                sectionPoint.Add(new Point2d(point.Offset, point.Elevation));
            }

            return sectionPoint;
        }

        /// <summary>
        /// Builds a segment from each point that runs Distance horizontally in the direction of its
        /// vFlip and Distance*Slope vertically. The crossing is returned only when it lies inside
        /// both segments' bounding boxes. For example, a point at (0,0) with slope -0.02, vFlip 1
        /// and Distance 10 gives a segment ending at (10,-0.2).
        /// </summary>
        public static Point2d GetIntersectionOf_Point1Slope1_Point2Slope2(
           double Point1X, double Point1Y, double Slope1, double vFlip1,
           double Point2X, double Point2Y, double Slope2, double vFlip2, double Distance)
        {

            Point2d pthis = new Point2d(Point1X, Point1Y);
            Point2d pend = new Point2d(Point1X + vFlip1 * Distance, Point1Y + Distance * Slope1);

            Point2d pNextThis = new Point2d(Point2X, Point2Y);
            Point2d pNextEnd = new Point2d(Point2X + vFlip2 * Distance, Point2Y + Distance * Slope2);




            Line2d thisLine = new Line2d(pthis, pend);
            Line2d nextLine = new Line2d(pNextThis, pNextEnd);
            // Line2d is an unbounded line, so IntersectWith finds any crossing and gives null for
            // parallel lines. The box checks below restrict the result to the segments.
            Point2d[] pret = thisLine.IntersectWith(nextLine);


            double thisMaxX = Math.Max(pthis.X, pend.X);
            double thisMaxY = Math.Max(pthis.Y, pend.Y);


            double nextMaxX = Math.Max(pNextThis.X, pNextEnd.X);
            double nextMaxY = Math.Max(pNextThis.Y, pNextEnd.Y);


            double thisMinX = Math.Min(pthis.X, pend.X);
            double thisMinY = Math.Min(pthis.Y, pend.Y);


            double nextMinX = Math.Min(pNextThis.X, pNextEnd.X);
            double nextMinY = Math.Min(pNextThis.Y, pNextEnd.Y);

            // Point2d.Origin stands for no crossing: either the lines are parallel or the crossing
            // lies outside one of the boxes.
            if (pret != null)
            {
                if (pret[0].X >= thisMinX
                    && pret[0].X <= thisMaxX
                     && pret[0].Y >= thisMinY
                    && pret[0].Y <= thisMaxY
                    && pret[0].X >= nextMinX
                    && pret[0].X <= nextMaxX
                     && pret[0].Y >= nextMinY
                    && pret[0].Y <= nextMaxY
                    )
                {
                    return pret[0];
                }
                else
                {
                    return Point2d.Origin;
                }
            }
            else
            {
                return Point2d.Origin;
            }


        }

        /// <summary>
        /// Same construction, but one vFlip is shared by both lines and there is no box check. The
        /// crossing of the unbounded lines is returned, or Point2d.Origin when they are parallel.
        /// </summary>
        public static Point2d GetIntersectionOf_Point1Slope1_Point2Slope2_WithNoBounding(
           double Point1X, double Point1Y, double Slope1, double vFlip,
           double Point2X, double Point2Y, double Slope2, double Distance)
        {
            Point2d pthis = new Point2d(Point1X, Point1Y);
            Point2d pend = new Point2d(Point1X + vFlip * Distance, Point1Y + Distance * Slope1);

            Point2d pNextThis = new Point2d(Point2X, Point2Y);
            Point2d pNextEnd = new Point2d(Point2X + vFlip * Distance, Point2Y + Distance * Slope2);




            Line2d thisLine = new Line2d(pthis, pend);
            Line2d nextLine = new Line2d(pNextThis, pNextEnd);
            Point2d[] pret = thisLine.IntersectWith(nextLine);

            if (pret != null)
            {
                return pret[0];
            }
            else
            {
                return Point2d.Origin;
            }


        }

        /// <summary>
        /// The first line is given by two points and the second by a point, a slope and Distance.
        /// Only the first line's box is checked, so the crossing must lie between the two given
        /// points but may be anywhere along the sloped line.
        /// </summary>
        public static Point2d GetIntersectionOf_Line1_Point2Slope2_WithBounding(
            double L1Point1X, double L1Point1Y, double L1Point2X, double L1Point2Y, double vFlip,
            double Point2X, double Point2Y, double Slope2, double Distance)
        {

            Point2d pthis1 = new Point2d(L1Point1X, L1Point1Y);
            Point2d pthis2 = new Point2d(L1Point2X, L1Point2Y);

            Point2d pNextThis = new Point2d(Point2X, Point2Y);
            Point2d pNextEnd = new Point2d(Point2X + vFlip * Distance, Point2Y + Distance * Slope2);



            Line2d thisLine = new Line2d(pthis1, pthis2);
            Line2d nextLine = new Line2d(pNextThis, pNextEnd);
            Point2d[] pret = thisLine.IntersectWith(nextLine);



            //Append Bounding Check


            double thisMaxX = Math.Max(pthis1.X, pthis2.X);
            double thisMaxY = Math.Max(pthis1.Y, pthis2.Y);


            double thisMinX = Math.Min(pthis1.X, pthis2.X);
            double thisMinY = Math.Min(pthis1.Y, pthis2.Y);


            if (pret != null)
            {
                if (pret[0].X >= thisMinX
                    && pret[0].X <= thisMaxX
                    && pret[0].Y >= thisMinY
                    && pret[0].Y <= thisMaxY
                    )
                {
                    return pret[0];
                }
                else
                {
                    return Point2d.Origin;
                }
            }
            else
            {
                return Point2d.Origin;
            }
        }

        /// <summary>
        /// The offset is negative on the Left side and positive on the Right; true when the
        /// distance was found.
        /// </summary>
        public static bool CalcAlignmentOffsetToThisAlignment(ObjectId thisAlignmentId, double stationOnThisAlignment, ref WidthOffsetTarget offsetTarget, AlignmentSide enumSide, ref double offsetToThisAlignment, ref double xOnTarget, ref double yOnTarget)
        {
            bool bRet = false;
            try
            {
                offsetToThisAlignment = offsetTarget.GetDistanceToAlignment(thisAlignmentId, stationOnThisAlignment, enumSide, ref xOnTarget, ref yOnTarget);
                if (enumSide == AlignmentSide.Left)
                {
                    offsetToThisAlignment = -1 * Math.Abs(offsetToThisAlignment);
                }
                else
                {
                    if (enumSide == AlignmentSide.Right)
                    {
                        offsetToThisAlignment = Math.Abs(offsetToThisAlignment);
                    }
                }
                bRet = true;

            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Passes AlignmentSide.Undefined, so the side is left to DistanceToAlignment and the sign
        /// comes only from the geometry test in the overload below.
        /// </summary>
        public static bool CalcAlignmentOffsetToThisAlignment(ObjectId thisAlignmentId, double stationOnThisAlignment, ObjectId otherAlignmentId, ref double offsetToThisAlignment, ref double stationOnOtherAlignment)
        {
            return CalcAlignmentOffsetToThisAlignment(thisAlignmentId, stationOnThisAlignment, otherAlignmentId, AlignmentSide.Undefined, ref offsetToThisAlignment, ref stationOnOtherAlignment);
        }
        public static bool CalcAlignmentOffsetToThisAlignment(ObjectId thisAlignmentId, double stationOnThisAlignment, ObjectId otherAlignmentId, AlignmentSide enumSide, ref double offsetToThisAlignment, ref double stationOnOtherAlignment)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            TransactionManager tm = db.TransactionManager;
            double distanceToOther = 0;
            bool bRet = false;
            try
            {
                Alignment aliThis = (Alignment)tm.GetObject(thisAlignmentId, OpenMode.ForRead, false, false);
                Alignment aliOther = (Alignment)tm.GetObject(otherAlignmentId, OpenMode.ForRead, false, false);
                // The sign of the result is set below by iSide, from the side of this alignment on
                // which the found point of the other alignment lies.
                aliThis.DistanceToAlignment(stationOnThisAlignment, aliOther, enumSide, ref distanceToOther, ref stationOnOtherAlignment);

                #region deal with side

                double otherAlignmentStart_X = 0;
                double otherAlignmentStart_Y = 0;
                // Point on the other alignment's centerline at the station just found.
                aliOther.PointLocation(stationOnOtherAlignment, 0, ref otherAlignmentStart_X, ref otherAlignmentStart_Y);

                double thisAliStart_X = 0;//this station
                double thisAliStart_Y = 0;
                double thisAliEnd_X = 0;
                double thisAliEnd_Y = 0;

                //Transform into this alignment
                #region calc offsetAngletoThis
                double offsetToMove = 0.1;
                // A 0.1 step along this alignment gives its local direction. Near the end, the
                // step goes backwards so the station stays within EndingStation.
                double terminalStation = stationOnThisAlignment + offsetToMove;
                if (terminalStation > aliThis.EndingStation)
                {
                    offsetToMove = -0.1;
                    terminalStation = stationOnThisAlignment + offsetToMove;
                }
                //Calc min distance and their point to point Direction
                aliThis.PointLocation(stationOnThisAlignment, 0, ref thisAliStart_X, ref thisAliStart_Y);//this alignment station
                aliThis.PointLocation(terminalStation, 0, ref thisAliEnd_X, ref thisAliEnd_Y);

                //Cal vector
                double vectorX = thisAliEnd_X - thisAliStart_X;
                double vectorY = thisAliEnd_Y - thisAliStart_Y;
                double directionVectorX = otherAlignmentStart_X - thisAliStart_X;
                double directionVectorY = otherAlignmentStart_Y - thisAliStart_Y;

                //no sensitive to 180 degree angle
                double crossMultiply = vectorX * directionVectorY - vectorY * directionVectorX;
                double iSide;
                //Do not use atan, cause it's outside 180 degree.

                if (crossMultiply > 0)
                {
                    iSide = -1;
                }
                else
                {
                    iSide = 1;
                }
                // A backward step reverses the tangent, which swaps left and right, so the side is
                // flipped back.
                if (offsetToMove < 0)
                {
                    iSide = -iSide;
                }


                offsetToThisAlignment = distanceToOther * iSide;
                bRet = true;
                #endregion
                #endregion
            }
            catch (Exception)
            {
                // Any failure, such as an id that is not an alignment, returns false.
                // offsetToThisAlignment then keeps its earlier value, while
                // stationOnOtherAlignment may already be set.
                bRet = false;
            }
            return bRet;
        }




    }

}
