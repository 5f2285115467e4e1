/*
 * Wraps a Unity Vector2 in a class serializable by protobuf-net as tags 1 (x) and 2 (y), with the
 * properties writing straight into the wrapped struct. It converts implicitly to Vector2 or
 * Vector3, and IL2CPP null and array-bounds checks are turned off for its code.
 */
using System;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;

namespace Nes3D.Utils
{
    [Serializable]
    [Il2CppSetOption(Option.NullChecks, false)]
    [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    [ProtoBuf.ProtoContract]
    public class PVector2
    {
        public Vector2 content;

        /// <summary>
        /// Index 0 is x and 1 is y; Unity's Vector2 indexer rejects any other index.
        /// </summary>
        public float this[int index]
        {
            get { return content[index]; }
            set { content[index] = value; }
        }
        public PVector2(float x, float y)
        {
            // Builds a Vector3 with z = 0, which the assignment turns into a Vector2 by dropping
            // z.
            content = new Vector3(x, y);
        }

        public PVector2()
        {
            content = Vector2.zero;
        }

        public PVector2(Vector2 _target)
        {
            content = _target;
        }

        [ProtoBuf.ProtoMember(1)]
        public float x
        {
            get { return content.x; }
            set { content.x = value; }
        }

        [ProtoBuf.ProtoMember(2)]
        public float y
        {
            get { return content.y; }
            set { content.y = value; }
        }

        public static implicit operator Vector2(PVector2 v)
        {
            return v.content;
        }

        /// <summary>
        /// Passes through Unity's Vector2-to-Vector3 conversion, so the result has z = 0.
        /// </summary>
        public static implicit operator Vector3(PVector2 v)
        {
            return v.content;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            PVector2 p = (PVector2)obj;
            return (content == p.content);
        }

        public override int GetHashCode()
        {
            return content.GetHashCode();
        }
    }
}
