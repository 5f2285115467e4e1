/*
 * Wraps a Unity Vector3 in a class serializable by protobuf-net as tags 1–3 for x, y and z. The
 * properties and the indexer read and write the wrapped struct directly, and implicit conversions
 * give back a Vector3 or a Vector4. IL2CPP null and bounds checks are disabled for its code, and
 * equality compares the wrapped vectors.
 */
using System;
using ProtoBuf;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;


namespace Nes3D.Utils
{
    [Serializable]
    [Il2CppSetOption(Option.NullChecks, false)]
    [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    [ProtoContract]
    public class PVector3
    {
        public Vector3 content;

        /// <summary>
        /// Indices 0, 1 and 2 map to x, y and z; Unity's Vector3 indexer rejects anything else.
        /// </summary>
        public float this[int index]
        {
            get { return content[index]; }
            set { content[index] = value; }
        }
        public PVector3(float x, float y,float z)
        {
            content = new Vector3(x, y, z);
        }

        /// <summary>
        /// Needed for deserialization; a vector whose fields are missing from the stream stays at
        /// zero.
        /// </summary>
        public PVector3()
        {
            content = Vector3.zero;
        }
        
        public PVector3(Vector3 _target)
        {
            content = _target;
        }

        [ProtoMember(1)]
        public float x
        {
            get { return content.x; }
            set { content.x = value; }
        }

        [ProtoMember(2)]
        public float y
        {
            get { return content.y; }
            set { content.y = value; }
        }

        [ProtoMember(3)]
        public float z
        {
            get { return content.z; }
            set { content.z = value; }
        }

        public static implicit operator Vector3(PVector3 v)
        {
            return v.content;
        }
        /// <summary>
        /// Uses Unity's Vector3-to-Vector4 conversion, so w is 0; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator Vector4(PVector3 v)
        {
            return v.content;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            PVector3 p = (PVector3)obj;
            return (content == p.content);
        }

        public override int GetHashCode()
        {
            return content.GetHashCode();
        }

    }
}
