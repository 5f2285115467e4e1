// Stand-in for Unity's audio, physics and canvas components: AudioSource, AudioClip, colliders, Physics, LayerMask, Canvas.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank clip of a given length.</summary>
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// Only the name, sample count and frequency are kept. The channels and stream arguments
        /// are ignored, whereas Unity's clip reports its channel count.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    /// <summary>Plays nothing: tracks whether it plays and for how long. A source with no clip plays until stopped.</summary>
    public class AudioSource : Behaviour
    {
        AudioClip audioClip;
        [NonSerialized] bool playing, paused;

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        public bool isPlaying => playing;

        public AudioClip clip
        {
            get => audioClip;
            set
            {
                if (ReferenceEquals(value, audioClip)) return;
                audioClip = value;
                playing = paused = false;
                time = 0f;
            }
        }

        public void Play()
        {
            if (!paused) time = 0f;
            playing = true;
            paused = false;
        }

        /// <summary>
        /// Playback starts at once because the delay is ignored, whereas Unity begins playing after
        /// that many seconds.
        /// </summary>
        public void PlayDelayed(float delay) => Play();

        public void Stop()
        {
            playing = paused = false;
            time = 0f;
        }

        public void Pause()
        {
            paused = playing;
            playing = false;
        }

        internal void Advance(float dt)
        {
            if (!playing || !isActiveAndEnabled || audioClip is null) return;
            time += dt * pitch;
            if (time < audioClip.length) return;
            if (loop) time = audioClip.length > 0 ? time % audioClip.length : 0f;
            else Stop();
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal virtual bool Raycast(Ray ray, float maxDistance, out float distance)
        {
            // No collider type but BoxCollider ever reports a hit, so Physics queries here only
            // see boxes.
            distance = 0f;
            return false;
        }
    }

    /// <summary>A box tested as the world-space axis-aligned box around its transformed corners.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Raycast(Ray ray, float maxDistance, out float distance)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 c = m.MultiplyPoint3x4(center), min = c, max = c;
            for (int a = 0; a < 3; a++)
            {
                float e = (Math.Abs(m[a, 0] * size.x) + Math.Abs(m[a, 1] * size.y) + Math.Abs(m[a, 2] * size.z)) * 0.5f;
                min[a] -= e;
                max[a] += e;
            }
            // near starts at 0, so a ray whose origin lies inside the box hits it at distance 0,
            // whereas Unity's raycasts do not detect a collider that contains their origin.
            float near = 0f, far = maxDistance;
            for (int a = 0; a < 3; a++)
            {
                float o = ray.origin[a], d = ray.direction[a];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < min[a] || o > max[a]) break;
                    continue;
                }
                float t1 = (min[a] - o) / d, t2 = (max[a] - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) break;
                if (a == 2)
                {
                    distance = near;
                    return true;
                }
            }
            distance = 0f;
            return false;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>Hits on enabled box colliders of active objects whose layer is in layerMask, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            foreach (var c in Host.engineComponents)
            {
                if (c is Collider col && !col.destroyed && col.enabled && col.gameObject.activeInHierarchy
                    && (layerMask & (1 << col.gameObject.layer)) != 0 && col.Raycast(ray, maxDistance, out float d))
                {
                    hits.Add(new RaycastHit { collider = col, distance = d });
                }
            }
            // Unity leaves the order of RaycastAll results undefined, but here they are sorted by
            // distance.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            RaycastAll(origin, direction, maxDistance, layerMask).Length > 0;
    }

    public struct LayerMask
    {
        /// <summary>Unity's built-in layers and the ones the scripts name.</summary>
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "GameObject", "GameUI", "Selection", "RT"
        };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }
}
