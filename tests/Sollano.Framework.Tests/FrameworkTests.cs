/*
 * Tests three parts that need no renderer: the vertex declaration built from the vertex struct,
 * the packing of colours into ARGB and the folder file system.
 */
using System;
using System.IO;
using System.Linq;
using SlimDX.Direct3D9;
using Sollano.Framework.IO;
using Sollano.Framework.UI;
using Sollano.Framework.UI.Renderers.Direct3D9;
using Xunit;

namespace Sollano.Framework.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void VertexDeclarationFollowsTheVertexFields()
        {
            VertexElement[] elements = new GraphicsDeviceManager(IntPtr.Zero, 8, 8).Direct3D9
                .CreateVertexDeclaration(typeof(TransformedColoredTexturedVertex)).GetDeclaration();

            // The 16-byte Float4 position comes first, the 4-byte colour follows at 16 and the
            // texture coordinates at 20. The fourth element is the Direct3D end marker, with type
            // Unused and stream 0xFF.
            Assert.Equal(new short[] { 0, 16, 20, 0 }, elements.Select(element => element.Offset));
            Assert.Equal(new[] { DeclarationType.Float4, DeclarationType.Color, DeclarationType.Float2, DeclarationType.Unused }, elements.Select(element => element.Type).ToArray());
            Assert.Equal(new[] { DeclarationUsage.PositionTransformed, DeclarationUsage.Color, DeclarationUsage.TextureCoordinate }, elements.Take(3).Select(element => element.Usage).ToArray());
            Assert.Equal(0xFF, elements[3].Stream);
        }

        [Fact]
        public void ColourPacksAsARGB()
        {
            // Channels are packed in the order A, R, G, B, and 0.5 * 255 = 127.5 becomes 0x7F, not
            // 0x80. The unchecked cast is needed because 0xFFFF7F00 is larger than int.MaxValue.
            Assert.Equal(unchecked((int)0xFFFF7F00), new Colour(1, 0.5f, 0, 1).ToARGB());
            Assert.Equal(0x7F0000FF, new Colour(0, 0, 1, 0.5f).ToARGB());
        }

        [Fact]
        public void FolderVFSOpensBackslashPathsAndRefusesMissingFiles()
        {
            var vfs = new FolderVFSService(AppDomain.CurrentDomain.BaseDirectory);

            using (Stream file = vfs.GetFile("images\\dbgImage.bmp", false))
            {
                // A BMP file begins with 'B', so reading it shows that the backslash path opened
                // the right file.
                Assert.Equal('B', file.ReadByte());
            }
            Assert.Throws<FileNotFoundException>(() => vfs.GetFile("images\\missing.bmp", false));
        }
    }
}
