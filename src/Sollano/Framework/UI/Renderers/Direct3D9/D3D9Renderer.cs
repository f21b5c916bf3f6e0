/*
 * Draws GUI geometry with Direct3D 9 from pre-transformed screen-space vertices. AddQuad and
 * DrawLine normally only queue vertices into _triangles, three per triangle, each tagged with its
 * Direct3D texture. DoRender then streams that queue through one dynamic vertex buffer, drawing a
 * batch whenever the texture changes, the buffer is nearly full or the queue ends, and
 * ClearRenderList empties the queue. When queueing is off, AddQuad instead draws its quad at once
 * from a temporary array. Every texture the renderer creates is kept in a list, so OnDeviceLost
 * can release the vertex buffer, the declaration and the file-backed textures, and OnDeviceReset
 * can rebuild them before asking the GUI to redraw.
 */
using System;
using System.Collections.Generic;
using Sollano.Framework.Core;
using System.Drawing;
using Sollano.Framework;
using Sollano.Framework.UI;
using Sollano.Framework.Core.Maths;
using System.Runtime.InteropServices;
using SlimDX.Direct3D9;
using SlimDX;
using Sollano.Framework.UI.Renderers.Direct3D9;

namespace Sollano.Framework.UI.Renderers.Direct3D9
{
    public class D3D9Renderer : Renderer
    {
        /// <summary>
        /// Capacity of the vertex buffer, in vertices: 4096. DoRender draws and restarts the buffer
        /// at 4095 vertices, which is 1365 whole triangles, so a full-buffer flush never splits a
        /// triangle.
        /// </summary>
        public const int VertexBatchSize = 1024 * 4;
        public const int VertexBatchCount = 4;
        /// <summary>
        /// A quad is sent as two separate triangles in a triangle list, so its two shared corners
        /// are repeated, giving six vertices rather than four.
        /// </summary>
        private const int _verticesPerQuad = 6;
        private const int _indeciesPerQuad = 6;
        private const int _verticesPerTriangle = 3;

        private GraphicsDeviceManager _graphicsDeviceManager;
        private VertexBuffer _vertexBuffer;
        /// <summary>
        /// Every texture this renderer has created, including the debug image; device loss and
        /// reset walk this list to release and reload them.
        /// </summary>
        private List<D3D9Texture> _textures;

        /// <summary>
        /// Holds one queued vertex, not a whole triangle: three consecutive entries in _triangles
        /// form one triangle, and each entry carries the texture its batch must be drawn with.
        /// </summary>
        private struct Triangle
        {
            public BaseTexture Texture;
            public Vector4 Position;
            public Vector2 TextureCoords;
            public int Color;
            public TransformedColoredTexturedVertex AsVertex
            {
                get
                {
                    return new TransformedColoredTexturedVertex(Position, Color, TextureCoords);
                }
            }
        }

        #region Implementation of Renderer
        /// <summary>
        /// Screen-space rectangle with depth, texture area and corner colours. Each corner property
        /// pairs the matching position, texture coordinate and colour, with rhw fixed at 1 because
        /// the vertices are already transformed.
        /// </summary>
        struct Quad
        {
            public BaseTexture Texture;
            public Rect Position;
            public float Z;
            public Rect TextureRect;
            public ColourRect Colors;

            public Quad(BaseTexture texture, Rect position, float z, Rect textureRect, ColourRect colors)
            {
                Texture = texture;
                Position = position;
                Z = z;
                TextureRect = textureRect;
                Colors = colors;
            }

            public TransformedColoredTexturedVertex TopLeft
            {
                get { return new TransformedColoredTexturedVertex(Position.Left, Position.Top, Z, 1.0f, Colors.topLeft.ToARGB(), TextureRect.Left, TextureRect.Top); }
            }
            public TransformedColoredTexturedVertex TopRight
            {
                get { return new TransformedColoredTexturedVertex(Position.Right, Position.Top, Z, 1.0f, Colors.topRight.ToARGB(), TextureRect.Right, TextureRect.Top); }
            }
            public TransformedColoredTexturedVertex BottomLeft
            {
                get { return new TransformedColoredTexturedVertex(Position.Left, Position.Bottom, Z, 1.0f, Colors.bottomLeft.ToARGB(), TextureRect.Left, TextureRect.Bottom); }
            }
            public TransformedColoredTexturedVertex BottomRight
            {
                get { return new TransformedColoredTexturedVertex(Position.Right, Position.Bottom, Z, 1.0f, Colors.bottomRight.ToARGB(), TextureRect.Right, TextureRect.Bottom); }
            }
        }

        /// <summary>
        /// A texture run that starts empty, with EndVertex equal to StartVertex.
        /// </summary>
        private class RenderOperation
        {
            public int StartVertex;
            public int EndVertex;
            public BaseTexture Texture;

            public RenderOperation(int startVertex, BaseTexture texture)
            {
                StartVertex = startVertex; EndVertex = startVertex; Texture = texture;
            }
        }

        private List<RenderOperation> operations;

        private RenderOperation currentOperation;

        /// <summary>
        /// Staging array sized to the vertex buffer, written in one piece by updateVertexBuffer.
        /// </summary>
        private TransformedColoredTexturedVertex[] _vertices;
        private ushort[] _indecies;
        List<Quad> _renderList;
        List<Triangle> _triangles;
        private List<TransformedColored> _renderLinesList;
        /// <summary>
        /// Count of vertices written into the vertex buffer since the last draw; RenderVertexBuffer
        /// turns it into a triangle count and resets it to 0.
        /// </summary>
        private int _vbpos;
        private int _maxVertices;
        private int _maxIndecies;
        private bool vertexBufferUpToDate;
        /// <summary>
        /// Texture bound for the batch being filled. DoRender resets it to null, so the first
        /// vertex of a frame always binds its texture.
        /// </summary>
        private BaseTexture _currTexture;
        private VertexDeclaration _vertexDeclaration;
        /// <summary>
        /// Direct3D texture of the debug image, used for lines. It must be read again from
        /// _debugImage after each reset, because reloading creates a new Direct3D texture object.
        /// </summary>
        private BaseTexture _whiteTexture;
        private D3D9Texture _debugImage;

        /// <summary>
        /// maxQuads sizes only the index array and the initial list capacities; the vertex buffer
        /// always holds VertexBatchSize vertices. _graphicsDeviceManager must be set before the
        /// debug image loads, because each D3D9Texture takes its device from this renderer's Device
        /// property.
        /// </summary>
        public D3D9Renderer(GraphicsDeviceManager graphicsDeviceManager, int maxQuads)
        {
            _graphicsDeviceManager = graphicsDeviceManager;
            _vbpos = 0;
            _currTexture = null;

            _maxVertices = VertexBatchSize;
            _maxIndecies = maxQuads * _indeciesPerQuad;

            _vertices = new TransformedColoredTexturedVertex[_maxVertices];
            _indecies = new ushort[_maxIndecies];
            _renderList = new List<Quad>(maxQuads);
            _triangles = new List<Triangle>(maxQuads * 2);
            _renderLinesList = new List<TransformedColored>();

            _textures = new List<D3D9Texture>();
            // Loading through CreateTexture puts the debug image in _textures, so it is released
            // and reloaded along with the other file-backed textures.
            _debugImage = CreateTexture("images\\dbgImage.bmp", "") as D3D9Texture;
            _whiteTexture = _debugImage.D3DTexture;
            ClearRenderList();
            CreateVertexBuffer();
        }

        /// <summary>
        /// Creates only what is missing, so the same method serves first setup and rebuilding after
        /// OnDeviceLost has nulled both objects.
        /// </summary>
        private void CreateVertexBuffer()
        {
            if (_vertexDeclaration == null)
            {
                _vertexDeclaration = _graphicsDeviceManager.Direct3D9.CreateVertexDeclaration(typeof(TransformedColoredTexturedVertex));
            }
            if (_vertexBuffer == null)
            {
                // At 28 bytes per vertex (16 for the position, 4 for the colour, 8 for the texture
                // coordinate) the buffer takes 4096 × 28 = 114688 bytes. A dynamic, write-only
                // buffer suits refilling with Discard for each batch, but as a default-pool
                // resource it must be released before the device is reset.
                _vertexBuffer = new VertexBuffer(Device, _maxVertices * TransformedColoredTexturedVertex.SizeInBytes, Usage.Dynamic | Usage.WriteOnly, TransformedColoredTexturedVertex.Format, Pool.Default);
            }
        }

        /// <summary>
        /// Must run before the device is reset. It releases the default-pool buffer and the
        /// declaration, nulling them so that CreateVertexBuffer rebuilds them, and lets each
        /// texture drop its file-backed Direct3D texture.
        /// </summary>
        public void OnDeviceLost()
        {
            if (_vertexBuffer != null)
            {
                _vertexBuffer.Dispose();
                _vertexBuffer = null;
            }
            if (_vertexDeclaration != null)
            {
                _vertexDeclaration.Dispose();
                _vertexDeclaration = null;
            }

            foreach (D3D9Texture texture in _textures)
            {
                texture.OnDeviceLost();
            }
        }

        /// <summary>
        /// Counterpart of OnDeviceLost, run after the reset. It rebuilds the buffer and reloads the
        /// textures, then refreshes _whiteTexture, which would otherwise still point at the
        /// disposed texture, before asking the GUI for a redraw.
        /// </summary>
        public void OnDeviceReset()
        {
            CreateVertexBuffer();
            foreach (D3D9Texture texture in _textures)
            {
                texture.OnDeviceReset();
            }
            _whiteTexture = _debugImage.D3DTexture;
            GuiSystem.Instance.SignalRedraw();
        }


        /// <summary>
        /// Caution: Not thread safe.
        /// </summary>
        /// <param name="destRect"></param>
        /// <param name="z"></param>
        /// <param name="texture"></param>
        /// <param name="textureRect"></param>
        /// <param name="colors"></param>
        /// <param name="quadSplitMode"></param>
        public override void AddQuad(Rect destRect, float z, Texture texture, Rect textureRect, ColourRect colors, QuadSplitMode quadSplitMode)
        {
            // Expects a D3D9Texture; any other Texture type makes the as-cast yield null, and this
            // dereference then throws.
            var d3dTexture = (texture as D3D9Texture).D3DTexture;

            // Immediate path: builds the six vertices in a temporary array and draws two triangles
            // straight from user memory, bypassing both the shared vertex buffer and the queue.
            if (!IsQueueingEnabled)
            {
                var vertices = new TransformedColoredTexturedVertex[_verticesPerQuad];
                var indecies = new ushort[_indeciesPerQuad];
                generateQuadVertices(vertices, indecies, 0, destRect, z, textureRect, colors, quadSplitMode);
                Device.VertexFormat = TransformedColoredTexturedVertex.Format;
                Device.SetTexture(0, d3dTexture);
                Device.DrawUserPrimitives<TransformedColoredTexturedVertex>
                    (
                    PrimitiveType.TriangleList,
                    0,
                    _verticesPerQuad / _verticesPerTriangle, // Number of primitives to render
                    vertices
                    );
                return;
            }
            var newQuad = new Quad(d3dTexture, destRect, z, textureRect, colors);
            // When rendering to a texture there are inconcistencies in texel/pixel alignment which is corrected by this offset
            newQuad.Position.Offset(new PointF(-0.5f, -0.5f));

            _renderList.Add(newQuad);

            // The corners are read after the shift, so the offset reaches every queued vertex. The
            // six entries form the triangles bottom-left, top-left, bottom-right and top-left,
            // top-right, bottom-right, both clockwise on screen with y pointing down.
            var bl = newQuad.BottomLeft;
            var tl = newQuad.TopLeft;
            var br = newQuad.BottomRight;
            var tr = newQuad.TopRight;

            // Convert to triangles
            _triangles.Add(new Triangle() { Texture = newQuad.Texture, Position = bl.Position, TextureCoords = bl.TextureCoordinates, Color = bl.Color });
            _triangles.Add(new Triangle() { Texture = newQuad.Texture, Position = tl.Position, TextureCoords = tl.TextureCoordinates, Color = tl.Color });
            _triangles.Add(new Triangle() { Texture = newQuad.Texture, Position = br.Position, TextureCoords = br.TextureCoordinates, Color = br.Color });
            _triangles.Add(new Triangle() { Texture = newQuad.Texture, Position = tl.Position, TextureCoords = tl.TextureCoordinates, Color = tl.Color });
            _triangles.Add(new Triangle() { Texture = newQuad.Texture, Position = tr.Position, TextureCoords = tr.TextureCoordinates, Color = tr.Color });
            _triangles.Add(new Triangle() { Texture = newQuad.Texture, Position = br.Position, TextureCoords = br.TextureCoordinates, Color = br.Color });
        }

        /// <summary>
        /// Builds a thin band 2 pixels wide from two triangles, drawn with the debug texture. The
        /// band lies on the left of the line's direction on screen (above a line drawn to the
        /// right), so both triangles wind clockwise whichever way the line runs.
        /// </summary>
        public override void DrawLine(float sx, float sy, Colour sColor, float ex, float ey, Colour eColor, float z)
        {
            var tris = new Triangle[_verticesPerTriangle * 2];
            float length = (float)Math.Sqrt((ex - sx) * (ex - sx) + (ey - sy) * (ey - sy));
            // A line of no length has no direction and draws nothing.
            if (length == 0) return;
            // Worked example: a line from (0,0) to (10,0) gives length 10, nx = 0 and ny = -2. The
            // band then spans y = -2 to y = 0, with the start colour on its left corners and the
            // end colour on its right.
            float nx = 2 * (ey - sy) / length, ny = 2 * (sx - ex) / length;

            // Six entries, three per triangle: (offset start, offset end, start) and (offset end,
            // end, start). The texture coordinates span the whole debug image.
            tris[0] = new Triangle() { Position = new Vector4(sx + nx, sy + ny, z, 1.0f), TextureCoords = new Vector2(0.0f, 0.0f), Color = sColor.ToARGB(), Texture = _whiteTexture };
            tris[1] = new Triangle() { Position = new Vector4(ex + nx, ey + ny, z, 1.0f), TextureCoords = new Vector2(1.0f, 0.0f), Color = eColor.ToARGB(), Texture = _whiteTexture };
            tris[2] = new Triangle() { Position = new Vector4(sx, sy, z, 1.0f), TextureCoords = new Vector2(0.0f, 1.0f), Color = sColor.ToARGB(), Texture = _whiteTexture };
            tris[3] = new Triangle() { Position = new Vector4(ex + nx, ey + ny, z, 1.0f), TextureCoords = new Vector2(1.0f, 0.0f), Color = eColor.ToARGB(), Texture = _whiteTexture };
            tris[4] = new Triangle() { Position = new Vector4(ex, ey, z, 1.0f), TextureCoords = new Vector2(1.0f, 1.0f), Color = eColor.ToARGB(), Texture = _whiteTexture };
            tris[5] = new Triangle() { Position = new Vector4(sx, sy, z, 1.0f), TextureCoords = new Vector2(0.0f, 1.0f), Color = sColor.ToARGB(), Texture = _whiteTexture };

            _triangles.AddRange(tris);
        }


        /// <summary>
        /// Draws the filled part of the buffer as _vbpos / 3 triangles, so the buffer must be
        /// unlocked first. A failed draw is only logged, and _vbpos is reset either way, so that
        /// batch is dropped and the next one starts again at offset 0.
        /// </summary>
        private void RenderVertexBuffer()
        {
            if (_vbpos == 0) return;

            try
            {
                Device.DrawPrimitives(PrimitiveType.TriangleList, 0, _vbpos / _verticesPerTriangle);
            }
            catch (Exception e)
            {
                LogManager.Warning(e.Message);
            }
            _vbpos = 0;
        }

        /// <summary>
        /// Caution: Not thread safe.
        /// </summary>
        public override void DoRender()
        {
            // Streams the queue into the vertex buffer in batches; a batch ends on a texture
            // change, at 4095 written vertices, or at the end of the queue. Each new batch relocks
            // with Discard, which gives fresh storage written from offset 0, matching _vbpos
            // restarting at 0.
            DataStream vertices = null;
            bool vertexBufferLocked = false;
            _currTexture = null;
            // The stream source and declaration are set once per call; only the texture changes
            // between batches.
            Device.SetStreamSource(0, _vertexBuffer, 0, TransformedColoredTexturedVertex.SizeInBytes);
            Device.VertexDeclaration = _vertexDeclaration;
            foreach (var triangle in _triangles)
            {
                    // Quads and lines each queue whole triangles that share one texture, so a
                    // texture change always falls on a multiple of three vertices and never splits
                    // a triangle.
                    if (_currTexture != triangle.Texture)
                    {
                        // The buffer has to be unlocked before it can be drawn from.
                        if (vertexBufferLocked)
                        {
                            _vertexBuffer.Unlock();
                            vertices.Dispose();
                            vertexBufferLocked = false;
                        }
                        RenderVertexBuffer();
                        Device.SetTexture(0, triangle.Texture);
                        _currTexture = triangle.Texture;
                    }
                    if (!vertexBufferLocked)
                    {
                        vertices = _vertexBuffer.Lock(0, 0, LockFlags.Discard);
                        vertexBufferLocked = true;
                    }
                    vertices.Write<TransformedColoredTexturedVertex>(triangle.AsVertex);
                        _vbpos++;
                    // With 4096 vertices this fires at 4095 = 1365 × 3, which is a triangle
                    // boundary; the last slot is left unused.
                    if (_vbpos >= _maxVertices - 1)
                    {
                        if (vertexBufferLocked)
                        {
                            _vertexBuffer.Unlock();
                            vertices.Dispose();
                            vertexBufferLocked = false;
                        }
                        // Vertex buffer is full -> render it and reset
                        RenderVertexBuffer();
                    }

            }

            // Closes the last open batch and draws whatever remains in it.
            if (vertexBufferLocked)
            {
                _vertexBuffer.Unlock();
                vertices.Dispose();
                vertexBufferLocked = false;
            }
            RenderVertexBuffer();
        }

        /// <summary>
        /// DoRender leaves the queue in place, so queued geometry is drawn again on every DoRender
        /// until this runs.
        /// </summary>
        public override void ClearRenderList()
        {
            _renderList.Clear();
            _renderLinesList.Clear();
            _triangles.Clear();
        }

        /// <summary>
        /// Fills six vertices from startIndex as the triangles top-left, bottom-right, bottom-left
        /// and top-left, top-right, bottom-right, with the indices simply counting up from
        /// startIndex. Each edge is first truncated toward zero and moved back half a pixel, so
        /// 10.7 becomes 9.5 and -3.2 becomes -3.5, which lines pixel centres up with texel centres.
        /// </summary>
        private void generateQuadVertices(TransformedColoredTexturedVertex[] target, ushort[] indecies,
            int startIndex, Rect destRect, float z, Rect textureRect, ColourRect colors, QuadSplitMode quadSplitMode)
        {
            destRect.Top = (int)destRect.Top - 0.5f;
            destRect.Left = (int)destRect.Left - 0.5f;
            destRect.Right = (int)destRect.Right - 0.5f;
            destRect.Bottom = (int)destRect.Bottom - 0.5f;

            target[startIndex + 0].Position.X = destRect.Left;        // x
            target[startIndex + 0].Position.Y = destRect.Top;        // y
            target[startIndex + 0].Position.Z = z;                          // z
            target[startIndex + 0].Position.W = 1.0f;                          // rhw
            target[startIndex + 0].Color = colors.topLeft.ToARGB();                      // color
            target[startIndex + 0].TextureCoordinates.X = textureRect.Left;   // u1
            target[startIndex + 0].TextureCoordinates.Y = textureRect.Top;   // v1

            target[startIndex + 1].Position.X = destRect.Right;       // x
            target[startIndex + 1].Position.Y = destRect.Bottom;       // y
            target[startIndex + 1].Position.Z = z;                          // z
            target[startIndex + 1].Position.W = 1.0f;                          // rhw
            target[startIndex + 1].Color = colors.bottomRight.ToARGB();                           // color
            target[startIndex + 1].TextureCoordinates.X = textureRect.Right;  // u2
            target[startIndex + 1].TextureCoordinates.Y = textureRect.Bottom;  // v2

            target[startIndex + 2].Position.X = destRect.Left;        // x
            target[startIndex + 2].Position.Y = destRect.Bottom;        // y
            target[startIndex + 2].Position.Z = z;                          // z
            target[startIndex + 2].Position.W = 1.0f;                          // rhw
            target[startIndex + 2].Color = colors.bottomLeft.ToARGB();                         // color
            target[startIndex + 2].TextureCoordinates.X = textureRect.Left;   // u1
            target[startIndex + 2].TextureCoordinates.Y = textureRect.Bottom;   // v2

            indecies[startIndex + 0] = (ushort)(startIndex + 0);
            indecies[startIndex + 1] = (ushort)(startIndex + 1);
            indecies[startIndex + 2] = (ushort)(startIndex + 2);

            // The corners shared by both triangles are copied, so the second triangle reuses the
            // first triangle's top-left and bottom-right values exactly.
            target[startIndex + 3] = target[startIndex + 0];

            target[startIndex + 4].Position.X = destRect.Right;       // x
            target[startIndex + 4].Position.Y = destRect.Top;        // y
            target[startIndex + 4].Position.Z = z;                          // z
            target[startIndex + 4].Position.W = 1.0f;                          // rhw
            target[startIndex + 4].Color = colors.topRight.ToARGB();                           // color
            target[startIndex + 4].TextureCoordinates.X = textureRect.Right;  // u2
            target[startIndex + 4].TextureCoordinates.Y = textureRect.Top;  // v2

            target[startIndex + 5] = target[startIndex + 1];

            indecies[startIndex + 3] = (ushort)(startIndex + 3);
            indecies[startIndex + 4] = (ushort)(startIndex + 4);
            indecies[startIndex + 5] = (ushort)(startIndex + 5);
        }

        /// <summary>
        /// Uploads the whole _vertices array with Discard; the flag then skips the upload until it
        /// is cleared again.
        /// </summary>
        private void updateVertexBuffer()
        {
            if (vertexBufferUpToDate) return;

            DataStream dataStream = _vertexBuffer.Lock(0, 0, LockFlags.Discard);
            dataStream.WriteRange(_vertices);
            _vertexBuffer.Unlock();

            vertexBufferUpToDate = true;
        }

        #region Implementation of IGraphicsDriverBackend

        /// <summary>
        /// Every created texture is registered so that device loss and reset reach it. This blank
        /// texture has no file name, so both calls leave it untouched.
        /// </summary>
        public override Texture CreateTexture()
        {
            D3D9Texture tex = new D3D9Texture(this);
            _textures.Add(tex);
            return tex;
        }

        public override Texture CreateTexture(float size)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The wrapper is added to _textures before the file loads, so a load that throws leaves an
        /// empty wrapper in the list.
        /// </summary>
        public override Texture CreateTexture(string filename, string resourceGroup)
        {
            D3D9Texture tex = new D3D9Texture(this);
            _textures.Add(tex);
            tex.LoadFromFile(filename);
            return tex;
        }


        /// <summary>
        /// Disposing releases only the Direct3D texture. The wrappers are then dropped from the
        /// list and will no longer be rebuilt on reset. The debug image stays, as lines are drawn
        /// with it.
        /// </summary>
        public override void DestroyAllTextures()
        {
            // Taken out first so the loop does not dispose it, then put back as the list's only
            // entry.
            _textures.Remove(_debugImage);
            foreach (D3D9Texture texture in _textures)
            {
                texture.Dispose();
            }
            _textures.Clear();
            _textures.Add(_debugImage);
        }


        /// <summary>
        /// The texture is disposed and dropped from _textures, so it is not reloaded on the next
        /// device reset.
        /// </summary>
        public override void DestroyTexture(Texture texture)
        {
            // The removal runs even for null; List.Remove returns false when the entry is not
            // found.
            if (texture != null)
                ((IDisposable)texture).Dispose();
            _textures.Remove(texture as D3D9Texture);
        }
        #endregion

        #region Implementation of IPropertySource
        /// <summary>
        /// The sizes come from the live device's viewport on every read, so they follow resets and
        /// viewport changes.
        /// </summary>
        public override float Width
        {
            get
            {
                return Device.Viewport.Width;
            }
        }

        public override float Height
        {
            get
            {
                return Device.Viewport.Height;
            }
        }

        public override System.Drawing.SizeF Size
        {
            get
            {
                var vp = Device.Viewport;
                return new SizeF(vp.Width, vp.Height);
            }
        }

        public override Rect Rect
        {
            get
            {
                return new Rect(0, 0, Device.Viewport.Width, Device.Viewport.Height);
            }
        }

        public override int MaxTextureSize
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Fixed at 96 in both directions, whatever the display reports.
        /// </summary>
        public override int HorizontalScreenDPI
        {
            get { return 96; }
        }

        public override int VerticalScreenDPI
        {
            get { return 96; }
        }

        /// <summary>
        /// Read through the manager on every access, so it returns whichever device the manager
        /// currently holds.
        /// </summary>
        public Device Device { get { return _graphicsDeviceManager.Direct3D9.Device; } }   
        #endregion

        /// <summary>
        /// Position and colour without texture coordinates, 20 bytes per vertex under
        /// Marshal.SizeOf; it is the element type of the line list that ClearRenderList empties.
        /// </summary>
        public struct TransformedColored
        {
            [VertexElement(SlimDX.Direct3D9.DeclarationType.Float4, DeclarationUsage.PositionTransformed)]
            public Vector4 Position;
            [VertexElement(SlimDX.Direct3D9.DeclarationType.Color, DeclarationUsage.Color)]
            public Int32 Color;

            public static int SizeInBytes
            {
                get
                {
                    return Marshal.SizeOf(typeof(TransformedColored));
                }
            }

            /// <summary>
            /// Gets the primitive vertex format.
            /// </summary>
            public static VertexFormat Format
            {
                get
                {
                    return VertexFormat.Diffuse | VertexFormat.PositionRhw;
                }
            }
        }
        #endregion
    }
}
