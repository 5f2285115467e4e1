using System.Collections.Concurrent;
using System.Collections.Generic;
using Nes3D.Utils;
using UnityEngine;

namespace Nes3D.Engine3D
{
    /// <summary>
    /// How a shape is drawn. Each shape of a frame has one, placed by the settings; its refPattern3D
    /// is shared by every shape of the same pattern and render mode and holds their tile meshes.
    /// </summary>
    public class Pattern3D
    {
        public Shape shape;
        public Pattern refPattern;
        public Pattern3D refPattern3D;

        public bool ui;
        public RenderAlgo Mode;
        public bool LAxis;
        /// <summary>Bottom-left-front corner in world units.</summary>
        public Vector3 Pos;
        public Vector3 Rot;
        public Vector3 scale = Vector3.one;
        /// <summary>Width, height and depth in pixels.</summary>
        public Vector3 size;
        public Vector3 deltaPivot;
        public Vector3 BottomLeft;
        public float alpha = 1;
        /// <summary>0 hidden, 1 drawn, 2 shadow only.</summary>
        public int renderStyle = 1;
        public Atlas.Slot slot;
        public bool CastingShadow, ReceivingShadow, AnimEnable;
        /// <summary>-1 uses each tile's own palette.</summary>
        public int customPalette = -1;
        public Vector2 texOffset = Vector2.zero;
        public Vector2 texTilting = Vector2.one;
        public PVector3 deltaAmp = new PVector3();
        public PMatrix4x4 deltaOffset = new PMatrix4x4();
        public PMatrix4x4 deltaSpeed = new PMatrix4x4();

        // Mesh holder (refPattern3D) part. meshes is touched on the main thread only.
        internal float depth;
        internal Geo3DType geo;
        private readonly Dictionary<(ulong, ulong), Tile3D> meshes = new Dictionary<(ulong, ulong), Tile3D>();
        private readonly ConcurrentDictionary<(ulong, ulong), bool> requested = new ConcurrentDictionary<(ulong, ulong), bool>();
        /// <summary>The frame counter of each request not built yet, oldest first.</summary>
        private readonly ConcurrentQueue<int> pending = new ConcurrentQueue<int>();

        public Pattern3D()
        {
        }

        internal Pattern3D(Pattern pattern, RenderAlgo mode)
        {
            refPattern = pattern;
            refPattern3D = this;
            Mode = mode;
            geo = pattern?.geo ?? Geo3DType.Default;
            depth = geo == Geo3DType.CUBE ? 8 : pattern?.depth ?? 0;
            slot = Atlas.Next();
        }

        public string tag => refPattern?.tag;

        /// <summary>The texture the slot holds: palette indices of the tiles.</summary>
        public Atlas.Slot tex => slot;

        /// <summary>True when every tile the online frame asked for has its mesh; later frames' requests do not count.</summary>
        public bool MeshReady => !pending.TryPeek(out int frame) || frame > FrameManager.Ins.OnlineFrame.frameCounter;

        public Tile3D Get3D(Tile tile)
        {
            return meshes.TryGetValue(tile.Key, out var tile3D) ? tile3D : Tile3D.None;
        }

        public Vector3 GetTilePos(Tile tile)
        {
            var pos = tile.Pos;
            pos.z = Pos.z;
            return pos;
        }

        public Vector3 GetOriginalTilePos(Tile tile)
        {
            return tile.Pos;
        }

        internal void Request(Tile tile, int frame, ConcurrentQueue<(Pattern3D, (ulong, ulong))> jobs)
        {
            if (requested.TryAdd(tile.Key, true))
            {
                pending.Enqueue(frame);
                jobs.Enqueue((this, tile.Key));
            }
        }

        internal void Build((ulong, ulong) key)
        {
            int cell = Atlas.Store(slot, this, key);
            meshes[key] = new Tile3D { mesh = MeshBuilder.Build(Mode, key, geo, depth, cell) };
            pending.TryDequeue(out _);
        }

        /// <summary>Drops a mesh whose atlas cell went to another tile; the next frame asks for it again.</summary>
        internal void Forget((ulong, ulong) key)
        {
            if (meshes.Remove(key, out var tile3D))
                Object.Destroy(tile3D.mesh);
            requested.TryRemove(key, out _);
        }
    }
}
