namespace Nes3D.DefaultCore
{
    /// <summary>
    /// Nametable mirroring of a cartridge; stored as a byte in save states.
    /// </summary>
    public enum MIRRORING : byte
    {
        HORIZONTAL, VERTICAL, FOUR_SCREEN
    }
}
