// Stand-in for SlimDX.Direct3D9: Direct3D 9 and its device do not exist on this machine, so this
// device draws no pixels. Its resources hold real memory, and it records every draw in DrawCalls
// for the example and the tests to read. Only the members that Sollano.Framework calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9
{
    public class Direct3D
    {
    }

    public class PresentParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public bool Windowed { get; set; }
    }

    public struct Viewport
    {
        public int Width;
        public int Height;
    }

    public class Capabilities
    {
        /// <summary>
        /// No restriction on texture sizes.
        /// </summary>
        public TextureCaps TextureCaps { get; internal set; }
    }

    /// <summary>
    /// One draw as the device received it: the vertices' bytes, stride apart.
    /// </summary>
    public class DrawCall
    {
        public PrimitiveType PrimitiveType;
        public int PrimitiveCount;
        public BaseTexture Texture;
        public byte[] Vertices;
        public int Stride;
    }

    public class Device
    {
        private BaseTexture _texture;
        private VertexBuffer _streamSource;
        private int _streamOffset;
        private int _streamStride;

        /// <summary>
        /// This stub's device takes only the back-buffer size of the first PresentParameters,
        /// ignores the other arguments and cannot fail. SlimDX, by contrast, creates a real
        /// Direct3D device and throws when that fails.
        /// </summary>
        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
            Viewport = new Viewport { Width = presentParameters[0].BackBufferWidth, Height = presentParameters[0].BackBufferHeight };
            Capabilities = new Capabilities();
            DrawCalls = new List<DrawCall>();
        }

        public Viewport Viewport { get; private set; }
        public Capabilities Capabilities { get; private set; }
        public VertexFormat VertexFormat { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public List<DrawCall> DrawCalls { get; private set; }

        /// <summary>
        /// Only stage 0 is kept: it is the one that the draws record.
        /// </summary>
        public void SetTexture(int sampler, BaseTexture texture)
        {
            if (sampler == 0)
            {
                _texture = texture;
            }
        }

        public void SetStreamSource(int stream, VertexBuffer vertexBuffer, int offsetInBytes, int stride)
        {
            _streamSource = vertexBuffer;
            _streamOffset = offsetInBytes;
            _streamStride = stride;
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            var vertices = new byte[VertexCount(primitiveCount) * _streamStride];
            Array.Copy(_streamSource.Memory, _streamOffset + startVertex * _streamStride, vertices, 0, vertices.Length);
            Record(primitiveType, primitiveCount, vertices, _streamStride);
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, int startIndex, int primitiveCount, T[] data) where T : struct
        {
            int stride = Marshal.SizeOf(typeof(T));
            var vertices = new byte[VertexCount(primitiveCount) * stride];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(new IntPtr(handle.AddrOfPinnedObject().ToInt64() + startIndex * stride), vertices, 0, vertices.Length);
            }
            finally
            {
                handle.Free();
            }
            Record(primitiveType, primitiveCount, vertices, stride);
        }

        /// <summary>
        /// A triangle list is the only primitive type drawn: three vertices each.
        /// </summary>
        private static int VertexCount(int primitiveCount)
        {
            return primitiveCount * 3;
        }

        private void Record(PrimitiveType primitiveType, int primitiveCount, byte[] vertices, int stride)
        {
            DrawCalls.Add(new DrawCall { PrimitiveType = primitiveType, PrimitiveCount = primitiveCount, Texture = _texture, Vertices = vertices, Stride = stride });
        }
    }

    public abstract class ComObject : IDisposable
    {
        public bool Disposed { get; private set; }

        public virtual void Dispose()
        {
            Disposed = true;
        }
    }

    /// <summary>
    /// A resource's memory, pinned for its lifetime so that a locked DataStream can point into it.
    /// </summary>
    public abstract class Resource : ComObject
    {
        private GCHandle _handle;

        protected Resource(int sizeInBytes)
        {
            Memory = new byte[sizeInBytes];
            _handle = GCHandle.Alloc(Memory, GCHandleType.Pinned);
        }

        internal byte[] Memory { get; private set; }

        /// <summary>
        /// A size of 0 maps everything from the offset on, as a Direct3D lock does.
        /// </summary>
        protected DataStream Map(int offset, int size)
        {
            return new DataStream(new IntPtr(_handle.AddrOfPinnedObject().ToInt64() + offset), size == 0 ? Memory.Length - offset : size);
        }

        public override void Dispose()
        {
            if (!Disposed)
            {
                _handle.Free();
            }
            base.Dispose();
        }
    }

    public abstract class BaseTexture : Resource
    {
        protected BaseTexture(int sizeInBytes)
            : base(sizeInBytes)
        {
        }
    }

    /// <summary>
    /// Level 0 only, four bytes a pixel.
    /// </summary>
    public class Texture : BaseTexture
    {
        private readonly int _width;
        private readonly int _height;

        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
            : base(width * height * 4)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Takes the size from a BMP header; any other data is refused.
        /// </summary>
        public static Texture FromStream(Device device, Stream stream)
        {
            // Only the size is read here and the pixels stay zero, unlike SlimDX, which decodes
            // the image into the texture in any format D3DX reads.
            byte[] header = new BinaryReader(stream).ReadBytes(26);
            if (header.Length < 26 || header[0] != 'B' || header[1] != 'M')
            {
                throw new InvalidDataException("The stream holds no BMP image.");
            }
            return new Texture(device, BitConverter.ToInt32(header, 18), Math.Abs(BitConverter.ToInt32(header, 22)), 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
        }

        /// <summary>
        /// This overload ignores the stream, the filters and the colour key and returns a zeroed
        /// texture of the given size, unlike SlimDX, which decodes the stream's image into it.
        /// </summary>
        public static Texture FromStream(Device device, Stream stream, int width, int height, int levelCount, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            return new Texture(device, width, height, levelCount, usage, format, pool);
        }

        public SurfaceDescription GetLevelDescription(int level)
        {
            return new SurfaceDescription { Width = _width, Height = _height };
        }

        public DataRectangle LockRectangle(int level, LockFlags flags)
        {
            return new DataRectangle(_width * 4, Map(0, 0));
        }

        public void UnlockRectangle(int level)
        {
        }
    }

    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
    }

    public class VertexBuffer : Resource
    {
        public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
            : base(sizeInBytes)
        {
        }

        public DataStream Lock(int offset, int size, LockFlags flags)
        {
            return Map(offset, size);
        }

        public void Unlock()
        {
        }
    }

    public class VertexDeclaration : ComObject
    {
        private readonly VertexElement[] _elements;

        public VertexDeclaration(Device device, VertexElement[] elements)
        {
            _elements = (VertexElement[])elements.Clone();
        }

        public VertexElement[] GetDeclaration()
        {
            return (VertexElement[])_elements.Clone();
        }
    }

    public struct VertexElement
    {
        public static readonly VertexElement VertexDeclarationEnd = new VertexElement(0xFF, 0, DeclarationType.Unused, DeclarationMethod.Default, 0, 0);

        public short Stream;
        public short Offset;
        public DeclarationType Type;
        public DeclarationMethod Method;
        public DeclarationUsage Usage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, DeclarationType declarationType, DeclarationMethod declarationMethod, DeclarationUsage declarationUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            Type = declarationType;
            Method = declarationMethod;
            Usage = declarationUsage;
            UsageIndex = usageIndex;
        }
    }

    public enum DeviceType { Hardware = 1 }

    [Flags]
    public enum CreateFlags { HardwareVertexProcessing = 0x40 }

    [Flags]
    public enum Usage { None = 0, WriteOnly = 0x8, Dynamic = 0x200 }

    public enum Format { A8R8G8B8 = 21 }

    public enum Pool { Default = 0, Managed = 1 }

    [Flags]
    public enum Filter { Point = 2 }

    [Flags]
    public enum LockFlags { None = 0, Discard = 0x2000 }

    [Flags]
    public enum TextureCaps { Pow2 = 0x2, NonPow2Conditional = 0x100 }

    [Flags]
    public enum VertexFormat { PositionRhw = 0x4, Diffuse = 0x40, Texture1 = 0x100 }

    public enum PrimitiveType { TriangleList = 4 }

    public enum DeclarationType { Float2 = 1, Float4 = 3, Color = 4, Unused = 17 }

    public enum DeclarationMethod { Default = 0 }

    public enum DeclarationUsage { TextureCoordinate = 5, PositionTransformed = 9, Color = 10 }
}
