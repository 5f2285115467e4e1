using System;
using System.IO;

namespace Nes3D.DefaultCore
{
    /// <summary>
    /// The console's 2 KB work RAM and the cartridge's 8 KB save RAM at $6000-$7FFF.
    /// </summary>
    public class Memory
    {
        public byte[] scratchRam = new byte[0x800];
        public byte[] saveRam = new byte[0x2000];
        public bool isSaveRAMReadonly;

        /// <summary>
        /// Clears the work RAM; save RAM keeps its contents, as a battery would.
        /// </summary>
        public void Reset()
        {
            Array.Clear(scratchRam, 0, scratchRam.Length);
        }

        public void SaveState(BinaryWriter writer) => State.Save(writer, this);

        public void LoadState(BinaryReader reader) => State.Load(reader, this);
    }
}
