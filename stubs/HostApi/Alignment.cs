// Stand-in for the civil host's alignment (Autodesk.Civil.DatabaseServices): a straight alignment
// along the X axis, so PointLocation(station, offset) = (station, offset). Its entities are given
// as station ranges: arcs with a radius, and tangents filling the gaps between them.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices
{
    public class Alignment : DBObject
    {
        /// <summary>host: a straight alignment from startStation to endStation with the given arcs (start, end, radius).</summary>
        public Alignment(double startStation, double endStation, IEnumerable<double[]> arcs)
        {
            StartingStation = startStation;
            EndingStation = endStation;
            var entities = new List<AlignmentEntity>();
            double at = startStation;
            foreach (var arc in arcs.OrderBy(a => a[0]))
            {
                if (arc[0] > at) entities.Add(new AlignmentLine(at, arc[0]));
                entities.Add(new AlignmentArc(arc[0], arc[1], arc[2]));
                at = arc[1];
            }
            if (at < endStation) entities.Add(new AlignmentLine(at, endStation));
            for (int i = 0; i < entities.Count; i++)
            {
                entities[i].EntityId = i + 1;
                entities[i].EntityBefore = i;
                entities[i].EntityAfter = i + 2 <= entities.Count ? i + 2 : 0;
            }
            Entities = new AlignmentEntityCollection(entities);
        }

        internal static Alignment Open(ObjectId id) =>
            (Alignment)HostApplicationServices.WorkingDatabase.TransactionManager.GetObject(id, OpenMode.ForRead);

        public double StartingStation { get; }
        public double EndingStation { get; }
        public AlignmentEntityCollection Entities { get; }
        public SuperelevationCriticalStationCollection SuperelevationCriticalStations { get; } = new SuperelevationCriticalStationCollection();

        /// <summary>
        /// Civil 3D's alignment maps station and offset through its horizontal geometry; this stub
        /// copies them, so the arcs given to the constructor never bend the result.
        /// </summary>
        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            easting = station;
            northing = offset;
        }

        /// <summary>
        /// Likewise the inverse of PointLocation: Civil 3D projects the point onto the alignment's
        /// geometry, while this stub just copies X to station and Y to offset.
        /// </summary>
        public void StationOffset(double easting, double northing, ref double station, ref double offset)
        {
            station = easting;
            offset = northing;
        }

        /// <summary>The drawing holds one alignment, so the other one is this one: distance 0 at the same station.</summary>
        public void DistanceToAlignment(double station, Alignment alignmentTo, AlignmentSide side, ref double distance, ref double stationOnAlignmentTo)
        {
            // Civil 3D measures the distance to alignmentTo on the given side; this stub ignores
            // both arguments.
            distance = 0;
            stationOnAlignmentTo = station;
        }

        /// <summary>Interpolates linearly between the critical stations that give this segment's slope.</summary>
        public double GetCrossSlopeAtStation(double station, SuperelevationCrossSegmentType segmentType, bool flag)
        {
            var known = SuperelevationCriticalStations.Items.Where(s => s.CrossSlopes.ContainsKey(segmentType))
                .OrderBy(s => s.Station).ToList();
            if (known.Count == 0)
                throw new InvalidOperationException("The alignment has no superelevation for " + segmentType);
            if (station <= known[0].Station) return known[0].CrossSlopes[segmentType];
            for (int i = 0; i < known.Count - 1; i++)
            {
                if (station <= known[i + 1].Station)
                {
                    double a = known[i].CrossSlopes[segmentType], b = known[i + 1].CrossSlopes[segmentType];
                    return a + (b - a) * (station - known[i].Station) / (known[i + 1].Station - known[i].Station);
                }
            }
            return known[known.Count - 1].CrossSlopes[segmentType];
        }
    }

    public class AlignmentEntityCollection
    {
        private readonly List<AlignmentEntity> _entities;
        internal AlignmentEntityCollection(List<AlignmentEntity> entities) { _entities = entities; }

        public AlignmentEntity EntityAtId(int entityId)
        {
            var e = _entities.FirstOrDefault(x => x.EntityId == entityId);
            if (e == null) throw new ArgumentException("No entity " + entityId);
            return e;
        }

        /// <summary>Null outside the alignment.</summary>
        public AlignmentEntity EntityAtStation(double station) =>
            _entities.FirstOrDefault(e => station >= ((AlignmentCurve)e).StartStation && station <= ((AlignmentCurve)e).EndStation);
    }

    public class AlignmentEntity
    {
        public int EntityId { get; internal set; }
        public AlignmentEntityType EntityType { get; protected set; }
        /// <summary>The id of the next entity, 0 for none.</summary>
        public int EntityAfter { get; internal set; }
        /// <summary>The id of the previous entity, 0 for none.</summary>
        public int EntityBefore { get; internal set; }
    }

    public class AlignmentCurve : AlignmentEntity
    {
        internal AlignmentCurve(double startStation, double endStation) { StartStation = startStation; EndStation = endStation; }
        public double StartStation { get; }
        public double EndStation { get; }
        public double Length => EndStation - StartStation;
    }

    public class AlignmentLine : AlignmentCurve
    {
        internal AlignmentLine(double startStation, double endStation) : base(startStation, endStation) { EntityType = AlignmentEntityType.Line; }
    }

    public class AlignmentArc : AlignmentCurve
    {
        internal AlignmentArc(double startStation, double endStation, double radius) : base(startStation, endStation)
        {
            EntityType = AlignmentEntityType.Arc;
            Radius = radius;
        }
        public double Radius { get; }
    }

    // The spiral groups: the host in this project builds none of them (only tangents and arcs).
    public class AlignmentSpiral : AlignmentCurve
    {
        internal AlignmentSpiral(double startStation, double endStation) : base(startStation, endStation) { EntityType = AlignmentEntityType.Spiral; }
    }

    public class AlignmentSCS : AlignmentCurve
    {
        internal AlignmentSCS(double startStation, double endStation) : base(startStation, endStation) { EntityType = AlignmentEntityType.SpiralCurveSpiral; }
        public AlignmentSubEntitySpiral SpiralIn { get; internal set; }
        public AlignmentSubEntityArc Arc { get; internal set; }
        public AlignmentSubEntitySpiral SpiralOut { get; internal set; }
    }

    public class AlignmentSTS : AlignmentEntity
    {
        public AlignmentSubEntitySpiral SpiralIn { get; internal set; }
        public AlignmentSubEntityLine Tangent { get; internal set; }
        public AlignmentSubEntitySpiral SpiralOut { get; internal set; }
    }

    public class AlignmentSSCSS : AlignmentEntity
    {
        public AlignmentSubEntitySpiral Spiral1 { get; internal set; }
        public AlignmentSubEntitySpiral Spiral2 { get; internal set; }
        public AlignmentSubEntityArc Arc { get; internal set; }
        public AlignmentSubEntitySpiral Spiral3 { get; internal set; }
        public AlignmentSubEntitySpiral Spiral4 { get; internal set; }
    }

    public class AlignmentSCSCS : AlignmentEntity
    {
        public AlignmentSubEntitySpiral Spiral1 { get; internal set; }
        public AlignmentSubEntityArc Arc1 { get; internal set; }
        public AlignmentSubEntitySpiral Spiral2 { get; internal set; }
        public AlignmentSubEntityArc Arc2 { get; internal set; }
        public AlignmentSubEntitySpiral Spiral3 { get; internal set; }
    }

    public class AlignmentSCSSCS : AlignmentEntity
    {
        public AlignmentSubEntitySpiral Spiral1 { get; internal set; }
        public AlignmentSubEntityArc Arc1 { get; internal set; }
        public AlignmentSubEntitySpiral Spiral2 { get; internal set; }
        public AlignmentSubEntitySpiral Spiral3 { get; internal set; }
        public AlignmentSubEntityArc Arc2 { get; internal set; }
        public AlignmentSubEntitySpiral Spiral4 { get; internal set; }
    }

    public class AlignmentSubEntityLine
    {
        public double StartStation { get; internal set; }
        public double EndStation { get; internal set; }
    }

    public class AlignmentSubEntityArc
    {
        public double StartStation { get; internal set; }
        public double EndStation { get; internal set; }
        public double Radius { get; internal set; }
    }

    public class AlignmentSubEntitySpiral
    {
        public double StartStation { get; internal set; }
        public double EndStation { get; internal set; }
        public double Length => EndStation - StartStation;
    }
}
