using ProtoBuf.Meta;
using UnityEngine;

namespace Nes3D
{
    /// <summary>
    /// The protobuf model of the settings, camera state and profiles. Vector3 and Color are written by
    /// their fields, and zero values are written too, so a load into a live object restores them.
    /// </summary>
    public static class ProtobufHelper
    {
        public static readonly RuntimeTypeModel Serializer = Create();

        private static RuntimeTypeModel Create()
        {
            var model = TypeModel.Create();
            model.UseImplicitZeroDefaults = false;
            model.Add(typeof(Vector3), false).Add("x", "y", "z");
            model.Add(typeof(Color), false).Add("r", "g", "b", "a");
            return model;
        }
    }
}
