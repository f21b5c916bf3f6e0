using System;
using System.Linq;
using System.Runtime.InteropServices;
using IceFX;
using SlimDX.Direct3D9;
using Sollano.Framework.Core.Maths;
using Sollano.Framework.IO;
using Sollano.Framework.UI;
using Sollano.Framework.UI.Renderers.Direct3D9;
using Xunit;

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
            ServiceProvider.AddService<IVFSService>(new FolderVFSService(AppDomain.CurrentDomain.BaseDirectory));
            _renderer = new D3D9Renderer(new GraphicsDeviceManager(IntPtr.Zero, 800, 600), 1024);
            _device = _renderer.Device;
        }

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

            Assert.Equal(2, _device.DrawCalls.Count);
            Assert.Equal(new[] { 4, 2 }, _device.DrawCalls.Select(draw => draw.PrimitiveCount));
            Assert.Same(first.D3DTexture, _device.DrawCalls[0].Texture);
            Assert.Same(second.D3DTexture, _device.DrawCalls[1].Texture);
            // The first vertex is the first quad's bottom left corner, moved by half a pixel.
            TransformedColoredTexturedVertex bottomLeft = Vertex(_device.DrawCalls[0], 0);
            Assert.Equal(9.5f, bottomLeft.Position.X);
            Assert.Equal(39.5f, bottomLeft.Position.Y);
            Assert.Equal(49.5f, Vertex(_device.DrawCalls[0], 6).Position.X);
        }
    }
}
