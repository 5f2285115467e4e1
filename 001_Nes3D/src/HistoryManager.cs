/*
 * Keeps a ring buffer of up to 30 save states taken from the engine core every 60th frame, so play
 * can be rolled back. The buffer is emptied when a game starts or loads and when the CoreId
 * setting changes. Rollback picks a snapshot, makes it the newest and returns it.
 */
using UnityEngine;

namespace Nes3D
{
    public class HistoryManager : MonoBehaviour
    {
        public static HistoryManager Ins;

        /// <summary>
        /// With 30 slots, one every 60 frames, the buffer reaches back about 1800 frames.
        /// </summary>
        private const int SnapshotInterval = 60;
        private const int MaxSave = 30;

        public int Count => count;

        private int count;
        private int tail;
        private byte[][] states;

        private Engine engine;

        private void Awake()
        {
            states = new byte[MaxSave][];
            Ins = this;
        }

        private void Start()
        {
            Reset();
            engine = Engine.Ins;
            engine.onStartFrame += OnFrame;
            engine.onStart += OnStart;
            engine.onLoad += OnStart;
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
        }

        private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "CoreId") Reset();
        }

        private void Reset()
        {
            count = 0;
            tail = 0;
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = default;
            }
        }

        private void OnStart()
        {
            Reset();
        }

        private void OnFrame()
        {
            if (Engine.Ins.core.FrameCounter % SnapshotInterval == 0)
            {
                // count stops at 30 while tail keeps wrapping, so once the buffer is full each new
                // snapshot overwrites the oldest.
                if (count < states.Length) count++;
                states[tail] = engine.core.SaveState();
                tail = (tail + 1) % states.Length;
            }
        }

        public byte[] Rollback(int index)
        {
            // Index 0 is the oldest kept snapshot and count - 1 the newest; an index of count or
            // more returns null.
            if (index < count)
            {
                int offset = count - 1 - index;
                // Steps tail back to one past the requested snapshot. Example: count 5, tail 5,
                // index 2 gives offset 2, tail 3 and slot 2.
                tail = (tail + states.Length - offset) % states.Length;
                // Snapshots after the chosen one are cleared, and count shrinks to index + 1, so
                // the next OnFrame writes just after the returned slot.
                for (int i = 1; i < count - 1 - index; i++)
                {
                    states[(tail + i) % states.Length] = default;
                }
                count = index + 1;
                return states[(tail + states.Length - 1) % states.Length];
            }
            else return null;
        }
    }
}
