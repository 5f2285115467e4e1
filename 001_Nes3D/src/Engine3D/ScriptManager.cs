namespace Nes3D.Engine3D
{
    /// <summary>
    /// Runs a profile's scripts. Ins stays null until scripts are loaded, so nothing asks it for input.
    /// </summary>
    public class ScriptManager
    {
        public static ScriptManager Ins { get; private set; }

        /// <summary>Engine thread: the pad bits the input script gives for a pad.</summary>
        public int RunInputProcess(int pad) => 0;
    }
}
