using System.Buffers.Binary;
using System.Collections.Generic;
using UnityEngine;

namespace Nes3D.Engine3D
{
    /// <summary>
    /// One emulated frame: its palette and its tiles grouped into shapes, each drawn through a Pattern3D.
    /// </summary>
    public class Frame
    {
        public int frameCounter;
        public float time;
        /// <summary>The 32 bytes of palette RAM, as NES colour indices.</summary>
        public readonly byte[] colorPalette = new byte[32];
        public readonly List<Pattern3D> shapes3D = new List<Pattern3D>();
        public int shape3DCount;
        public int tile3DCount;
        internal readonly List<Tile> tiles;
        internal int tileCount;

        internal Frame(int capacity)
        {
            tiles = new List<Tile>(capacity);
        }

        internal Tile NewTile()
        {
            if (tileCount == tiles.Count)
                tiles.Add(new Tile());
            return tiles[tileCount++];
        }

        internal Pattern3D NewShape()
        {
            if (shape3DCount == shapes3D.Count)
                shapes3D.Add(new Pattern3D { shape = new Shape() });
            var pattern3D = shapes3D[shape3DCount++];
            pattern3D.shape.tiles.Clear();
            return pattern3D;
        }
    }

    /// <summary>
    /// Tiles that form one object: touching background tiles, or touching sprite tiles, of one pattern.
    /// </summary>
    public class Shape
    {
        public readonly List<Tile> tiles = new List<Tile>();
        public bool bg;
        public bool Bg => bg;
        public Tile this[int index] => tiles[index];
    }

    public class Tile
    {
        /// <summary>Screen position of the top-left pixel.</summary>
        public int x, y;
        public int palette;
        /// <summary>Sprite: its OAM index. Background: 0.</summary>
        public int order;
        /// <summary>A sprite behind the background.</summary>
        public bool hidden;
        public bool sprite;
        /// <summary>The unflipped bit planes, row 0 in the lowest byte: the graphic a pattern lists.</summary>
        public ulong lo, hi;
        /// <summary>The bit planes as shown, flips applied: the key of the tile's mesh.</summary>
        public (ulong lo, ulong hi) Key;
        public Pattern pattern;
        internal bool marked;

        /// <summary>World position of the bottom-left corner: x right, y up, one unit a pixel.</summary>
        public Vector3 Pos => new Vector3(x, 232 - y, 0);

        internal void Set(in VideoTile v)
        {
            x = v.x;
            y = v.y;
            palette = v.palette;
            order = v.order;
            sprite = (v.flags & VideoTile.Sprite) != 0;
            hidden = (v.flags & VideoTile.BehindBg) != 0;
            lo = v.lo;
            hi = v.hi;
            Key = (Flip(lo, v.flags), Flip(hi, v.flags));
            pattern = PatternManager.Ins.Find(lo, hi);
        }

        private static ulong Flip(ulong plane, byte flags)
        {
            if ((flags & VideoTile.FlipV) != 0)
                plane = BinaryPrimitives.ReverseEndianness(plane);
            if ((flags & VideoTile.FlipH) != 0)
            {
                plane = (plane >> 1) & 0x5555555555555555UL | (plane & 0x5555555555555555UL) << 1;
                plane = (plane >> 2) & 0x3333333333333333UL | (plane & 0x3333333333333333UL) << 2;
                plane = (plane >> 4) & 0x0F0F0F0F0F0F0F0FUL | (plane & 0x0F0F0F0F0F0F0F0FUL) << 4;
            }
            return plane;
        }
    }

    public class Tile3D
    {
        internal static readonly Tile3D None = new Tile3D();
        public Mesh mesh;
    }
}
