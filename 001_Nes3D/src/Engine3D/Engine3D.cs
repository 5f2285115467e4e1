namespace Nes3D.Engine3D
{
    public static class Engine3D
    {
        /// <summary>
        /// Main thread, before Video3D starts: the frame ring and the atlas the materials bind.
        /// </summary>
        public static void Init(VideoInfo info)
        {
            FrameManager.Init(info);
            Atlas.Init();
        }
    }
}
