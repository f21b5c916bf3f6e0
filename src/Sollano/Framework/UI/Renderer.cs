using System.Drawing;
using Sollano.Framework.Core.Maths;

namespace Sollano.Framework.UI
{
    /// <summary>
    /// What the GUI draws through: quads and lines queued for DoRender, and the textures they use.
    /// </summary>
    public abstract class Renderer
    {
        /// <summary>
        /// When false, AddQuad draws at once instead of queueing.
        /// </summary>
        public bool IsQueueingEnabled { get; set; } = true;

        public abstract void AddQuad(Rect destRect, float z, Texture texture, Rect textureRect, ColourRect colors, QuadSplitMode quadSplitMode);
        public abstract void DrawLine(float sx, float sy, Colour sColor, float ex, float ey, Colour eColor, float z);
        public abstract void DoRender();
        public abstract void ClearRenderList();

        public abstract Texture CreateTexture();
        public abstract Texture CreateTexture(float size);
        public abstract Texture CreateTexture(string filename, string resourceGroup);
        public abstract void DestroyAllTextures();
        public abstract void DestroyTexture(Texture texture);

        public abstract float Width { get; }
        public abstract float Height { get; }
        public abstract SizeF Size { get; }
        public abstract Rect Rect { get; }
        public abstract int MaxTextureSize { get; }
        public abstract int HorizontalScreenDPI { get; }
        public abstract int VerticalScreenDPI { get; }
    }
}
