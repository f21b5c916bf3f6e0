/*
 * Builds a windowed Direct3D 9 hardware device for a window and back-buffer size, held by the
 * Direct3D9Manager that GraphicsDeviceManager creates. The manager also turns a vertex struct's
 * attributed fields into a vertex declaration for that device.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SlimDX.Direct3D9;
using Sollano.Framework.Core;

namespace Sollano.Framework
{
    /// <summary>
    /// Creates the graphics device for a window and hands it to the renderers.
    /// </summary>
    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(IntPtr windowHandle, int backBufferWidth, int backBufferHeight)
        {
            // Direct3D9Manager's constructor is internal, so code outside this assembly gets one
            // only through here.
            Direct3D9 = new Direct3D9Manager(windowHandle, backBufferWidth, backBufferHeight);
        }

        public Direct3D9Manager Direct3D9 { get; private set; }
    }

    public class Direct3D9Manager
    {
        internal Direct3D9Manager(IntPtr windowHandle, int backBufferWidth, int backBufferHeight)
        {
            var presentParameters = new PresentParameters { BackBufferWidth = backBufferWidth, BackBufferHeight = backBufferHeight, Windowed = true };
            Device = new Device(new Direct3D(), 0, DeviceType.Hardware, windowHandle, CreateFlags.HardwareVertexProcessing, presentParameters);
        }

        public Device Device { get; private set; }

        /// <summary>
        /// One element in stream 0 for each [VertexElement] field of the struct, at the field's
        /// offset, in layout order.
        /// </summary>
        public VertexDeclaration CreateVertexDeclaration(Type vertexType)
        {
            // Marshal.OffsetOf is taken for every field, attributed or not, so a type with
            // automatic layout (a class by default) throws. Example: a struct with a Float4
            // PositionTransformed field at 0 and a Color Color field at 16 gives (0, 0, Float4,
            // PositionTransformed), then (0, 16, Color, Color), then the end marker.
            var elements = vertexType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(field => new { Attribute = (VertexElementAttribute)Attribute.GetCustomAttribute(field, typeof(VertexElementAttribute)), Offset = Marshal.OffsetOf(vertexType, field.Name).ToInt32() })
                .Where(field => field.Attribute != null)
                .OrderBy(field => field.Offset)
                .Select(field => new VertexElement(0, (short)field.Offset, field.Attribute.Type, DeclarationMethod.Default, field.Attribute.Usage, 0))
                .Concat(new[] { VertexElement.VertexDeclarationEnd });
            return new VertexDeclaration(Device, elements.ToArray());
        }
    }
}
