// Stand-in for the CAD host's application, command and drawing-database API
// (Autodesk.AutoCAD.Runtime, ApplicationServices, EditorInput, DatabaseServices). A plain stand-in:
// the drawing is an in-memory table of objects, and the command line only queues what is sent
// to it (it runs no LISP). The setters marked "host" are for the program that plays the host.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    using Autodesk.AutoCAD.EditorInput;

    public class Application
    {
    }

    public class Document
    {
        /// <summary>host: the strings queued on the command line, in order.</summary>
        public List<string> Queued { get; } = new List<string>();
        public Editor Editor { get; } = new Editor();
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Queued.Add(command);
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; } = new Document();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct ObjectId
    {
        private readonly long _handle;
        public ObjectId(long handle) { _handle = handle; }
        public static ObjectId Null => new ObjectId(0);
        public override string ToString() => "(" + _handle + ")";
    }

    public enum OpenMode { ForRead, ForWrite }

    public class DBObject
    {
        public ObjectId Id { get; internal set; }
    }

    public class TransactionManager
    {
        private readonly Database _db;
        internal TransactionManager(Database db) { _db = db; }
        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            DBObject obj;
            if (!_db.Objects.TryGetValue(id, out obj))
                throw new ArgumentException("Object " + id + " is not in the drawing");
            return obj;
        }
    }

    public class Database
    {
        internal readonly Dictionary<ObjectId, DBObject> Objects = new Dictionary<ObjectId, DBObject>();
        public Database()
        {
            TransactionManager = new TransactionManager(this);
            var table = new BlockTable();
            BlockTableId = Add(table);
            table.Records[BlockTableRecord.ModelSpace] = Add(new BlockTableRecord());
        }
        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }

        /// <summary>host: puts an object into the drawing and gives its id.</summary>
        public ObjectId Add(DBObject obj)
        {
            obj.Id = new ObjectId(Objects.Count + 1);
            Objects[obj.Id] = obj;
            return obj.Id;
        }
    }

    public class HostApplicationServices
    {
        /// <summary>host: the drawing the commands and subassemblies work on.</summary>
        public static Database WorkingDatabase { get; set; } = new Database();
    }

    public class BlockTable : DBObject
    {
        internal readonly Dictionary<string, ObjectId> Records = new Dictionary<string, ObjectId>();
        public ObjectId this[string key] => Records[key];
    }

    public class BlockTableRecord : DBObject
    {
        public static string ModelSpace => "*Model_Space";
    }
}

namespace Autodesk.AutoCAD.Interop
{
    /// <summary>Stand-in for the COM automation interface; no members are used.</summary>
    public interface AcadApplication
    {
    }
}

namespace VBA
{
    /// <summary>Stand-in for the VBA runtime's global object; no members are used.</summary>
    public interface Global
    {
    }

    public class GlobalClass : Global
    {
    }
}

namespace Autodesk.Aec.Geometry { public class NamespaceMarker { } }
namespace Autodesk.Aec.Modeler { public class NamespaceMarker { } }
