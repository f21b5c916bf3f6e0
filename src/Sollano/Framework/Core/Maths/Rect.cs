/*
 * An axis-aligned rectangle kept by its four edges, not by position and size.
 */
using System.Drawing;

namespace Sollano.Framework.Core.Maths
{
    public struct Rect
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public Rect(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Opposite edges move alike, so the size holds: (10, 10, 110, 110) offset by (5, -5)
        /// becomes (15, 5, 115, 105).
        /// </summary>
        public void Offset(PointF offset)
        {
            Left += offset.X;
            Right += offset.X;
            Top += offset.Y;
            Bottom += offset.Y;
        }
    }
}
