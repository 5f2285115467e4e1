using System.Collections.Generic;
using System.IO;
using Nes3D.Utils;
using ProtoBuf;

namespace Nes3D.Engine3D
{
    /// <summary>
    /// The 3D a group of tiles gets. tiles holds the unflipped bit planes of each tile as lo, hi pairs.
    /// </summary>
    [ProtoContract]
    public class Pattern
    {
        [ProtoMember(1)] public string name;
        [ProtoMember(2)] public string tag;
        [ProtoMember(3, IsPacked = true)] public ulong[] tiles;
        /// <summary>UNIDENTIFIED puts the shape on the default layer of the settings.</summary>
        [ProtoMember(4)] public ZLayer layer;
        [ProtoMember(5)] public float depth;
        [ProtoMember(6)] public Geo3DType geo;
        /// <summary>Null uses the render mode of the settings.</summary>
        [ProtoMember(7)] public RenderAlgo? mode;
        [ProtoMember(8)] public PVector3 rot;
        [ProtoMember(9)] public float alpha = 1;
        /// <summary>Animation amplitude, offset and speed; no amplitude means no animation.</summary>
        [ProtoMember(10)] public PVector3 amp;
        [ProtoMember(11)] public PMatrix4x4 offset;
        [ProtoMember(12)] public PMatrix4x4 speed;
    }

    [ProtoContract]
    public class PatternCollection
    {
        [ProtoMember(1)] public string name;
        [ProtoMember(2)] public List<Pattern> patterns = new List<Pattern>();
    }

    /// <summary>
    /// A profile's script record: its name and Lua source.
    /// </summary>
    [ProtoContract]
    public class Script
    {
        [ProtoMember(1)] public string name;
        [ProtoMember(2)] public string source;
    }

    /// <summary>
    /// What a game's profile data holds. An empty one (the 2D Mode profile) leaves every tile flat.
    /// </summary>
    [ProtoContract]
    public class CustomData
    {
        [ProtoMember(1)] public List<PatternCollection> collections = new List<PatternCollection>();
        [ProtoMember(2)] public List<Script> scripts = new List<Script>();
        /// <summary>The devices on the two ports (a light gun game: ZAPPER on the second); null: standard pads.</summary>
        [ProtoMember(3)] public InputType[] ports;
    }

    /// <summary>
    /// A named pattern configuration kept in the settings.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class RecordedPattern3D
    {
        [ProtoMember(1)] public string name;
        [ProtoMember(2)] public Pattern config;

        public RecordedPattern3D(string name)
        {
            this.name = name;
            config = new Pattern();
        }
    }

    /// <summary>
    /// The loaded profile, and which pattern each tile graphic belongs to.
    /// </summary>
    public class PatternManager
    {
        public static PatternManager Ins { get; } = new PatternManager();

        public CustomData data = new CustomData();
        private readonly Dictionary<(ulong, ulong), Pattern> index = new Dictionary<(ulong, ulong), Pattern>();

        /// <summary>
        /// Loads a profile's data (Game.data); null or empty bytes load the empty profile.
        /// </summary>
        public void Load(byte[] bytes)
        {
            var loaded = new CustomData();
            if (bytes != null && bytes.Length > 0)
                using (var stream = new MemoryStream(bytes))
                    loaded = (CustomData)ProtobufHelper.Serializer.Deserialize(stream, loaded, typeof(CustomData));
            lock (index)
            {
                data = loaded;
                index.Clear();
                foreach (var collection in data.collections)
                    foreach (var pattern in collection.patterns)
                        for (int i = 0; pattern.tiles != null && i + 1 < pattern.tiles.Length; i += 2)
                            index[(pattern.tiles[i], pattern.tiles[i + 1])] = pattern;
            }
            ScriptManager.Load(loaded);
        }

        public byte[] Save()
        {
            using (var stream = new MemoryStream())
            {
                ProtobufHelper.Serializer.Serialize(stream, data);
                return stream.ToArray();
            }
        }

        public Pattern Find(ulong lo, ulong hi)
        {
            lock (index)
                return index.TryGetValue((lo, hi), out var pattern) ? pattern : null;
        }
    }
}
