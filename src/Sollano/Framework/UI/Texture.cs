/*
 * Base for images a renderer makes. Subclasses fill the protected _width and _height when they
 * load pixels from a file or a stream, and Width and Height only read them.
 */
using System.IO;

namespace Sollano.Framework.UI
{
    /// <summary>
    /// An image that a renderer made and can draw.
    /// </summary>
    public abstract class Texture
    {
        protected int _width;
        protected int _height;

        protected Texture(Renderer owner)
        {
        }

        public int Width
        {
            get { return _width; }
        }

        public int Height
        {
            get { return _height; }
        }

        public abstract void LoadFromFile(string fileName);
        public abstract void LoadFromMemory(Stream buffer, int bufferWidth, int bufferHeight);
    }
}
