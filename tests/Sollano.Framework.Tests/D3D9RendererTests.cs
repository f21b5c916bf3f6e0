/*
 * Checks the Direct3D 9 GUI renderer from the outside: each test queues quads or lines, calls
 * DoRender, and then reads the draw calls recorded on the renderer's Device, including their
 * primitive counts, their bound textures and the vertex positions read back from the raw vertex
 * data. The constructor builds a new renderer for every test, because xUnit makes a new instance
 * per test, so no queued geometry carries over. The texture tests also cover loading, destruction
 * and device loss and reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using IceFX;
using SlimDX;
using SlimDX.Direct3D9;
using Sollano.Framework.Core.Maths;
using Sollano.Framework.IO;
using Sollano.Framework.UI;
using Sollano.Framework.UI.Renderers.Direct3D9;
using Xunit;
using Texture = Sollano.Framework.UI.Texture;

namespace Sollano.Framework.Tests
{
    public class D3D9RendererTests
    {
        private static readonly Colour White = new Colour(1, 1, 1, 1);
        private static readonly ColourRect Colours = new ColourRect { topLeft = White, topRight = White, bottomLeft = White, bottomRight = White };
        private static readonly Rect WholeTexture = new Rect(0, 0, 1, 1);

        private readonly D3D9Renderer _renderer;
        private readonly Device _device;

        public D3D9RendererTests()
        {
            // Roots the file system at the test output folder, where relative paths such as
            // images\\dbgImage.bmp are found.
            ServiceProvider.AddService<IVFSService>(new FolderVFSService(AppDomain.CurrentDomain.BaseDirectory));
            _renderer = new D3D9Renderer(new GraphicsDeviceManager(IntPtr.Zero, 800, 600), 1024);
            _device = _renderer.Device;
        }

        /// <summary>
        /// Reads vertex index of a recorded draw. It pins the vertex array so the garbage collector
        /// cannot move it while its address is in use, then copies the struct that starts index *
        /// Stride bytes in; at a stride of 28, index 6 starts at byte 168. The handle is freed in
        /// finally, so a failed read does not leave the array pinned.
        /// </summary>
        private static TransformedColoredTexturedVertex Vertex(DrawCall draw, int index)
        {
            GCHandle handle = GCHandle.Alloc(draw.Vertices, GCHandleType.Pinned);
            try
            {
                return (TransformedColoredTexturedVertex)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + index * draw.Stride, typeof(TransformedColoredTexturedVertex));
            }
            finally
            {
                handle.Free();
            }
        }

        [Fact]
        public void QueuedQuadsAreDrawnInQueueOrderOneDrawPerTexture()
        {
            var first = (D3D9Texture)_renderer.CreateTexture("images\\dbgImage.bmp", "");
            var second = (D3D9Texture)_renderer.CreateTexture("images\\dbgImage.bmp", "");

            _renderer.AddQuad(new Rect(10, 20, 30, 40), 0, first, WholeTexture, Colours, QuadSplitMode.TopLeftToBottomRight);
            _renderer.AddQuad(new Rect(50, 20, 70, 40), 0, first, WholeTexture, Colours, QuadSplitMode.TopLeftToBottomRight);
            _renderer.AddQuad(new Rect(90, 20, 110, 40), 0, second, WholeTexture, Colours, QuadSplitMode.TopLeftToBottomRight);
            _renderer.DoRender();

            // Neighbouring quads with the same texture share one draw. Two quads of two triangles
            // each give 4 primitives, and the quad with the other texture object adds a second
            // draw of 2.
            Assert.Equal(2, _device.DrawCalls.Count);
            Assert.Equal(new[] { 4, 2 }, _device.DrawCalls.Select(draw => draw.PrimitiveCount));
            Assert.Same(first.D3DTexture, _device.DrawCalls[0].Texture);
            Assert.Same(second.D3DTexture, _device.DrawCalls[1].Texture);
            // The first vertex is the first quad's bottom left corner, moved by half a pixel.
            TransformedColoredTexturedVertex bottomLeft = Vertex(_device.DrawCalls[0], 0);
            Assert.Equal(9.5f, bottomLeft.Position.X);
            Assert.Equal(39.5f, bottomLeft.Position.Y);
            // Vertex 6 opens the second quad, so each quad takes six vertices; its left edge of
            // 50, less half a pixel, gives 49.5.
            Assert.Equal(49.5f, Vertex(_device.DrawCalls[0], 6).Position.X);
        }

        [Fact]
        public void QuadWithQueueingOffIsDrawnAtOnceSnappedToWholePixels()
        {
            var texture = (D3D9Texture)_renderer.CreateTexture("images\\dbgImage.bmp", "");
            // With queueing off, AddQuad draws at once instead of waiting for DoRender.
            _renderer.IsQueueingEnabled = false;

            _renderer.AddQuad(new Rect(10.7f, 20.2f, 30.9f, 40.5f), 0, texture, WholeTexture, Colours, QuadSplitMode.TopLeftToBottomRight);

            DrawCall draw = Assert.Single(_device.DrawCalls);
            Assert.Equal(2, draw.PrimitiveCount);
            Assert.Same(texture.D3DTexture, draw.Texture);
            // Coordinates drop to whole pixels before the half pixel shift. 10.7 becomes 10 and
            // then 9.5, and 20.2 becomes 19.5. Even 30.9 and 40.5 go down, to 30 and 40, and then
            // to 29.5 and 39.5.
            Assert.Equal(9.5f, Vertex(draw, 0).Position.X);
            Assert.Equal(19.5f, Vertex(draw, 0).Position.Y);
            Assert.Equal(29.5f, Vertex(draw, 1).Position.X);
            Assert.Equal(39.5f, Vertex(draw, 1).Position.Y);
            // The quad was not also queued, so DoRender adds no second draw.
            _renderer.DoRender();
            Assert.Single(_device.DrawCalls);
        }

        [Fact]
        public void LinesAreBandsOfTwoClockwiseTrianglesDrawnWithTheDebugTexture()
        {
            // The three lines run right, left and down. They share one texture, so they merge into
            // one draw of two triangles each.
            _renderer.DrawLine(10, 20, White, 100, 20, White, 0);
            _renderer.DrawLine(100, 50, White, 10, 50, White, 0);
            _renderer.DrawLine(30, 60, White, 30, 150, White, 0);
            _renderer.DoRender();

            DrawCall draw = Assert.Single(_device.DrawCalls);
            Assert.Equal(6, draw.PrimitiveCount);
            var texture = Assert.IsType<SlimDX.Direct3D9.Texture>(draw.Texture);
            Assert.Equal(8, texture.GetLevelDescription(0).Width);
            // The band of a line drawn to the right lies above it: (10, 18) to (100, 20).
            Assert.Equal(new[] { "10,18", "100,18", "10,20", "100,18", "100,20", "10,20" },
                Enumerable.Range(0, 6).Select(i => Vertex(draw, i).Position.X + "," + Vertex(draw, i).Position.Y));
            // Whichever way a line runs, each triangle is clockwise on screen and covers half of
            // its 90 x 2 band.
            for (int first = 0; first < 18; first += 3)
            {
                Vector4 a = Vertex(draw, first).Position, b = Vertex(draw, first + 1).Position, c = Vertex(draw, first + 2).Position;
                // The cross product of the two edges from a is twice the triangle's signed area,
                // and with y growing downward a positive value means clockwise. For the first
                // triangle, (100 - 10) * (20 - 18) - 0 * 0 = 180, which is twice its area of 90.
                Assert.Equal(180f, (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));
            }
        }

        [Fact]
        public void ClearRenderListLeavesNothingToDraw()
        {
            Texture texture = _renderer.CreateTexture("images\\dbgImage.bmp", "");
            _renderer.AddQuad(new Rect(0, 0, 10, 10), 0, texture, WholeTexture, Colours, QuadSplitMode.TopLeftToBottomRight);
            _renderer.DrawLine(0, 0, White, 10, 10, White, 0);

            // Lines are queued like quads, so clearing drops both.
            _renderer.ClearRenderList();
            _renderer.DoRender();

            Assert.Empty(_device.DrawCalls);
        }

        [Fact]
        public void MoreVerticesThanTheBufferHoldsAreDrawnInBatches()
        {
            Texture texture = _renderer.CreateTexture("images\\dbgImage.bmp", "");
            // 700 quads of six vertices make 4200 vertices, more than the 4095 of one flush.
            for (int i = 0; i < 700; i++)
            {
                _renderer.AddQuad(new Rect(i, 0, i + 10, 10), 0, texture, WholeTexture, Colours, QuadSplitMode.TopLeftToBottomRight);
            }

            _renderer.DoRender();

            // 4200 vertices: a full buffer is flushed at 4095 of them, halfway through quad 682.
            Assert.Equal(new[] { 1365, 35 }, _device.DrawCalls.Select(draw => draw.PrimitiveCount));
            // 4095 vertices are 1365 triangles, which leaves 105 vertices, or 35 triangles. The
            // second draw starts on the second triangle of quad 682, at its left edge x = 682 less
            // half a pixel.
            Assert.Equal(681.5f, Vertex(_device.DrawCalls[1], 0).Position.X);
        }

        [Fact]
        public void TexturesFromFileAndMemoryGetTheirSizeAndAreDestroyed()
        {
            var fromFile = (D3D9Texture)_renderer.CreateTexture("images\\dbgImage.bmp", "");
            var fromMemory = (D3D9Texture)_renderer.CreateTexture();
            // 16 x 32 pixels at 4 bytes each make 2048 bytes.
            fromMemory.LoadFromMemory(new MemoryStream(new byte[16 * 32 * 4]), 16, 32);
            // These are kept before destruction so that the disposed objects can still be checked
            // afterwards.
            SlimDX.Direct3D9.Texture fileTexture = fromFile.D3DTexture, memoryTexture = fromMemory.D3DTexture;

            Assert.Equal(new[] { 8, 8 }, new[] { fromFile.Width, fromFile.Height });
            Assert.Equal(new[] { 16, 32 }, new[] { fromMemory.Width, fromMemory.Height });
            Assert.Throws<FileNotFoundException>(() => _renderer.CreateTexture("images\\missing.bmp", ""));

            _renderer.DestroyAllTextures();
            Assert.True(fileTexture.Disposed);
            Assert.True(memoryTexture.Disposed);
            // Lines are still drawn with a live texture.
            _renderer.DrawLine(0, 10, White, 50, 10, White, 0);
            _renderer.DoRender();
            Assert.False(Assert.Single(_device.DrawCalls).Texture.Disposed);
        }

        [Fact]
        public void DeviceResetReloadsFileTexturesAndLinesBindALiveTexture()
        {
            var fromFile = (D3D9Texture)_renderer.CreateTexture("images\\dbgImage.bmp", "");
            var fromMemory = (D3D9Texture)_renderer.CreateTexture();
            fromMemory.LoadFromMemory(new MemoryStream(new byte[64]), 4, 4);
            SlimDX.Direct3D9.Texture before = fromFile.D3DTexture, memoryTexture = fromMemory.D3DTexture;
            var destroyed = (D3D9Texture)_renderer.CreateTexture("images\\dbgImage.bmp", "");
            _renderer.DestroyTexture(destroyed);
            // GuiSystem.Instance is shared, so the flag is cleared first; the later assertion then
            // shows that the reset requested the redraw.
            GuiSystem.Instance.IsRedrawRequested = false;

            // Loss disposes the file texture. Reset builds a new one from the file, keeps the same
            // memory texture object and gives the already destroyed texture none.
            _renderer.OnDeviceLost();
            Assert.True(before.Disposed);
            _renderer.OnDeviceReset();

            Assert.NotSame(before, fromFile.D3DTexture);
            Assert.False(fromFile.D3DTexture.Disposed);
            Assert.Same(memoryTexture, fromMemory.D3DTexture);
            Assert.Null(destroyed.D3DTexture);
            Assert.True(GuiSystem.Instance.IsRedrawRequested);
            _renderer.DrawLine(0, 10, White, 50, 10, White, 0);
            _renderer.DoRender();
            Assert.False(Assert.Single(_device.DrawCalls).Texture.Disposed);
        }
    }
}
