namespace Sollano.Framework.UI
{
    /// <summary>
    /// The colours at a quad's four corners.
    /// </summary>
    public struct ColourRect
    {
        public Colour topLeft;
        public Colour topRight;
        public Colour bottomLeft;
        public Colour bottomRight;
    }
}
