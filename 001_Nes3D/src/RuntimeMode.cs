namespace Nes3D
{
    /// <summary>
    /// The VR runtime ids of SettingManager.VrRuntime; Bypass is no VR.
    /// </summary>
    public enum RuntimeMode
    {
        Bypass,
        Steam,
        Oculus,
    }

    public static class VrRuntimeType
    {
        public const int None = (int)RuntimeMode.Bypass;
    }
}
