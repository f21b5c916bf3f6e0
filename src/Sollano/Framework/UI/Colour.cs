namespace Sollano.Framework.UI
{
    /// <summary>
    /// A colour with each channel from 0 to 1.
    /// </summary>
    public struct Colour
    {
        public float red;
        public float green;
        public float blue;
        public float alpha;

        public Colour(float red, float green, float blue, float alpha)
        {
            this.red = red;
            this.green = green;
            this.blue = blue;
            this.alpha = alpha;
        }

        /// <summary>
        /// Packs the channels as 0xAARRGGBB.
        /// </summary>
        public int ToARGB()
        {
            return unchecked((int)(((uint)(alpha * 255) << 24) | ((uint)(red * 255) << 16) | ((uint)(green * 255) << 8) | (uint)(blue * 255)));
        }
    }
}
