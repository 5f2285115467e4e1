namespace Tellafen.FarlandSkies.Core.Demo
{
    // The plainest concrete colour button: it only tints itself.
    public class ColorButton : BaseColorButton
    {
    }
}
