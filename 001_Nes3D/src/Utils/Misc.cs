/*
 * Static helpers that run a delegate on Unity's main thread, swap two variables, pack a Color32
 * into an int and back, and count or find the COLOR1–COLOR3 flags set in a ColorSet. Both thread
 * helpers run the action at once when already on the main thread; otherwise they hand it to
 * UnityThreadHelper's dispatcher, and the sync variant also blocks until it has run.
 */
using System;
using System.Threading;
using Nes3D.GameLogic;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;
using Object = System.Object;

namespace Nes3D.Utils
{
    public static class Misc
    {
        public static void RunInMainThread(this Action a)
        {
            if (UnityThreadHelper.IsMainThread())
            {
                a();
            }
            else
            {
                UnityThreadHelper.Dispatcher.Dispatch(a);
            }
        }

        /// <summary>
        /// Off the main thread the caller sleeps step milliseconds per poll until the dispatched
        /// lambda sets sync; with step 0 the thread just yields between checks.
        /// </summary>
        public static void SyncRunInMainThread(this Action a,int step = 0)
        {
            if (UnityThreadHelper.IsMainThread())
            {
                a();
            }
            else
            {
                bool sync = false;
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    a();
                    sync = true;
                });
                // Volatile.Read forces a fresh read of the captured flag on each pass, so the loop
                // sees the write made on the main thread.
                while (!Volatile.Read(ref sync))
                {
                    Thread.Sleep(step);
                }
            }
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp;
            temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        public static int Color2Int(Color32 color)
        {
            // Packs as ARGB, so a=255, r=1, g=2, b=3 gives 0xFF010203; any alpha of 128 or more
            // makes the int negative.
            return (color.a << 24) | (color.r << 16) | (color.g << 8) | color.b;
        }

        public static Color32 Int2Color(int color)
        {
            // Reads only the low three bytes as RGB and always sets alpha to 255, so the alpha
            // packed by Color2Int is lost on the way back.
            return new Color32((byte)(color >> 16), (byte)(color >> 8), (byte)color, 255);
        }

        public static int FlagCount( ColorSet set)
        {
            int count = 0;
            if ((set & ColorSet.COLOR1) != 0)
            {
                count++;
            }
            if ((set & ColorSet.COLOR2) != 0)
            {
                count++;
            }
            if ((set & ColorSet.COLOR3) != 0)
            {
                count++;
            }
            
            return count;
        }
        
        /// <summary>
        /// Checks COLOR1, then COLOR2, then COLOR3 and returns a 1-based position; COLOR1|COLOR3
        /// gives 1, and a set with none of them gives 0.
        /// </summary>
        public static int GetFirstFlagIndex( ColorSet set)
        {
            if ((set & ColorSet.COLOR1) != 0)
            {
                return 1;
            }
            if ((set & ColorSet.COLOR2) != 0)
            {
                return 2;
            }
            if ((set & ColorSet.COLOR3) != 0)
            {
                return 3;
            }
            return 0;
        }
        
    }
}
