namespace Nes3D
{
    /// <summary>
    /// Menu sounds, in the order of AudioManager's clips.
    /// </summary>
    public enum SoundEvent
    {
        TabSelect,
        PageSelect,
        ItemHover,
        ItemSelect,
    }
}
