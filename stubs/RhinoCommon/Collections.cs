// Stand-in for Rhino's RhinoCommon, written from the plug-in's calls (own code, not McNeel's).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Collections
{
    /// <summary>A growable list with First/Last and predicate searches.</summary>
    [System.Serializable]
    public class RhinoList<T> : IList<T>
    {
        private readonly List<T> items;

        public RhinoList() { items = new List<T>(); }
        public RhinoList(IEnumerable<T> collection) { items = new List<T>(collection); }
        public RhinoList(RhinoList<T> list) { items = new List<T>(list.items); }

        public int Count => items.Count;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public T First => items.Count > 0 ? items[0] : default(T);
        public T Last => items.Count > 0 ? items[items.Count - 1] : default(T);

        public void Add(T item) => items.Add(item);
        public void AddRange(IEnumerable<T> collection) => items.AddRange(collection);
        public void Insert(int index, T item) => items.Insert(index, item);
        public void InsertRange(int index, IEnumerable<T> collection) => items.InsertRange(index, collection);
        public bool Remove(T item) => items.Remove(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
        public void Clear() => items.Clear();

        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public bool Exists(Predicate<T> match) => items.Exists(match);
        public T Find(Predicate<T> match) => items.Find(match);
        public T FindLast(Predicate<T> match) => items.FindLast(match);
        public int FindIndex(Predicate<T> match) => items.FindIndex(match);
        public RhinoList<T> FindAll(Predicate<T> match) => new RhinoList<T>(items.FindAll(match));
        public void ForEach(Action<T> action) => items.ForEach(action);
        public T[] ToArray() => items.ToArray();

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        bool ICollection<T>.IsReadOnly => false;
        void ICollection<T>.CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
    }

    /// <summary>Keyed values that can be written to and read from an archive.</summary>
    public class ArchivableDictionary
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly List<string> order = new List<string>();

        public ArchivableDictionary() { }

        /// <summary>The stored value (boxed), or null when the key is missing.</summary>
        public object this[string key] => key != null && values.TryGetValue(key, out var v) ? v : null;

        public bool ContainsKey(string key) => key != null && values.ContainsKey(key);

        /// <summary>The keys, in the order they were first set.</summary>
        public ICollection<string> Keys => order;

        /// <summary>The sub-dictionary under the key, or defaultValue itself when there is none.</summary>
        public ArchivableDictionary GetDictionary(string key, ArchivableDictionary defaultValue)
            => this[key] as ArchivableDictionary ?? defaultValue;

        private bool Store(string key, object value)
        {
            if (key == null) return false;
            if (!values.ContainsKey(key)) order.Add(key);
            values[key] = value;
            return true;
        }

        public bool Set(string key, bool val) => Store(key, val);
        public bool Set(string key, int val) => Store(key, val);
        public bool Set(string key, uint val) => Store(key, val);
        public bool Set(string key, double val) => Store(key, val);
        public bool Set(string key, string val) => Store(key, val);
        public bool Set(string key, Guid val) => Store(key, val);
        public bool Set(string key, Color val) => Store(key, val);
        public bool Set(string key, Point3d val) => Store(key, val);
        public bool Set(string key, Plane val) => Store(key, val);
        public bool Set(string key, IEnumerable<double> val) => val != null && Store(key, val.ToArray());
        public bool Set(string key, ObjRef val) => val != null && Store(key, new ObjRef(val.ObjectId));
        public bool Set(string key, ArchivableDictionary val) => val != null && Store(key, val);
        /// <summary>Stores a copy of the geometry.</summary>
        public bool Set(string key, GeometryBase val) => val != null && Store(key, val.DuplicateGeometry());

        // ---- own archive format: count, then (key, type tag, value) ------------------

        private enum Kind : byte { Bool = 1, Int, UInt, Double, String, Guid, Color, Point3d, Plane, Doubles, ObjRef, Dictionary, Geometry, Null }

        /// <summary>
        /// Unlike RhinoCommon, which stores a dictionary in Rhino's own archive format, this stub
        /// writes a plain BinaryWriter layout that only Read below can load.
        /// </summary>
        internal void Write(BinaryWriter w)
        {
            w.Write(order.Count);
            foreach (var key in order)
            {
                w.Write(key);
                switch (values[key])
                {
                    case bool b: w.Write((byte)Kind.Bool); w.Write(b); break;
                    case int i: w.Write((byte)Kind.Int); w.Write(i); break;
                    case uint u: w.Write((byte)Kind.UInt); w.Write(u); break;
                    case double d: w.Write((byte)Kind.Double); w.Write(d); break;
                    case string s: w.Write((byte)Kind.String); w.Write(s); break;
                    case Guid g: w.Write((byte)Kind.Guid); w.Write(g.ToByteArray()); break;
                    case Color c: w.Write((byte)Kind.Color); w.Write(c.ToArgb()); break;
                    case Point3d p: w.Write((byte)Kind.Point3d); GeometryBase.WritePoint(w, p); break;
                    case Plane pl:
                        w.Write((byte)Kind.Plane);
                        GeometryBase.WritePoint(w, pl.Origin);
                        foreach (var axis in new[] { pl.XAxis, pl.YAxis, pl.ZAxis }) { w.Write(axis.X); w.Write(axis.Y); w.Write(axis.Z); }
                        break;
                    case double[] ds: w.Write((byte)Kind.Doubles); w.Write(ds.Length); foreach (var d in ds) w.Write(d); break;
                    case ObjRef r: w.Write((byte)Kind.ObjRef); w.Write(r.ObjectId.ToByteArray()); break;
                    case ArchivableDictionary sub: w.Write((byte)Kind.Dictionary); sub.Write(w); break;
                    case GeometryBase geo: w.Write((byte)Kind.Geometry); geo.Write(w); break;
                    default: w.Write((byte)Kind.Null); break;
                }
            }
        }

        internal static ArchivableDictionary Read(BinaryReader r)
        {
            var dict = new ArchivableDictionary();
            int n = r.ReadInt32();
            for (int k = 0; k < n; k++)
            {
                string key = r.ReadString();
                object value;
                switch ((Kind)r.ReadByte())
                {
                    case Kind.Bool: value = r.ReadBoolean(); break;
                    case Kind.Int: value = r.ReadInt32(); break;
                    case Kind.UInt: value = r.ReadUInt32(); break;
                    case Kind.Double: value = r.ReadDouble(); break;
                    case Kind.String: value = r.ReadString(); break;
                    case Kind.Guid: value = new Guid(r.ReadBytes(16)); break;
                    case Kind.Color: value = Color.FromArgb(r.ReadInt32()); break;
                    case Kind.Point3d: value = GeometryBase.ReadPoint(r); break;
                    case Kind.Plane:
                        var o = GeometryBase.ReadPoint(r);
                        var x = new Vector3d(GeometryBase.ReadPoint(r));
                        var y = new Vector3d(GeometryBase.ReadPoint(r));
                        var z = new Vector3d(GeometryBase.ReadPoint(r));
                        value = new Plane { Origin = o, XAxis = x, YAxis = y, ZAxis = z };
                        break;
                    case Kind.Doubles:
                        var ds = new double[r.ReadInt32()];
                        for (int i = 0; i < ds.Length; i++) ds[i] = r.ReadDouble();
                        value = ds;
                        break;
                    case Kind.ObjRef: value = new ObjRef(new Guid(r.ReadBytes(16))); break;
                    case Kind.Dictionary: value = Read(r); break;
                    case Kind.Geometry: value = GeometryBase.Read(r); break;
                    case Kind.Null: value = null; break;
                    default: throw new InvalidDataException("Unknown value kind in archive.");
                }
                dict.Store(key, value);
            }
            return dict;
        }
    }
}
