/*
 * Wraps a Unity Matrix4x4 in a class that protobuf-net can serialize. Each of the sixteen elements
 * is exposed as a property that reads or writes the wrapped struct directly, tagged 1–16 in row
 * order: m00..m03, then m10..m13, and so on. Serializing goes through these properties, while game
 * code reads the struct via the indexers or the implicit conversion. Equality and hashing delegate
 * to the wrapped matrix.
 */
using UnityEngine;

namespace Nes3D.Utils
{
    [ProtoBuf.ProtoContract]
    public class PMatrix4x4
    {
        /// <summary>
        /// A struct field, so the property setters change this instance's matrix in place rather
        /// than a copy.
        /// </summary>
        public Matrix4x4 content;

        /// <summary>
        /// The parameterless constructor lets the deserializer create the object; starting from
        /// Matrix4x4.zero means any element absent from the stream stays 0.
        /// </summary>
        public PMatrix4x4()
        {
            content = Matrix4x4.zero;
        }

        public PMatrix4x4(Matrix4x4 _target)
        {
            content = _target;
        }

        /// <summary>
        /// Unity's single index is column-major (row + column*4), so index 1 is m10, not m01; 0..15
        /// are valid.
        /// </summary>
        public float this[int index]
        {
            get { return content[index]; }
            set { content[index] = value; }
        }

        public float this[int row, int column]
        {
            get { return content[row, column]; }
            set { content[row, column] = value; }
        }

        /// <summary>
        /// These tag numbers fix the wire format, so renumbering or reordering them makes
        /// previously stored matrices load into the wrong elements.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public float m00
        {
            get { return content.m00; }
            set { content.m00 = value; }
        }

        [ProtoBuf.ProtoMember(2)]
        public float m01
        {
            get { return content.m01; }
            set { content.m01 = value; }
        }

        [ProtoBuf.ProtoMember(3)]
        public float m02
        {
            get { return content.m02; }
            set { content.m02 = value; }
        }

        [ProtoBuf.ProtoMember(4)]
        public float m03
        {
            get { return content.m03; }
            set { content.m03 = value; }
        }

        [ProtoBuf.ProtoMember(5)]
        public float m10
        {
            get { return content.m10; }
            set { content.m10 = value; }
        }

        [ProtoBuf.ProtoMember(6)]
        public float m11
        {
            get { return content.m11; }
            set { content.m11 = value; }
        }

        [ProtoBuf.ProtoMember(7)]
        public float m12
        {
            get { return content.m12; }
            set { content.m12 = value; }
        }

        [ProtoBuf.ProtoMember(8)]
        public float m13
        {
            get { return content.m13; }
            set { content.m13 = value; }
        }

        [ProtoBuf.ProtoMember(9)]
        public float m20
        {
            get { return content.m20; }
            set { content.m20 = value; }
        }

        [ProtoBuf.ProtoMember(10)]
        public float m21
        {
            get { return content.m21; }
            set { content.m21 = value; }
        }

        [ProtoBuf.ProtoMember(11)]
        public float m22
        {
            get { return content.m22; }
            set { content.m22 = value; }
        }

        [ProtoBuf.ProtoMember(12)]
        public float m23
        {
            get { return content.m23; }
            set { content.m23 = value; }
        }

        [ProtoBuf.ProtoMember(13)]
        public float m30
        {
            get { return content.m30; }
            set { content.m30 = value; }
        }

        [ProtoBuf.ProtoMember(14)]
        public float m31
        {
            get { return content.m31; }
            set { content.m31 = value; }
        }

        [ProtoBuf.ProtoMember(15)]
        public float m32
        {
            get { return content.m32; }
            set { content.m32 = value; }
        }

        [ProtoBuf.ProtoMember(16)]
        public float m33
        {
            get { return content.m33; }
            set { content.m33 = value; }
        }

        /// <summary>
        /// Dereferences v, so converting a null PMatrix4x4 throws NullReferenceException.
        /// </summary>
        public static implicit operator Matrix4x4(PMatrix4x4 v)
        {
            return v.content;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance never equals a subclass
            // instance even with equal contents.
            if (obj == null || GetType() != obj.GetType()) return false;
            PMatrix4x4 p = (PMatrix4x4)obj;
            return (content == p.content);
        }

        public override int GetHashCode()
        {
            return content.GetHashCode();
        }
    }
}
