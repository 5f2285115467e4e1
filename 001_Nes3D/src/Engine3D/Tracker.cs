using System.Collections.Generic;
using UnityEngine;

namespace Nes3D.Engine3D
{
    /// <summary>
    /// Follows one object from frame to frame: in each frame, the shape of the same pattern and kind
    /// nearest to where it was, preferring one that still shows one of its tile graphics.
    /// </summary>
    public class Tracker
    {
        private const float MaxDistance = 48;
        private const float NewGraphicsPenalty = 16;

        private readonly bool sprite;
        private readonly HashSet<(ulong, ulong)> graphics = new HashSet<(ulong, ulong)>();
        private Pattern pattern;
        private Vector3 center;
        private bool started;

        /// <param name="sprite">Follows sprite shapes when true, background shapes otherwise.</param>
        public Tracker(bool sprite)
        {
            this.sprite = sprite;
        }

        public void Start(Shape shape)
        {
            started = shape != null;
            if (!started)
                return;
            Remember(shape);
            FrameManager.Ins?.NewPatternTracked();
        }

        /// <summary>The followed object's shape in this frame, or null when it is not there.</summary>
        public Shape Track(Frame frame)
        {
            if (!started || frame == null)
                return null;
            Shape best = null;
            float bestScore = MaxDistance;
            for (int i = 0; i < frame.shape3DCount; i++)
            {
                var shape = frame.shapes3D[i].shape;
                if (shape.bg == sprite || shape.tiles[0].pattern != pattern)
                    continue;
                float score = (Center(shape) - center).magnitude + NewGraphicsPenalty;
                foreach (var tile in shape.tiles)
                    if (graphics.Contains((tile.lo, tile.hi)))
                    {
                        score -= NewGraphicsPenalty;
                        break;
                    }
                if (score < bestScore)
                {
                    bestScore = score;
                    best = shape;
                }
            }
            if (best != null)
                Remember(best);
            return best;
        }

        private void Remember(Shape shape)
        {
            pattern = shape.tiles[0].pattern;
            center = Center(shape);
            graphics.Clear();
            foreach (var tile in shape.tiles)
                graphics.Add((tile.lo, tile.hi));
        }

        private static Vector3 Center(Shape shape)
        {
            var sum = Vector3.zero;
            foreach (var tile in shape.tiles)
                sum += tile.Pos;
            return sum / shape.tiles.Count;
        }
    }
}
