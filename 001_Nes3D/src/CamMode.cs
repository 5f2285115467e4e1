namespace Nes3D
{
    /// <summary>
    /// Third- or first-person camera; the value indexes CameraControl's two-slot arrays.
    /// </summary>
    public enum CamMode
    {
        TPV,
        FPV,
    }
}
