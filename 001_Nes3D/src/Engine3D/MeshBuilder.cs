using System;
using System.Collections.Generic;
using UnityEngine;

namespace Nes3D.Engine3D
{
    /// <summary>
    /// Builds a tile's mesh from its pixels, in tile space: x 0-8 right, y 0-8 up, z 0-depth away from
    /// the camera. UVs point at the tile's atlas cell. Depth 0 gives front faces only.
    /// </summary>
    internal static class MeshBuilder
    {
        private static readonly List<Vector3> verts = new List<Vector3>();
        private static readonly List<Vector2> uvs = new List<Vector2>();
        private static readonly List<int> tris = new List<int>();
        private static readonly List<(Vector2 p, bool edge)> poly = new List<(Vector2, bool)>();
        private static int cellX, cellY;

        /// <summary>Palette index 0-3 at column c, row r (row 0 at the top).</summary>
        public static int Pixel((ulong lo, ulong hi) key, int c, int r)
        {
            int bit = r * 8 + 7 - c;
            return (int)((key.lo >> bit) & 1 | ((key.hi >> bit) & 1) << 1);
        }

        public static Mesh Build(RenderAlgo mode, (ulong, ulong) key, Geo3DType geo, float depth, int cell)
        {
            verts.Clear();
            uvs.Clear();
            tris.Clear();
            cellX = cell % 32 * 8;
            cellY = cell / 32 * 8;
            if (mode == RenderAlgo.MARCHING)
                March(key, depth);
            else
                Greedy(key, geo, depth, mode == RenderAlgo.GREEDY_MULTICOLOR);
            var mesh = new Mesh();
            mesh.vertices = verts.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>Front and back z of the pixel at column x, row y from the bottom.</summary>
        private static (float, float) Span(Geo3DType geo, float depth, int x, int y)
        {
            float t;
            switch (geo)
            {
                case Geo3DType.HCYLINDER:
                case Geo3DType.HALFHCYLINDER:
                    t = (y + 0.5f - 4) / 4;
                    break;
                case Geo3DType.VCYLINDER:
                case Geo3DType.HALFVCYLINDER:
                    t = (x + 0.5f - 4) / 4;
                    break;
                default:
                    return (0, depth);
            }
            float h = depth * MathF.Sqrt(1 - t * t);
            // Full cylinders are centred in the depth; half ones keep a flat back.
            return geo == Geo3DType.HCYLINDER || geo == Geo3DType.VCYLINDER ? ((depth - h) / 2, (depth + h) / 2) : (depth - h, depth);
        }

        /// <summary>
        /// Merges opaque pixels of equal depth span (and colour, when multicolour) into the largest
        /// rectangles, row by row, and makes a box of each.
        /// </summary>
        private static void Greedy((ulong, ulong) key, Geo3DType geo, float depth, bool multicolor)
        {
            var label = new (int, float, float)[64];
            var done = new bool[64];
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                {
                    int color = Pixel(key, x, 7 - y);
                    var (z0, z1) = Span(geo, depth, x, y);
                    label[y * 8 + x] = (color == 0 ? 0 : multicolor ? color : 1, z0, z1);
                }
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                {
                    var l = label[y * 8 + x];
                    if (done[y * 8 + x] || l.Item1 == 0)
                        continue;
                    int w = 1, h = 1;
                    while (x + w < 8 && !done[y * 8 + x + w] && label[y * 8 + x + w] == l)
                        w++;
                    while (y + h < 8 && RowMatches(label, done, l, x, y + h, w))
                        h++;
                    for (int j = y; j < y + h; j++)
                        for (int i = x; i < x + w; i++)
                            done[j * 8 + i] = true;
                    Box(x, y, x + w, y + h, l.Item2, l.Item3);
                }
        }

        private static bool RowMatches((int, float, float)[] label, bool[] done, (int, float, float) l, int x, int y, int w)
        {
            for (int i = x; i < x + w; i++)
                if (done[y * 8 + i] || label[y * 8 + i] != l)
                    return false;
            return true;
        }

        private static void Box(float x0, float y0, float x1, float y1, float z0, float z1)
        {
            float w = x1 - x0, h = y1 - y0, d = z1 - z0;
            Quad(new Vector3(x0, y0, z0), new Vector3(0, h, 0), new Vector3(w, 0, 0), 0, 8, 0, 8);
            if (d <= 0)
                return;
            Quad(new Vector3(x0, y0, z1), new Vector3(w, 0, 0), new Vector3(0, h, 0), 0, 8, 0, 8);
            // Sides take the colours of the rectangle's edge pixels.
            float lx = x0 + 0.5f, hx = x1 - 0.5f, ly = y0 + 0.5f, hy = y1 - 0.5f;
            Quad(new Vector3(x0, y0, z0), new Vector3(0, 0, d), new Vector3(0, h, 0), lx, hx, ly, hy);
            Quad(new Vector3(x1, y0, z0), new Vector3(0, h, 0), new Vector3(0, 0, d), lx, hx, ly, hy);
            Quad(new Vector3(x0, y0, z0), new Vector3(w, 0, 0), new Vector3(0, 0, d), lx, hx, ly, hy);
            Quad(new Vector3(x0, y1, z0), new Vector3(0, 0, d), new Vector3(w, 0, 0), lx, hx, ly, hy);
        }

        /// <summary>
        /// Marching squares over the pixel centres (with an empty border): each cell's filled part is a
        /// convex polygon, filled front and back, and its contour edges are extruded into the sides.
        /// </summary>
        private static void March((ulong, ulong) key, float depth)
        {
            for (int cy = -1; cy < 8; cy++)
                for (int cx = -1; cx < 8; cx++)
                {
                    poly.Clear();
                    for (int k = 0; k < 4; k++)
                    {
                        int ax = cx + (k == 1 || k == 2 ? 1 : 0), ay = cy + (k >= 2 ? 1 : 0);
                        int bx = cx + (k == 0 || k == 1 ? 1 : 0), by = cy + (k == 1 || k == 2 ? 1 : 0);
                        bool a = Opaque(key, ax, ay);
                        if (a)
                            poly.Add((new Vector2(ax + 0.5f, ay + 0.5f), false));
                        if (a != Opaque(key, bx, by))
                            poly.Add((new Vector2((ax + bx) / 2f + 0.5f, (ay + by) / 2f + 0.5f), true));
                    }
                    if (poly.Count < 3)
                        continue;
                    Fan(0, false);
                    if (depth <= 0)
                        continue;
                    Fan(depth, true);
                    for (int k = 0; k < poly.Count; k++)
                    {
                        var p = poly[k];
                        var q = poly[(k + 1) % poly.Count];
                        if (p.edge && q.edge)
                            Quad(new Vector3(p.p.x, p.p.y, 0), (Vector3)(q.p - p.p), new Vector3(0, 0, depth), 0.5f, 7.5f, 0.5f, 7.5f);
                    }
                }
        }

        private static bool Opaque((ulong, ulong) key, int x, int y)
        {
            return x >= 0 && x < 8 && y >= 0 && y < 8 && Pixel(key, x, 7 - y) != 0;
        }

        /// <summary>The polygon runs anticlockwise as the camera sees it; the front face is wound the other way.</summary>
        private static void Fan(float z, bool back)
        {
            int first = verts.Count;
            foreach (var (p, _) in poly)
                Vertex(new Vector3(p.x, p.y, z), 0, 8, 0, 8);
            for (int k = 1; k + 1 < poly.Count; k++)
            {
                tris.Add(first);
                tris.Add(first + (back ? k : k + 1));
                tris.Add(first + (back ? k + 1 : k));
            }
        }

        /// <summary>A quad o, o+a, o+a+b, o+b, seen from the side cross(a, b) points to.</summary>
        private static void Quad(Vector3 o, Vector3 a, Vector3 b, float lx, float hx, float ly, float hy)
        {
            int first = verts.Count;
            Vertex(o, lx, hx, ly, hy);
            Vertex(o + a, lx, hx, ly, hy);
            Vertex(o + a + b, lx, hx, ly, hy);
            Vertex(o + b, lx, hx, ly, hy);
            tris.Add(first);
            tris.Add(first + 1);
            tris.Add(first + 2);
            tris.Add(first);
            tris.Add(first + 2);
            tris.Add(first + 3);
        }

        private static void Vertex(Vector3 v, float lx, float hx, float ly, float hy)
        {
            verts.Add(v);
            uvs.Add(new Vector2((cellX + Math.Clamp(v.x, lx, hx)) / Atlas.Size, (cellY + Math.Clamp(v.y, ly, hy)) / Atlas.Size));
        }
    }
}
