/*
 * A do-nothing pad: its State is always zero, no button is ever pressed, and Process does nothing.
 */
namespace Nes3D
{
    public class DefaultPad : INespad3D
    {
        public int State
        {
            get
            {
                return 0;
            }
        }

        public bool Pressed(NesButton button)
        {
            return false;
        }

        public void Process()
        {
            /* do nothing */
        }
    }
}
