// Stand-in for the civil host's corridor runtime (Autodesk.Civil.Runtime,
// Autodesk.Civil.ApplicationServices): the corridor state a subassembly draws into, with its
// parameter collections, its points, links and shapes, and the recorded errors. A plain stand-in:
// it answers from the drawing model in CivilDatabase.cs. The setters marked "host" are for the
// program that plays the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Civil.Runtime
{
    public enum CorridorMode { None = 0, Layout = 1, Design = 2 }

    public enum CorridorErrorLevel { Warning, Error }

    public enum CorridorError
    {
        None = 0,
        ApplicationError = unchecked((int)0x80040001),
        AssemblyParamIncompatible,
        DataError,
        ErrorInCode,
        InputParamError,
        InvalidProfileDesignElevationTargetId,
        InvalidValue,
        StrokeFailed,
        SubassemblyError,
        ValueShouldNotBeLessThanOrEqualToZero,
        ValueShouldNotBeLessThanZero,
        ValueTooSmall
    }

    public enum ParamAccessType { Input, Output, Write }

    public enum TypeInfoDouble { None, Slope, TypeSlope, RelativeHWaylineOffset, HWSlopeElevation }

    public enum TypeInfoLong { None }

    public enum ParamLogicalNameType { None = 0, Surface = 1, OffsetTarget = 4, ElevationTarget = 5 }

    public interface IParam
    {
        ParamAccessType Access { get; set; }
        string DisplayName { get; set; }
    }

    public abstract class Param<T> : IParam
    {
        public string Key { get; internal set; }
        public T Value { get; internal set; }
        public ParamAccessType Access { get; set; }
        public string DisplayName { get; set; }
    }

    public class ParamLong : Param<int>
    {
        public TypeInfoLong TypeInfo { get; set; }
    }

    public class ParamDouble : Param<double>
    {
        public TypeInfoDouble TypeInfo { get; set; }
    }

    public class ParamString : Param<string> { }

    public class ParamPoint : Param<double[]>
    {
        public double Station => Value[0];
        public double Offset => Value[1];
    }

    public class ParamSurface : Param<ObjectId> { }

    public class ParamOffsetTarget : Param<WidthOffsetTarget> { }

    public class ParamElevationTarget : Param<SlopeElevationTarget> { }

    /// <summary>Parameters by name, in the order first added; Add replaces the value of a known name.</summary>
    public class ParamCollection<TParam, T> : IEnumerable<TParam> where TParam : Param<T>, new()
    {
        private readonly List<TParam> _items = new List<TParam>();

        public TParam Add(string name, T value)
        {
            TParam p = _items.FirstOrDefault(x => x.Key == name);
            if (p == null)
            {
                p = new TParam { Key = name };
                _items.Add(p);
            }
            p.Value = value;
            return p;
        }

        public TParam this[string name] =>
            _items.FirstOrDefault(x => x.Key == name) ?? throw new ArgumentException("No parameter named " + name);

        public T Value(string name) => this[name].Value;

        public IEnumerator<TParam> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ParamLongCollection : ParamCollection<ParamLong, int> { }
    public class ParamDoubleCollection : ParamCollection<ParamDouble, double> { }
    public class ParamStringCollection : ParamCollection<ParamString, string> { }
    public class ParamPointCollection : ParamCollection<ParamPoint, double[]> { }
    public class ParamSurfaceCollection : ParamCollection<ParamSurface, ObjectId> { }
    public class ParamOffsetTargetCollection : ParamCollection<ParamOffsetTarget, WidthOffsetTarget> { }
    public class ParamElevationTargetCollection : ParamCollection<ParamElevationTarget, SlopeElevationTarget> { }

    public class RecordedError
    {
        public CorridorError Error;
        public CorridorErrorLevel Level;
        public string Message;
        public string Source;
    }

    public class CorridorState
    {
        /// <summary>host: the section's mode and where the assembly is attached.</summary>
        public CorridorMode Mode { get; set; } = CorridorMode.Layout;
        public ObjectId CurrentAlignmentId { get; set; }
        public ObjectId CurrentBaselineId { get; set; }
        public double CurrentStation { get { return Points.Station; } set { Points.Station = value; } }
        public double CurrentOffset { get; set; }
        public double CurrentElevation { get; set; }
        public bool CurrentAlignmentIsOffsetAlignment { get; set; }
        public bool CurrentAssemblyOffsetIsFixed { get; set; }
        public double CurrentAssemblyFixedOffset { get; set; }
        public double CurrentAssemblyFixedElevation { get; set; }

        public ParamLongCollection ParamsLong { get; } = new ParamLongCollection();
        public ParamDoubleCollection ParamsDouble { get; } = new ParamDoubleCollection();
        public ParamStringCollection ParamsString { get; } = new ParamStringCollection();
        public ParamPointCollection ParamsPoint { get; } = new ParamPointCollection();
        public ParamSurfaceCollection ParamsSurface { get; } = new ParamSurfaceCollection();
        public ParamOffsetTargetCollection ParamsOffsetTarget { get; } = new ParamOffsetTargetCollection();
        public ParamElevationTargetCollection ParamsElevationTarget { get; } = new ParamElevationTargetCollection();

        public PointCollection Points { get; } = new PointCollection();
        public LinkCollection Links { get; } = new LinkCollection();
        public ShapeCollection Shapes { get; } = new ShapeCollection();

        /// <summary>host: the warnings and errors recorded while drawing.</summary>
        public List<RecordedError> Errors { get; } = new List<RecordedError>();

        public void RecordError(CorridorError error, CorridorErrorLevel level, string message, string source, bool flag)
        {
            Errors.Add(new RecordedError { Error = error, Level = level, Message = message, Source = source });
        }

        private static Surface OpenSurface(ObjectId id) =>
            (Surface)HostApplicationServices.WorkingDatabase.TransactionManager.GetObject(id, OpenMode.ForRead);

        public void SoeToXyz(ObjectId alignmentId, double station, double offset, double elevation, ref double x, ref double y, ref double z)
        {
            Alignment.Open(alignmentId).PointLocation(station, offset, ref x, ref y);
            z = elevation;
        }

        public void XyzToSoe(ObjectId alignmentId, double x, double y, double z, ref double station, ref double offset, ref double elevation)
        {
            Alignment.Open(alignmentId).StationOffset(x, y, ref station, ref offset);
            elevation = z;
        }

        public bool IsAboveSurface(ObjectId surfaceId, ObjectId alignmentId, IPoint point)
        {
            double x = 0, y = 0;
            Alignment.Open(alignmentId).PointLocation(point.Station, point.Offset, ref x, ref y);
            return point.Elevation > OpenSurface(surfaceId).FindElevationAtXY(x, y);
        }

        /// <summary>
        /// Follows the slope (rise per unit of run) from the point to the right or to the left until
        /// it meets the ground; null when it does not.
        /// </summary>
        public IPoint IntersectSurface(ObjectId surfaceId, ObjectId alignmentId, IPoint fromPoint, bool toRight, double slope)
        {
            double x = 0, y = 0;
            Alignment.Open(alignmentId).PointLocation(fromPoint.Station, fromPoint.Offset, ref x, ref y);
            var dir = new Autodesk.AutoCAD.Geometry.Vector3d(0, toRight ? 1 : -1, slope);
            try
            {
                var hit = OpenSurface(surfaceId).GetIntersectionPoint(new Autodesk.AutoCAD.Geometry.Point3d(x, y, fromPoint.Elevation), dir);
                return new PointInMem { Station = fromPoint.Station, Offset = hit.Y, Elevation = hit.Z };
            }
            catch (PointNotOnEntityException)
            {
                return null;
            }
        }

        /// <summary>The ground's links between the two points' offsets, each with its start offset and elevation.</summary>
        public SampledSectionLinkCollection SampleSection(ObjectId surfaceId, ObjectId alignmentId, IPoint startPoint, IPoint endPoint)
        {
            // The alignment is opened but the station plays no part: the surface is read by offset
            // alone. Civil 3D samples the surface across the section at the points' station.
            Alignment.Open(alignmentId);
            Surface surface = OpenSurface(surfaceId);
            var result = new SampledSectionLinkCollection();
            result.Items.Add(new SampledSectionLink { StartPointOffset = startPoint.Offset, StartPointElevation = surface.ElevationAtOffset(startPoint.Offset) });
            foreach (var v in surface.VerticesBetween(startPoint.Offset, endPoint.Offset))
                result.Items.Add(new SampledSectionLink { StartPointOffset = v.Key, StartPointElevation = v.Value });
            return result;
        }
    }
}

namespace Autodesk.Civil.ApplicationServices
{
    using Autodesk.Civil.Runtime;

    public class CivilDocument
    {
        /// <summary>host: the corridor state of the section being drawn.</summary>
        public CorridorState CorridorState { get; set; } = new CorridorState();
    }

    public class CivilApplication
    {
        public static CivilDocument ActiveDocument { get; } = new CivilDocument();
    }
}
