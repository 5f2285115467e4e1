/*
 * Plain integer 2D and 3D vectors with public fields.
 */
namespace Nes3D.Utils
{
    public struct IntVector2
    {
        public int x, y;
    }

    public struct IntVector3
    {
        public int x, y, z;
    }
}
