/*
 * Limits how many tiles cast shadows. Tiles are grouped by pattern through Get and Add, and a
 * static total counts all tiles added. Process sorts the groups from largest to smallest. It turns
 * off shadow casting for whole groups until the total is at most MaxShadow. It then returns every
 * group to the pool and clears the list for the next round.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Nes3D
{
    using Utils;
    using Engine3D;

    class ShadowInfo : IComparable
    {
        static ShadowInfo()
        {
            // The default limit is 96 shadow-casting tiles.
            MaxShadow = 3 * 32;
        }

        public Engine3D.Pattern3D pattern;
        public List<TileObject> listTile = new List<TileObject>();

        static public int MaxShadow { get; set; }
        static int totalShadow = 0;

        static List<ShadowInfo> infos = new List<ShadowInfo>();

        static public ShadowInfo Get(Engine3D.Pattern3D pattern)
        {
            // Groups are found by a linear search on the pattern reference, and a new pooled group
            // is made on the first request.
            ShadowInfo info = infos.Find((ShadowInfo c) => c.pattern == pattern);
            if (info == null)
            {
                info = Pool<ShadowInfo>.Get();
                info.pattern = pattern;
                infos.Add(info);
            }
            return info;
        }

        public int count { get => listTile.Count; }

        /// <summary>
        /// The comparison is reversed, so sorting orders groups by descending tile count, and a
        /// null object sorts first.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return -1;
            return (obj as ShadowInfo).count.CompareTo(this.count);
        }

        public void Add(TileObject tile)
        {
            listTile.Add(tile);
            totalShadow += 1;
        }

        public void Release()
        {
            listTile.Clear();
            pattern = null;
            Pool<ShadowInfo>.Return(this);
        }

        static public void Process()
        {
            int index = 0;
            infos.Sort();
            // Example: groups of 50, 40 and 20 make 110 > 96; dropping the 50-tile group leaves
            // 60, so the loop stops and the rest keep their shadows.
            while (totalShadow > MaxShadow)
            {
                ShadowInfo info = infos[index++];
                foreach (var item in info.listTile)
                {
                    item.meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                }
                totalShadow -= info.listTile.Count;
            }
            // Every group is released and the total reset, so tiles must be grouped again before
            // the next Process.
            foreach (var item in infos)
            {
                item.Release();
            }
            infos.Clear();
            totalShadow = 0;
        }
    }
}
