namespace Nes3D
{
    /// <summary>
    /// The anti-aliasing setting; the values follow PostProcessLayer.Antialiasing.
    /// </summary>
    public enum AntiAlias
    {
        None,
        FFAA,
        SMAA,
    }
}
