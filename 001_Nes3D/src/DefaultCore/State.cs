using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Nes3D.DefaultCore
{
    /// <summary>
    /// Writes and reads the value fields (int, bool, byte, ushort, float, byte[], int[]) of a core part in
    /// declaration order for save states, and recurses into fields whose class is nested in the part.
    /// Fields marked [NonSerialized] and other references are left out. A short stream throws.
    /// </summary>
    static class State
    {
        static readonly Type[] kinds = { typeof(int), typeof(bool), typeof(byte), typeof(ushort), typeof(float), typeof(byte[]), typeof(int[]) };
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type t)
        {
            return fields.GetOrAdd(t, k => k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && (kinds.Contains(f.FieldType) || f.FieldType.DeclaringType == k))
                .OrderBy(f => f.MetadataToken).ToArray());
        }

        public static void Save(BinaryWriter w, object o)
        {
            foreach (var f in Fields(o.GetType()))
            {
                switch (f.GetValue(o))
                {
                    case int v: w.Write(v); break;
                    case bool v: w.Write(v); break;
                    case byte v: w.Write(v); break;
                    case ushort v: w.Write(v); break;
                    case float v: w.Write(v); break;
                    case byte[] v: w.Write(v); break;
                    case int[] v: foreach (var i in v) w.Write(i); break;
                    case object v: Save(w, v); break;
                }
            }
        }

        public static void Load(BinaryReader r, object o)
        {
            foreach (var f in Fields(o.GetType()))
            {
                switch (f.GetValue(o))
                {
                    case int: f.SetValue(o, r.ReadInt32()); break;
                    case bool: f.SetValue(o, r.ReadBoolean()); break;
                    case byte: f.SetValue(o, r.ReadByte()); break;
                    case ushort: f.SetValue(o, r.ReadUInt16()); break;
                    case float: f.SetValue(o, r.ReadSingle()); break;
                    case byte[] v:
                        var b = r.ReadBytes(v.Length);
                        if (b.Length != v.Length)
                            throw new EndOfStreamException("Save state is truncated");
                        b.CopyTo(v, 0);
                        break;
                    case int[] v: for (int i = 0; i < v.Length; i++) v[i] = r.ReadInt32(); break;
                    case object v: Load(r, v); break;
                }
            }
        }

        /// <summary>
        /// Throws when a loaded value is out of its range (a damaged state).
        /// </summary>
        public static void Check(bool ok)
        {
            if (!ok)
                throw new InvalidDataException("Save state is damaged");
        }
    }
}
