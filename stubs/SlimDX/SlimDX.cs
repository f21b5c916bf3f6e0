// Stand-in for the SlimDX library's core types (vectors and locked memory), which no registry
// serves. Only the members that Sollano.Framework calls; written from those callers.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX
{
    /// <summary>
    /// Unlike SlimDX's Vector2, which also has arithmetic operators and helpers such as Dot and
    /// Normalize, this stub has only the fields, the constructor, equality and ToString.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static bool operator ==(Vector2 left, Vector2 right)
        {
            return left.X == right.X && left.Y == right.Y;
        }

        public static bool operator !=(Vector2 left, Vector2 right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2 && this == (Vector2)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return string.Format("X:{0} Y:{1}", X, Y);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static bool operator ==(Vector4 left, Vector4 right)
        {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z && left.W == right.W;
        }

        public static bool operator !=(Vector4 left, Vector4 right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector4 && this == (Vector4)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 31) ^ (Z.GetHashCode() * 961) ^ (W.GetHashCode() * 29791);
        }

        public override string ToString()
        {
            return string.Format("X:{0} Y:{1} Z:{2} W:{3}", X, Y, Z, W);
        }
    }

    /// <summary>
    /// Writes values one after another into memory that a locked resource owns.
    /// </summary>
    public class DataStream : IDisposable
    {
        private readonly long _size;
        private long _position;

        /// <summary>
        /// SlimDX's DataStream derives from System.IO.Stream and has public constructors. This stub
        /// is only IDisposable and can be built only inside its own assembly.
        /// </summary>
        internal DataStream(IntPtr dataPointer, long size)
        {
            DataPointer = dataPointer;
            _size = size;
        }

        public IntPtr DataPointer { get; private set; }

        public void Write<T>(T value) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            if (_position + size > _size)
            {
                throw new EndOfStreamException();
            }
            Marshal.StructureToPtr(value, new IntPtr(DataPointer.ToInt64() + _position), false);
            _position += size;
        }

        public void WriteRange<T>(T[] data) where T : struct
        {
            foreach (T value in data)
            {
                Write(value);
            }
        }

        /// <summary>
        /// The memory belongs to the locked resource, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DataRectangle
    {
        public DataRectangle(int pitch, DataStream data)
        {
            Pitch = pitch;
            Data = data;
        }

        public int Pitch { get; private set; }

        public DataStream Data { get; private set; }
    }
}
