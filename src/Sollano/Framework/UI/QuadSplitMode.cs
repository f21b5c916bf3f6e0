namespace Sollano.Framework.UI
{
    /// <summary>
    /// The diagonal along which a quad is split into two triangles.
    /// </summary>
    public enum QuadSplitMode
    {
        TopLeftToBottomRight,
        BottomLeftToTopRight
    }
}
