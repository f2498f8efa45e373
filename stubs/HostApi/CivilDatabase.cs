// Stand-in for the civil host's drawing objects (Autodesk.Civil, Autodesk.Civil.DatabaseServices):
// corridor points, links and shapes, and a plain drawing model: one straight alignment along the
// X axis (station = X, offset = Y), its entities given as station ranges, superelevation critical
// stations with cross slopes, one ground surface given as a cross-section that holds at every
// station, and offset/elevation targets given as values. Every answer is computed from those
// inputs. The setters marked "host" are for the program that plays the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil
{
    public class CivilException : Exception
    {
        public CivilException(string message) : base(message) { }
    }

    public class PointNotOnEntityException : CivilException
    {
        public PointNotOnEntityException(string message) : base(message) { }
    }

    public class NamespaceMarker { }
}

namespace Autodesk.Civil.Land { public class NamespaceMarker { } }
namespace Autodesk.Civil.Geometry { public class NamespaceMarker { } }
namespace Autodesk.Civil.DatabaseServices.Styles { public class NamespaceMarker { } }

namespace Autodesk.Civil.DatabaseServices
{
    public enum AlignmentSide { Left, Right, Both, Undefined }

    public enum CorridorLinkDisplay { Normal, BypassSurface, NotDisplayed, ExtendedCrossSectionExtents }

    public enum SECriticalStationType
    {
        StartNormalCrownTangent, EndNormalCrownTangent, StartTransition, StartDevelopSuperelevation,
        EndDevelopSuperelevation
    }

    public enum SuperelevationCrossSegmentType
    {
        LeftInLaneCrossSlope, LeftOutLaneCrossSlope, LeftInShoulderCrossSlope, LeftOutShoulderCrossSlope,
        RightInLaneCrossSlope, RightOutLaneCrossSlope, RightInShoulderCrossSlope, RightOutShoulderCrossSlope
    }

    public enum AlignmentEntityType
    {
        Line, Arc, Spiral, LineSpiral, SpiralLine, SpiralCurve, CurveSpiral, SpiralSpiral, SpiralCurveSpiral,
        SpiralLineSpiral, SpiralSpiralCurve, CurveSpiralSpiral, SpiralSpiralCurveSpiralSpiral,
        SpiralCurveSpiralCurveSpiral, SpiralCurveSpiralSpiralCurveSpiral
    }

    public interface IPoint
    {
        double Station { get; set; }
        double Offset { get; set; }
        double Elevation { get; set; }
    }

    public class PointInMem : IPoint
    {
        public double Station { get; set; }
        public double Offset { get; set; }
        public double Elevation { get; set; }
    }

    /// <summary>A corridor point of the section being drawn.</summary>
    public class Point
    {
        public double Station { get; internal set; }
        public double Offset { get; set; }
        public double Elevation { get; set; }
        public int Index { get; internal set; }
        public string[] Codes { get; internal set; }
    }

    public class Link
    {
        public Point[] Points { get; internal set; }
        public string[] Codes { get; internal set; }
        public CorridorLinkDisplay Display { get; internal set; }
        public int Index { get; internal set; }
    }

    public class Shape
    {
        public Link[] Links { get; internal set; }
        public string Code { get; internal set; }
    }

    /// <summary>Items of one kind, in the order added.</summary>
    public abstract class CorridorItems<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PointCollection : CorridorItems<Point>
    {
        internal double Station;
        public Point Add(double offset, double elevation, params string[] codes)
        {
            var p = new Point { Offset = offset, Elevation = elevation, Codes = codes, Index = Items.Count, Station = Station };
            Items.Add(p);
            return p;
        }
    }

    public class LinkCollection : CorridorItems<Link>
    {
        public Link Add(Point startPoint, Point endPoint, params string[] codes) =>
            Add(startPoint, endPoint, codes, CorridorLinkDisplay.Normal);
        public Link Add(Point startPoint, Point endPoint, string[] codes, CorridorLinkDisplay display)
        {
            if (startPoint == null || endPoint == null)
                throw new ArgumentNullException(startPoint == null ? "startPoint" : "endPoint");
            var l = new Link { Points = new[] { startPoint, endPoint }, Codes = codes, Display = display, Index = Items.Count };
            Items.Add(l);
            return l;
        }
    }

    public class ShapeCollection : CorridorItems<Shape>
    {
        public Shape Add(Link[] links, string code)
        {
            var s = new Shape { Links = links.ToArray(), Code = code };
            Items.Add(s);
            return s;
        }
    }

    public class SampledSectionLink
    {
        public double StartPointOffset { get; internal set; }
        public double StartPointElevation { get; internal set; }
    }

    public class SampledSectionLinkCollection : CorridorItems<SampledSectionLink>
    {
    }

    /// <summary>An offset target: a line parallel to the alignment at a given offset.</summary>
    public class WidthOffsetTarget
    {
        public WidthOffsetTarget(double offset) { Offset = offset; }
        public double Offset { get; }

        private double Locate(ObjectId alignmentId, double station, ref double x, ref double y)
        {
            Alignment.Open(alignmentId).PointLocation(station, Offset, ref x, ref y);
            return Offset;
        }
        public double GetDistanceToAlignment(ObjectId alignmentId, double station, ref double x, ref double y) =>
            Locate(alignmentId, station, ref x, ref y);
        public double GetDistanceToAlignment(ObjectId alignmentId, double station, AlignmentSide side, ref double x, ref double y) =>
            Locate(alignmentId, station, ref x, ref y);
    }

    /// <summary>An elevation target: a profile at a constant elevation.</summary>
    public class SlopeElevationTarget
    {
        public SlopeElevationTarget(double elevation) { Elevation = elevation; }
        public double Elevation { get; }
        public double GetElevation(ObjectId alignmentId, double station)
        {
            Alignment.Open(alignmentId);
            return Elevation;
        }
    }

    /// <summary>
    /// The existing ground: one cross-section of (offset, elevation) pairs, sorted by offset, that
    /// holds at every station of the straight alignment (offset = Y).
    /// </summary>
    public class Surface : DBObject
    {
        private readonly double[] _offsets, _elevations;

        public Surface(IEnumerable<KeyValuePair<double, double>> section)
        {
            var pairs = section.OrderBy(p => p.Key).ToArray();
            _offsets = pairs.Select(p => p.Key).ToArray();
            _elevations = pairs.Select(p => p.Value).ToArray();
        }

        internal double ElevationAtOffset(double offset)
        {
            if (_offsets.Length == 0 || offset < _offsets[0] || offset > _offsets[_offsets.Length - 1])
                throw new PointNotOnEntityException("The point is not on the surface");
            int i = 0;
            while (i < _offsets.Length - 2 && offset > _offsets[i + 1]) i++;
            if (_offsets.Length == 1) return _elevations[0];
            double t = (offset - _offsets[i]) / (_offsets[i + 1] - _offsets[i]);
            return _elevations[i] + t * (_elevations[i + 1] - _elevations[i]);
        }

        /// <summary>Ground vertices strictly between two offsets, in the order from start to end.</summary>
        internal IEnumerable<KeyValuePair<double, double>> VerticesBetween(double start, double end)
        {
            var inner = Enumerable.Range(0, _offsets.Length)
                .Where(i => _offsets[i] > Math.Min(start, end) && _offsets[i] < Math.Max(start, end))
                .Select(i => new KeyValuePair<double, double>(_offsets[i], _elevations[i]));
            return start <= end ? inner : inner.Reverse();
        }

        public double FindElevationAtXY(double x, double y) => ElevationAtOffset(y);

        /// <summary>The first point where the ray meets the ground; throws when it meets none.</summary>
        public Point3d GetIntersectionPoint(Point3d startPoint, Vector3d direction)
        {
            // The ground does not change along X, so the crossing is found in the (Y, Z) plane.
            double best = double.MaxValue;
            for (int i = 0; i < _offsets.Length - 1; i++)
            {
                var hit = Line2d.Meet(new Point2d(startPoint.Y, startPoint.Z), new Vector2d(direction.Y, direction.Z),
                    new Point2d(_offsets[i], _elevations[i]), new Vector2d(_offsets[i + 1] - _offsets[i], _elevations[i + 1] - _elevations[i]));
                if (hit != null && hit[0] >= 0 && hit[1] >= -1e-12 && hit[1] <= 1 + 1e-12)
                    best = Math.Min(best, hit[0]);
            }
            if (direction.Y == 0 && direction.Z != 0)
            {
                double t = (ElevationAtOffset(startPoint.Y) - startPoint.Z) / direction.Z;
                if (t >= 0) best = Math.Min(best, t);
            }
            if (best == double.MaxValue)
                throw new PointNotOnEntityException("The ray does not meet the surface");
            return new Point3d(startPoint.X + best * direction.X, startPoint.Y + best * direction.Y, startPoint.Z + best * direction.Z);
        }
    }

    public class SuperelevationCriticalStation
    {
        public SuperelevationCriticalStation(double station, SECriticalStationType stationType)
        {
            Station = station;
            StationType = stationType;
        }
        public double Station { get; }
        public SECriticalStationType StationType { get; }
        /// <summary>host: the cross slope of each segment type at this station.</summary>
        public Dictionary<SuperelevationCrossSegmentType, double> CrossSlopes { get; } = new Dictionary<SuperelevationCrossSegmentType, double>();
    }

    public class SuperelevationCriticalStationCollection : CorridorItems<SuperelevationCriticalStation>
    {
        /// <summary>host</summary>
        public void Add(SuperelevationCriticalStation station) { Items.Add(station); }
    }
}
