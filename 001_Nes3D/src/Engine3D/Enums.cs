namespace Nes3D.Engine3D
{
    /// <summary>
    /// How a tile's pixels become a mesh; the settings dropdown index is the value.
    /// </summary>
    public enum RenderAlgo
    {
        GREEDY,
        MARCHING,
        GREEDY_MULTICOLOR,
    }

    /// <summary>
    /// Slot numbers into SettingManager.LayerConfig; L1 to L4 are the depth containers.
    /// </summary>
    public enum ZLayer
    {
        UNIDENTIFIED,
        UI,
        L1,
        L2,
        L3,
        L4,
        COUNT,
    }

    /// <summary>
    /// Where a shape's depth sits on its layer plane: FRONT puts its front face on it.
    /// </summary>
    public enum Alignment
    {
        FRONT,
        CENTER,
        BACK,
        COUNT,
    }

    /// <summary>
    /// Depth profile of each tile of a pattern.
    /// </summary>
    public enum Geo3DType
    {
        Default,
        HCYLINDER,
        VCYLINDER,
        CUBE,
        HALFHCYLINDER,
        HALFVCYLINDER,
    }

    public enum SelectionMode
    {
        Shape,
        Tile,
    }

    /// <summary>
    /// Colour means the texture holds palette indices that the frame palette colours.
    /// </summary>
    public enum TexFormat
    {
        Color,
        Image,
    }
}
