// Stand-in for the drawing database of the drawing library (Autodesk RealDWG), which can't be had
// here: the database, its block and layer tables, object ids and transactions, with only the
// members the DWG import (009) calls. It can't read DWG files: ReadDwgFile loads the plain text
// drawing described at the top of DrawingText.cs.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
    }

    public enum FileOpenMode
    {
        OpenForReadAndAllShare,
    }

    public enum UnitsValue
    {
        Undefined,
        Inches,
        Feet,
        Miles,
        Millimeters,
        Meters,
        MicroInches,
    }

    /// <summary>
    /// The services a program gives the library; it names the database the library works on.
    /// </summary>
    public abstract class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public class Database : IDisposable
    {
        private readonly BlockTable blockTable = new BlockTable();
        private readonly LayerTable layerTable = new LayerTable();

        /// <summary>
        /// A database holding model space and layer 0, which ReadDwgFile fills; the stand-in has
        /// no default drawing and no documents, so the arguments change nothing.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (RuntimeSystem.Host == null)
            {
                throw new InvalidOperationException("RuntimeSystem.Initialize must be called before a Database is made.");
            }
            blockTable.Add(new BlockTableRecord(BlockTableRecord.ModelSpace));
            layerTable.Add(new LayerTableRecord("0", Color.FromRgb(255, 255, 255)));
        }

        public UnitsValue Insunits { get; set; }

        public ObjectId BlockTableId => blockTable.ObjectId;

        public ObjectId LayerTableId => layerTable.ObjectId;

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            new DrawingTextReader(this, blockTable, layerTable).Read(fileName);
        }

        /// <summary>
        /// ReadDwgFile has read the whole file already, so there is no input left open.
        /// </summary>
        public void CloseInput(bool closeFile)
        {
        }

        public void Dispose()
        {
            if (HostApplicationServices.WorkingDatabase == this)
            {
                HostApplicationServices.WorkingDatabase = null;
            }
        }
    }

    /// <summary>
    /// Names one object of a database.
    /// </summary>
    public struct ObjectId
    {
        private readonly DBObject target;

        internal ObjectId(DBObject target)
        {
            this.target = target;
        }

        public DBObject GetObject(OpenMode mode)
        {
            return GetObject(mode, false);
        }

        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            return target ?? throw new InvalidOperationException("The object id is null.");
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            return id.GetObject(mode, openErased);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            return id.GetObject(mode, openErased);
        }
    }

    /// <summary>
    /// Objects are only read here, so a transaction has nothing to commit or undo.
    /// </summary>
    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.GetObject(mode);
        }

        public void Dispose()
        {
        }
    }

    public abstract class DBObject : IDisposable
    {
        internal ObjectId ObjectId => new ObjectId(this);

        public RXClass GetRXClass()
        {
            return new RXClass(GetType());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Records by name; names are compared without case.
    /// </summary>
    public abstract class SymbolTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public ObjectId this[string name] =>
            records.TryGetValue(name, out ObjectId id) ? id : throw new KeyNotFoundException("The " + GetType().Name + " has no record named '" + name + "'.");

        internal bool Has(string name)
        {
            return records.ContainsKey(name);
        }

        internal void Add(SymbolTableRecord record)
        {
            records[record.Name] = record.ObjectId;
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        internal SymbolTableRecord(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    /// <summary>
    /// Model space or a block definition: its entities, in the order they were read.
    /// </summary>
    public class BlockTableRecord : SymbolTableRecord
    {
        public const string ModelSpace = "*ModelSpace";

        internal BlockTableRecord(string name) : base(name)
        {
        }

        internal List<ObjectId> Entities { get; } = new List<ObjectId>();

        public UnitsValue Units { get; set; }

        public BlockTableRecordEnumerator GetEnumerator()
        {
            return new BlockTableRecordEnumerator(Entities);
        }
    }

    public class BlockTableRecordEnumerator
    {
        private readonly List<ObjectId> ids;
        private int index = -1;

        internal BlockTableRecordEnumerator(List<ObjectId> ids)
        {
            this.ids = ids;
        }

        public ObjectId Current => ids[index];

        public bool MoveNext()
        {
            return ++index < ids.Count;
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        internal LayerTableRecord(string name, Color color) : base(name)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
