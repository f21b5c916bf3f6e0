using System;
using System.Globalization;
using SlimDX.Direct3D9;
using SlimDX;
using Sollano.Framework.Core;
using System.Runtime.InteropServices;


namespace Sollano.Framework.UI.Renderers.Direct3D9
{
    /// <summary>
    /// Structure defining a vertex containing transformed position, color, and texture coordinates.
    /// </summary>
    public struct TransformedColoredTexturedVertex : IEquatable<TransformedColoredTexturedVertex>
    {
        #region Constants

        /// <summary>
        /// The transformed position of the vertex.
        /// </summary>
        [VertexElement(SlimDX.Direct3D9.DeclarationType.Float4, DeclarationUsage.PositionTransformed)]
        public Vector4 Position;
        /// <summary>
        /// The color of the vertex.
        /// </summary>
        [VertexElement(SlimDX.Direct3D9.DeclarationType.Color, DeclarationUsage.Color)]
        public Int32 Color;

        /// <summary>
        /// Texture coordinates in the 0..1 range of the bound texture.
        /// </summary>
        [VertexElement(SlimDX.Direct3D9.DeclarationType.Float2, DeclarationUsage.TextureCoordinate)]
        public Vector2 TextureCoordinates;

        /// <summary>
        /// Gets the size of the structure in bytes.
        /// </summary>
        public static int SizeInBytes
        {
            // With sequential layout, 16 + 4 + 8 = 28 bytes. The stream stride and buffer size
            // depend on this value.
            get
            {
                return Marshal.SizeOf(typeof(TransformedColoredTexturedVertex));
            }
        }

        /// <summary>
        /// Gets the primitive vertex format.
        /// </summary>
        public static VertexFormat Format
        {
            get
            {
                return VertexFormat.Diffuse | VertexFormat.PositionRhw | VertexFormat.Texture1;
            }
        }

        #endregion
        public TransformedColoredTexturedVertex(Vector4 position, Int32 color, Vector2 textureCoordinates)
            : this()
        {
            this.Position = position;
            this.Color = color;
            this.TextureCoordinates = textureCoordinates;
        }

        public TransformedColoredTexturedVertex(Vector4 position, Int32 color, float u, float v)
            : this()
        {
            this.Position = position;
            this.Color = color;
            this.TextureCoordinates = new Vector2(u, v);
        }

        public TransformedColoredTexturedVertex(float xvalue, float yvalue, float zvalue, float rhwvalue, Int32 c, float u, float v)
            : this()
        {
            this.Position = new Vector4(xvalue, yvalue, zvalue, rhwvalue);
            this.Color = c;
            this.TextureCoordinates = new Vector2(u, v);
        }


        #region Operators

        public static bool operator ==(TransformedColoredTexturedVertex left, TransformedColoredTexturedVertex right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TransformedColoredTexturedVertex left, TransformedColoredTexturedVertex right)
        {
            return !(left == right);
        }

        #endregion

        #region Methods

        /// <summary>
        /// A sum of the parts, so equal vertices always hash alike. Swapped component values can
        /// collide.
        /// </summary>
        public override int GetHashCode()
        {
            return
                this.Position.GetHashCode() +
                Color.GetHashCode() +
                this.TextureCoordinates.GetHashCode();
        }


        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // The exact type is compared, so a boxed vertex equals only another boxed vertex.
            if (this.GetType() != obj.GetType())
                return false;

            return Equals((TransformedColoredTexturedVertex)obj);
        }

        /// <summary>
        /// Returns a boolean indicating whether the given TransformedColoredTextured is equal to this TransformedColoredTextured instance.
        /// </summary>
        /// <param name="other">The TransformedColoredTextured to compare this instance to.</param>
        /// <returns>True if the other TransformedColoredTextured is the equal to this instance; False otherwise.</returns>
        public bool Equals(TransformedColoredTexturedVertex other)
        {
            return (
                Position == other.Position &&
                this.Color == other.Color &&
                this.TextureCoordinates == other.TextureCoordinates
                );
        }

        /// <summary>
        /// Converts the value of the object to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} ({1}, {2})",
                this.Position.ToString(),
                System.Drawing.Color.FromArgb(this.Color).ToString(),
                this.TextureCoordinates.ToString());
        }

        #endregion
    }
}
