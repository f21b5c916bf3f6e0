/*
 * Drives a D3D9Renderer through its main jobs and prints what the device recorded after each one.
 * A folder file service rooted at the program's folder is registered with IceFX.ServiceProvider.
 * The renderer is built on an 800×600 device with a zero window handle. One image is loaded twice,
 * as a file texture and from a stream at the file texture's size, and both are queued as quads
 * with a line, rendered and printed. Then a quad is drawn with queueing off, the device is lost
 * and reset, and a second argument plays a video. Device.DrawCalls collects every draw until
 * PrintDraws empties it, so each printed block shows only the draws made since the last one.
 */
using System;
using System.IO;
using SlimDX.Direct3D9;
using Sollano.Framework;
using Sollano.Framework.Core.Maths;
using Sollano.Framework.IO;
using Sollano.Framework.UI;
using Sollano.Framework.UI.Renderers.Direct3D9;
using Texture = Sollano.Framework.UI.Texture;

namespace RendererExample
{
    /// <summary>
    /// Runs the renderer's jobs on the device of the SlimDX stand-in and prints what it recorded.
    /// Arguments: [image file] [video file].
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var vfs = new FolderVFSService(AppDomain.CurrentDomain.BaseDirectory);
            IceFX.ServiceProvider.AddService<IVFSService>(vfs);
            var renderer = new D3D9Renderer(new GraphicsDeviceManager(IntPtr.Zero, 800, 600), 1024);
            Console.WriteLine("Renderer size: {0}", renderer.Size);

            // Path.Combine returns an absolute second path unchanged, so a full path from the
            // command line opens that very file through the folder service. The default virtual
            // name resolves under the program's folder, with its backslash turned into the
            // platform's separator.
            string image = args.Length > 0 ? Path.GetFullPath(args[0]) : "images\\dbgImage.bmp";
            var white = new Colour(1, 1, 1, 1);
            var colours = new ColourRect { topLeft = white, topRight = white, bottomLeft = white, bottomRight = white };
            var textureRect = new Rect(0, 0, 1, 1);
            // Stays null when the file texture fails to load, and then the queueing-off draw
            // further down is skipped. If only the memory load fails, this is already set and that
            // draw still happens.
            Texture fromFile = null;
            try
            {
                fromFile = renderer.CreateTexture(image, "");
                Console.WriteLine("Texture from file: {0} x {1}", fromFile.Width, fromFile.Height);
                Texture fromMemory = renderer.CreateTexture();
                // Opened read-only, so the file must exist; the using disposes the stream once
                // LoadFromMemory returns.
                using (Stream stream = vfs.GetFile(image, false))
                {
                    fromMemory.LoadFromMemory(stream, fromFile.Width, fromFile.Height);
                }
                Console.WriteLine("Texture from memory: {0} x {1}", fromMemory.Width, fromMemory.Height);
                renderer.AddQuad(new Rect(10, 10, 110, 110), 0, fromFile, textureRect, colours, QuadSplitMode.TopLeftToBottomRight);
                renderer.AddQuad(new Rect(120, 10, 220, 110), 0, fromMemory, textureRect, colours, QuadSplitMode.TopLeftToBottomRight);
            }
            catch (Exception e)
            {
                // Both quads are added only after both textures have loaded, so any failure while
                // loading leaves them unqueued. The line is still drawn and rendered.
                Console.WriteLine("Cannot load {0}: {1}", image, e.Message);
            }
            renderer.DrawLine(10, 300, white, 400, 300, white, 0);
            renderer.DoRender();
            // Printed after DoRender so that the queued quads and the line are in DrawCalls;
            // ClearRenderList then empties the renderer's own list before the next test.
            PrintDraws("Queued quads and a line", renderer.Device);
            renderer.ClearRenderList();

            if (fromFile != null)
            {
                // With queueing off, AddQuad draws at once, so this quad reaches DrawCalls without
                // DoRender. Queueing is turned back on before anything else is added.
                renderer.IsQueueingEnabled = false;
                renderer.AddQuad(new Rect(10.7f, 200.2f, 60.9f, 250.5f), 0, fromFile, textureRect, colours, QuadSplitMode.TopLeftToBottomRight);
                renderer.IsQueueingEnabled = true;
                PrintDraws("Quad drawn with queueing off", renderer.Device);
            }

            renderer.OnDeviceLost();
            renderer.OnDeviceReset();
            // IsRedrawRequested is set by SignalRedraw or by its public setter, and nothing in
            // this program clears it, so true means a redraw was signalled at some point up to
            // here.
            Console.WriteLine("Redraw signalled after the device reset: {0}", GuiSystem.Instance.IsRedrawRequested);
            renderer.DrawLine(10, 400, white, 400, 400, white, 0);
            renderer.DoRender();
            PrintDraws("Line after the device reset", renderer.Device);
            renderer.ClearRenderList();
            renderer.DestroyAllTextures();

            if (args.Length > 1)
            {
                PlayVideo(renderer, args[1]);
            }
        }

        static void PlayVideo(D3D9Renderer renderer, string videoFile)
        {
            var video = new VideoTexture(renderer);
            try
            {
                video.LoadFile(videoFile);
                video.Play();
                Console.WriteLine("Video: {0} s, {1} frames a second, {2}", video.Duration, video.FramesPerSecond, video.VideoSize);
                video.Stop();
                video.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot play {0}: {1}: {2}", videoFile, e.GetType().Name, e.Message);
            }
        }

        static void PrintDraws(string title, Device device)
        {
            Console.WriteLine("{0}:", title);
            foreach (DrawCall draw in device.DrawCalls)
            {
                // Each recorded draw must carry a SlimDX 2D Texture; its level-0 description gives
                // the printed size.
                SurfaceDescription size = ((SlimDX.Direct3D9.Texture)draw.Texture).GetLevelDescription(0);
                // Prints the first vertex's first two 4-byte floats; Disposed marks a texture that
                // was released before the print.
                Console.WriteLine("  texture {0} x {1}{2}, {3} triangles, first vertex at ({4}, {5})",
                    size.Width, size.Height, draw.Texture.Disposed ? " (disposed)" : "", draw.PrimitiveCount,
                    BitConverter.ToSingle(draw.Vertices, 0), BitConverter.ToSingle(draw.Vertices, 4));
            }
            device.DrawCalls.Clear();
        }
    }
}
