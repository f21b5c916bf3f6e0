// Stand-in for DirectShowLib, which no registry serves. DirectShow is Windows' COM media framework
// and there is no COM on this machine: the filter classes below are COM classes under DirectShow's
// CLSIDs, so creating one fails here. Only what Sollano.Framework calls is declared.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    [ComImport, Guid("E436EBB3-524F-11CE-9F53-0020AF0BA770")]
    public class FilterGraph
    {
    }

    [ComImport, Guid("C1F400A0-3F08-11D3-9F0B-006008039E37")]
    public class SampleGrabber
    {
    }

    [ComImport, Guid("C1F400A4-3F08-11D3-9F0B-006008039E37")]
    public class NullRenderer
    {
    }

    /// <summary>
    /// Like every interface in this stub, it is declared without the ComImport, Guid and
    /// InterfaceType attributes that DirectShowLib puts on its interfaces, so a COM object cannot
    /// be cast to it here.
    /// </summary>
    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter filter, string name);
        int RemoveFilter(IBaseFilter filter);
        int FindFilterByName(string name, out IBaseFilter filter);
        int Connect(IPin pinOut, IPin pinIn);
        int RenderFile(string file, string playList);
    }

    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
        int StopWhenReady();
    }

    public interface IMediaEventEx
    {
        int GetEventHandle(out IntPtr eventHandle);
        int GetEvent(out EventCode eventCode, out IntPtr param1, out IntPtr param2, int timeout);
        int FreeEventParams(EventCode eventCode, IntPtr param1, IntPtr param2);
    }

    public interface IMediaEventSink
    {
        int Notify(EventCode eventCode, IntPtr param1, IntPtr param2);
    }

    public interface IMediaSeeking
    {
        int GetDuration(out long duration);
        int GetCurrentPosition(out long current);
        int SetPositions(DsLong current, AMSeekingSeekingFlags currentFlags, DsLong stop, AMSeekingSeekingFlags stopFlags);
    }

    public interface IMediaPosition
    {
        int put_CurrentPosition(double time);
    }

    public interface IBaseFilter
    {
        int EnumPins(out IEnumPins enumPins);
    }

    public interface IEnumPins
    {
        /// <summary>
        /// Returns 0 (S_OK) when all the pins asked for were fetched.
        /// </summary>
        int Next(int count, IPin[] pins, IntPtr fetched);
    }

    public interface IPin
    {
        int ConnectedTo(out IPin pin);
        int Disconnect();
        int QueryDirection(out PinDirection direction);
    }

    public interface ISampleGrabber
    {
        int SetOneShot(bool oneShot);
        int SetMediaType(AMMediaType mediaType);
        int GetConnectedMediaType(AMMediaType mediaType);
        int SetBufferSamples(bool bufferThem);
        int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double sampleTime, IMediaSample sample);
        int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);
    }

    public interface IMediaSample
    {
    }

    public interface IPersistStream
    {
        int Load(IStream stream);
    }

    /// <summary>
    /// This stub lacks the fixedSizeSamples, temporalCompression and sampleSize fields that
    /// DirectShowLib's AMMediaType has between subType and formatType, so its marshalled layout
    /// differs from AM_MEDIA_TYPE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    /// <summary>
    /// VIDEOINFOHEADER: the source and target rectangles take the first 32 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public class VideoInfoHeader
    {
        [FieldOffset(32)] public int BitRate;
        [FieldOffset(36)] public int BitErrorRate;
        [FieldOffset(40)] public long AvgTimePerFrame;
        [FieldOffset(48)] public BitmapInfoHeader BmiHeader;
    }

    /// <summary>
    /// BITMAPINFOHEADER.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    /// <summary>
    /// A reference time passed by reference.
    /// </summary>
    public class DsLong
    {
        private readonly long _value;

        public DsLong(long value)
        {
            _value = value;
        }

        public long ToInt64()
        {
            return _value;
        }
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid ARGB32 = new Guid("773C9AC0-3274-11D0-B724-00AA006C1A01");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589F80-C356-11CE-BF01-00AA0055595A");
    }

    public enum PinDirection { Input = 0, Output = 1 }

    [Flags]
    public enum AMSeekingSeekingFlags { NoPositioning = 0, AbsolutePositioning = 1 }

    public enum EventCode { Complete = 0x01, UserAbort = 0x02 }

    public static class DsError
    {
        /// <summary>
        /// For a negative code this stub throws only through Marshal.ThrowExceptionForHR, unlike
        /// DirectShowLib, which throws a COMException carrying DirectShow's error text when it has
        /// text for that code.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsUtils
    {
        /// <summary>
        /// Frees the format block and releases the object that a media type holds, and zeroes both.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType.formatSize != 0)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            }
            if (mediaType.unkPtr != IntPtr.Zero)
            {
                Marshal.Release(mediaType.unkPtr);
            }
            mediaType.formatSize = 0;
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.unkPtr = IntPtr.Zero;
        }
    }

    public static class DsFindPin
    {
        /// <summary>
        /// The index-th pin of the filter with the given direction, or null; the pins passed over
        /// and the enumerator are released.
        /// </summary>
        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
        {
            IEnumPins enumPins;
            DsError.ThrowExceptionForHR(filter.EnumPins(out enumPins));
            try
            {
                var pins = new IPin[1];
                while (enumPins.Next(1, pins, IntPtr.Zero) == 0)
                {
                    PinDirection pinDirection;
                    DsError.ThrowExceptionForHR(pins[0].QueryDirection(out pinDirection));
                    if (pinDirection == direction && index-- == 0)
                    {
                        return pins[0];
                    }
                    Marshal.ReleaseComObject(pins[0]);
                }
                return null;
            }
            finally
            {
                Marshal.ReleaseComObject(enumPins);
            }
        }
    }
}
