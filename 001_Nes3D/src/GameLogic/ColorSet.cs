/*
 * Flags enum: three single-bit colours that combine into one value.
 */
using System;

namespace Nes3D.GameLogic
{
    [Flags]
    public enum ColorSet
    {
        COLOR1 = 1,
        COLOR2 = 2,
        COLOR3 = 4,
    }
}
