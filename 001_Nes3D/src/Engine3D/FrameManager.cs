using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace Nes3D.Engine3D
{
    /// <summary>
    /// A ring of frames. The engine thread fills an offline frame from the core's video callback and
    /// releases it; the main thread takes the newest released one as the online frame, draws it and
    /// releases it. A frame is never filled while it is online or is the newest released one.
    /// </summary>
    public class FrameManager
    {
        public const int BUFFER_COUNT = 3;

        public static FrameManager Ins { get; private set; }

        private readonly Frame[] frames = new Frame[BUFFER_COUNT];
        private readonly object sync = new object();
        private readonly ConcurrentQueue<(Pattern3D, (ulong, ulong))> jobs = new ConcurrentQueue<(Pattern3D, (ulong, ulong))>();
        private readonly Dictionary<(Pattern, RenderAlgo), Pattern3D> refs = new Dictionary<(Pattern, RenderAlgo), Pattern3D>();
        private readonly Dictionary<(int, int), Tile> grid = new Dictionary<(int, int), Tile>();
        private readonly Stack<Tile> open = new Stack<Tile>();
        private readonly HashSet<(ulong, ulong)> selected = new HashSet<(ulong, ulong)>();
        private Pattern3D selectedShape3D;
        private int readyIndex = -1;
        private int counter;

        public int onlineIndex;
        public int offlineIndex;
        public bool onlineWorking;
        public bool offlineWorking;
        public Tracker tracker = new Tracker(true);
        /// <summary>Kept in the settings, so the setting and this are one value.</summary>
        public SelectionMode Mode
        {
            get => SettingManager.Ins.SelectionMode;
            set => SettingManager.Ins.SelectionMode = value;
        }
        public List<Pattern3D> SelectedShape3Ds { get; } = new List<Pattern3D>();
        public List<Tile> SelectedTiles { get; } = new List<Tile>();

        /// <summary>Raised when a tracker starts following a shape.</summary>
        public event Action onNewPatternTracked;

        private FrameManager(VideoInfo info)
        {
            for (int i = 0; i < BUFFER_COUNT; i++)
                frames[i] = new Frame(info.width * info.height + info.spCount);
        }

        public static void Init(VideoInfo info)
        {
            Ins = new FrameManager(info);
        }

        public Frame OnlineFrame => frames[onlineIndex];
        public Frame OfflineFrame => frames[offlineIndex];
        public int frameCounter => OnlineFrame.frameCounter;
        public int shapeCount => OnlineFrame.shape3DCount;
        public float time => OnlineFrame.time;

        /// <summary>Forgets frames, meshes and selection, as when a game is loaded.</summary>
        public void Reset()
        {
            lock (sync)
            {
                readyIndex = -1;
                counter = 0;
                foreach (var frame in frames)
                    frame.frameCounter = frame.shape3DCount = frame.tile3DCount = frame.tileCount = 0;
                refs.Clear();
            }
            ClearSelection();
        }

        /// <summary>Main thread: the newest finished frame, or the current one again when none is new.</summary>
        public Frame TakeNewOnlineFrame()
        {
            lock (sync)
            {
                if (readyIndex >= 0)
                {
                    onlineIndex = readyIndex;
                    readyIndex = -1;
                }
                onlineWorking = true;
                return frames[onlineIndex];
            }
        }

        public void ReleaseOnlineFrame()
        {
            onlineWorking = false;
        }

        /// <summary>Engine thread: a frame that is neither online nor waiting to go online.</summary>
        public Frame TakeNewOfflineFrame()
        {
            lock (sync)
            {
                offlineIndex = 0;
                while (offlineIndex == onlineIndex || offlineIndex == readyIndex)
                    offlineIndex++;
                offlineWorking = true;
                return frames[offlineIndex];
            }
        }

        public void ReleaseOfflineFrame()
        {
            lock (sync)
            {
                readyIndex = offlineIndex;
                offlineWorking = false;
            }
        }

        /// <summary>
        /// The core's video callback (engine thread): fills an offline frame with the shown tiles,
        /// groups them into shapes, places each as the profile and settings say, asks for missing
        /// meshes and releases the frame.
        /// </summary>
        public void RenderVideo(VideoTile[] buffer, int tileCount, byte[] palette, bool hideLeftBg, bool hideLeftSprites)
        {
            var frame = TakeNewOfflineFrame();
            frame.frameCounter = ++counter;
            frame.time = counter / 60f;
            Array.Copy(palette, frame.colorPalette, 32);
            frame.tileCount = frame.shape3DCount = frame.tile3DCount = 0;
            grid.Clear();
            for (int i = 0; i < tileCount; i++)
            {
                bool sprite = (buffer[i].flags & VideoTile.Sprite) != 0;
                if ((buffer[i].lo | buffer[i].hi) == 0 || buffer[i].x <= 0 && (sprite ? hideLeftSprites : hideLeftBg))
                    continue;
                var tile = frame.NewTile();
                tile.Set(buffer[i]);
                tile.marked = false;
                if (!sprite)
                    grid[(tile.x, tile.y)] = tile;
            }
            for (int i = 0; i < frame.tileCount; i++)
            {
                if (frame.tiles[i].marked)
                    continue;
                var pattern3D = frame.NewShape();
                Collect(frame, frame.tiles[i], pattern3D.shape);
                Place(pattern3D, frame.frameCounter);
                frame.tile3DCount += pattern3D.shape.tiles.Count;
            }
            ReleaseOfflineFrame();
        }

        /// <summary>Gathers the tiles of one pattern that touch: background by grid step, sprites by overlap.</summary>
        private void Collect(Frame frame, Tile first, Shape shape)
        {
            shape.bg = !first.sprite;
            first.marked = true;
            open.Push(first);
            while (open.Count > 0)
            {
                var tile = open.Pop();
                shape.tiles.Add(tile);
                if (tile.sprite)
                {
                    for (int i = 0; i < frame.tileCount; i++)
                    {
                        var other = frame.tiles[i];
                        if (other.sprite && Math.Abs(other.x - tile.x) <= 8 && Math.Abs(other.y - tile.y) <= 8)
                            Join(other, tile);
                    }
                }
                else
                {
                    for (int d = 0; d < 4; d++)
                        if (grid.TryGetValue((tile.x + (d == 0 ? 8 : d == 1 ? -8 : 0), tile.y + (d == 2 ? 8 : d == 3 ? -8 : 0)), out var other))
                            Join(other, tile);
                }
            }
        }

        private void Join(Tile other, Tile tile)
        {
            if (other.marked || other.pattern != tile.pattern)
                return;
            other.marked = true;
            open.Push(other);
        }

        private void Place(Pattern3D pattern3D, int frame)
        {
            var shape = pattern3D.shape;
            var pattern = shape.tiles[0].pattern;
            var settings = SettingManager.Ins;
            var mode = pattern?.mode ?? settings.RenderMode;
            if (!refs.TryGetValue((pattern, mode), out var ref3D))
                refs[(pattern, mode)] = ref3D = new Pattern3D(pattern, mode);
            var layer = pattern == null || pattern.layer == ZLayer.UNIDENTIFIED ? settings.Layer.DefLayer : pattern.layer;
            var layerP = settings.Layer[layer];
            Vector2 min = shape.tiles[0].Pos, max = min;
            foreach (var tile in shape.tiles)
            {
                var pos = tile.Pos;
                min = new Vector2(Mathf.Min(min.x, pos.x), Mathf.Min(min.y, pos.y));
                max = new Vector2(Mathf.Max(max.x, pos.x), Mathf.Max(max.y, pos.y));
                ref3D.Request(tile, frame, jobs);
            }
            float depth = ref3D.depth;
            pattern3D.refPattern = pattern;
            pattern3D.refPattern3D = ref3D;
            pattern3D.Mode = mode;
            pattern3D.slot = ref3D.slot;
            pattern3D.ui = layer == ZLayer.UI;
            // FRONT puts the front face on the layer plane, CENTER the middle, BACK the back face.
            pattern3D.Pos = new Vector3(min.x, min.y, layerP.Offset - depth / 2 * (1 - layerP.Coef));
            pattern3D.BottomLeft = min;
            pattern3D.size = new Vector3(max.x - min.x + 8, max.y - min.y + 8, depth);
            pattern3D.Rot = pattern?.rot ?? Vector3.zero;
            pattern3D.alpha = pattern?.alpha ?? 1;
            pattern3D.AnimEnable = pattern?.amp != null;
            pattern3D.deltaAmp = pattern?.amp ?? pattern3D.deltaAmp;
            pattern3D.deltaOffset = pattern?.offset ?? pattern3D.deltaOffset;
            pattern3D.deltaSpeed = pattern?.speed ?? pattern3D.deltaSpeed;
            pattern3D.CastingShadow = settings.Shadow && layerP.CastShadow;
            pattern3D.ReceivingShadow = settings.Shadow && layerP.RecvShadow;
        }

        /// <summary>
        /// Main thread (Engine.RenderTask): builds the asked-for meshes, at least one, until now() reaches
        /// endFrame, then uploads the atlas.
        /// </summary>
        public void BuildMeshes(float endFrame, Func<float> now)
        {
            while (jobs.TryDequeue(out var job))
            {
                job.Item1.Build(job.Item2);
                if (now() >= endFrame)
                    break;
            }
            Atlas.Upload();
        }

        internal void NewPatternTracked()
        {
            onNewPatternTracked?.Invoke();
        }

        // Selection is by tile graphic, so it holds across frames: tile mode selects the clicked
        // graphic, shape mode every graphic of the clicked shape.

        public Pattern3D SelectedShape3D
        {
            get => selectedShape3D;
            set
            {
                ClearSelection();
                if (value != null)
                    Select(value, true);
            }
        }

        public void InteractWithTile(TileObject tile)
        {
            bool on = !IsSelected(tile);
            if (Mode == SelectionMode.Tile)
            {
                Mark(tile.tile, on);
                SelectedTiles.RemoveAll(t => (t.lo, t.hi) == (tile.tile.lo, tile.tile.hi));
                if (on)
                    SelectedTiles.Add(tile.tile);
            }
            else
                Select(tile.pattern3D, on);
        }

        private void Select(Pattern3D pattern3D, bool on)
        {
            foreach (var tile in pattern3D.shape.tiles)
                Mark(tile, on);
            SelectedShape3Ds.RemoveAll(p => p == pattern3D || !p.shape.tiles.TrueForAll(t => selected.Contains((t.lo, t.hi))));
            if (on)
                SelectedShape3Ds.Add(pattern3D);
            selectedShape3D = on ? pattern3D : SelectedShape3Ds.Count > 0 ? SelectedShape3Ds[^1] : null;
        }

        private void Mark(Tile tile, bool on)
        {
            if (on)
                selected.Add((tile.lo, tile.hi));
            else
                selected.Remove((tile.lo, tile.hi));
        }

        public bool IsSelected(TileObject tile)
        {
            return tile.tile != null && selected.Contains((tile.tile.lo, tile.tile.hi));
        }

        public bool SomethingIsSelected()
        {
            return selected.Count > 0;
        }

        public void ClearSelection()
        {
            selected.Clear();
            SelectedShape3Ds.Clear();
            SelectedTiles.Clear();
            selectedShape3D = null;
        }

        /// <summary>Selects the online frame's next shape after the selected one.</summary>
        public void MoveNext()
        {
            Move(1);
        }

        public void MoveBack()
        {
            Move(-1);
        }

        private void Move(int step)
        {
            var frame = OnlineFrame;
            if (frame.shape3DCount == 0)
                return;
            int index = selectedShape3D == null ? -1 : frame.shapes3D.IndexOf(selectedShape3D);
            index = index < 0 ? (step > 0 ? 0 : frame.shape3DCount - 1) : (index + step + frame.shape3DCount) % frame.shape3DCount;
            SelectedShape3D = frame.shapes3D[index];
        }

        // Queries on the online frame; they return null when nothing matches.

        public Pattern3D GetShape(int index)
        {
            var frame = OnlineFrame;
            return index >= 0 && index < frame.shape3DCount ? frame.shapes3D[index] : null;
        }

        public Pattern3D GetShapeWithPos(int x, int y)
        {
            return GetShapeWithPos(x, y, null);
        }

        /// <summary>The shape with a tile over screen pixel (x, y), sprites first; a null tag matches any.</summary>
        public Pattern3D GetShapeWithPos(int x, int y, string tag)
        {
            var frame = OnlineFrame;
            for (int i = frame.shape3DCount - 1; i >= 0; i--)
            {
                var pattern3D = frame.shapes3D[i];
                if (tag != null && pattern3D.tag != tag)
                    continue;
                foreach (var tile in pattern3D.shape.tiles)
                    if (x >= tile.x && x < tile.x + 8 && y >= tile.y && y < tile.y + 8)
                        return pattern3D;
            }
            return null;
        }

        public List<Pattern3D> GetShapesWithTag(string tag)
        {
            var frame = OnlineFrame;
            var list = new List<Pattern3D>();
            for (int i = 0; i < frame.shape3DCount; i++)
                if (frame.shapes3D[i].tag == tag)
                    list.Add(frame.shapes3D[i]);
            return list;
        }

        public Pattern3D GetShapeWithTag(string tag)
        {
            var list = GetShapesWithTag(tag);
            return list.Count > 0 ? list[0] : null;
        }
    }
}
