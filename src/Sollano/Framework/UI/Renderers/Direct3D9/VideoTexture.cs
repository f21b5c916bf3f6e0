/*
 * Plays a video file through a DirectShow filter graph and copies each decoded frame into one of
 * two Direct3D 9 textures. LoadFile tears down any earlier graph and has SetupGraph build a new
 * one, which routes video through a sample grabber into a null renderer and records the frame and
 * texture sizes; LoadFile then creates the two textures. The grabber's callback calls Update,
 * which writes the frame into the texture not being shown, swaps the index and raises
 * NewVideoTextureEvent. Play starts a watcher thread that drains graph events under _objectLock
 * and on completion stops, loops or raises VideoCompleted. CloseInterfaces sets the state to
 * Exiting and signals that thread to end.
 */
namespace Sollano.Framework.UI.Renderers.Direct3D9
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Threading;

    using SlimDX;
    using SlimDX.Direct3D9;

    using DirectShowLib;
    using DirectShowLib.Utils;

    using Sollano.Framework.Core;

    #region VideoTexture

    public partial class VideoTexture : IDisposable
    {
        // Playback State
        private enum PlaybackState { Stopped, Paused, Running, Exiting };
        /// <summary>
        /// Backing delegates for the two events; the accessors below change them with
        /// compare-and-swap instead of a lock.
        /// </summary>
        private EventHandler<NewVideoTextureEventArgs> _newVideoTextureEvent;
        private EventHandler _videoCompleted;

        #region NewVideoTextureEvent

        /// <summary>
        /// Each accessor reads the field, builds the combined or reduced delegate, and publishes it
        /// only if the field still holds what was read. If another thread changed the field
        /// meanwhile, CompareExchange returns that other value and the loop retries, so no
        /// concurrent add or remove is lost.
        /// </summary>
        public event EventHandler<NewVideoTextureEventArgs> NewVideoTextureEvent
        {
            add
            {
                EventHandler<NewVideoTextureEventArgs> oldHandler;
                EventHandler<NewVideoTextureEventArgs> newHandler;
                do
                {
                    oldHandler = _newVideoTextureEvent;
                    newHandler = (EventHandler<NewVideoTextureEventArgs>)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange<EventHandler<NewVideoTextureEventArgs>>(ref _newVideoTextureEvent, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                EventHandler<NewVideoTextureEventArgs> oldHandler;
                EventHandler<NewVideoTextureEventArgs> newHandler;
                do
                {
                    oldHandler = _newVideoTextureEvent;
                    newHandler = (EventHandler<NewVideoTextureEventArgs>)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange<EventHandler<NewVideoTextureEventArgs>>(ref _newVideoTextureEvent, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Passes the texture at activeTexture, which Update has just switched to the newly written
        /// frame.
        /// </summary>
        private void RaiseNewVideoTextureEvent()
        {
            // Read once, so a handler removed on another thread meanwhile leaves no null to call.
            EventHandler<NewVideoTextureEventArgs> newVideoTextureEvent = _newVideoTextureEvent;
            if (newVideoTextureEvent != null)
            {
                newVideoTextureEvent(this, new NewVideoTextureEventArgs(_textures[activeTexture]));
            }
        }

        #endregion

        #region VideoCompleted event

        /// <summary>
        /// Raised by the watcher thread or by the parameterless Update when playback ends without
        /// looping.
        /// </summary>
        public event EventHandler VideoCompleted
        {
            add
            {
                EventHandler oldHandler;
                EventHandler newHandler;
                do
                {
                    oldHandler = _videoCompleted;
                    newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange<EventHandler>(ref _videoCompleted, newHandler, oldHandler) != oldHandler);
            }
            remove
            {
                EventHandler oldHandler;
                EventHandler newHandler;
                do
                {
                    oldHandler = _videoCompleted;
                    newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange<EventHandler>(ref _videoCompleted, newHandler, oldHandler) != oldHandler);
            }
        }

        #endregion

        #region Properties

        #region Texture

        /// <summary>
        /// Index into _textures of the last complete frame. Update switches it between 0 and 1 on
        /// every frame, once the new frame is written.
        /// </summary>
        private int activeTexture = 0;
        /// <summary>
        /// Created by LoadFile and disposed and nulled by CloseInterfaces, so Texture may only be
        /// read after a successful LoadFile and before Close.
        /// </summary>
        private D3D9Texture[] _textures;

        public Sollano.Framework.UI.Texture Texture
        {
            get { return _textures[activeTexture]; }
        }

        #endregion

        #region TextureSize

        /// <summary>
        /// Set by SaveSizeInfo; larger than VideoSize when the device needs power-of-two textures.
        /// </summary>
        public Size TextureSize { get; private set; }

        public int TextureWidth
        {
            get { return this.TextureSize.Width; }
        }
        public int TextureHeight
        {
            get { return this.TextureSize.Height; }
        }

        #endregion

        #region VideoSize

        /// <summary>
        /// Frame size from the grabber's connected VideoInfoHeader; Update copies VideoHeight rows
        /// of this width.
        /// </summary>
        public Size VideoSize { get; private set; }

        public int VideoWidth
        {
            get { return this.VideoSize.Width; }
        }
        public int VideoHeight
        {
            get { return this.VideoSize.Height; }
        }

        #endregion

        #region VideoFile

        private string videoFile;

        public string VideoFile
        {
            get { return this.videoFile; }
            set { this.videoFile = value; }
        }

        #endregion

        #region IsLooping

        private bool isLooping;

        /// <summary>
        /// Read only when playback reaches the end, so a change takes effect at the next
        /// completion.
        /// </summary>
        public bool IsLooping
        {
            get { return this.isLooping; }
            set { this.isLooping = value; }
        }

        #endregion

        #region CurrentState

        /// <summary>
        /// Exiting, the state left after CloseInterfaces, reports as Stopped, as Stopped itself
        /// does.
        /// </summary>
        public VideoState CurrentState
        {
            get
            {
                switch (playbackState)
                {
                    case PlaybackState.Running:
                        return VideoState.Playing;
                    case PlaybackState.Paused:
                        return VideoState.Paused;
                    default:
                        return VideoState.Stopped;
                }
            }
        }

        #endregion

        #region CurrentPosition

        /// <summary>
        /// Volatile because the watcher thread reads it while the caller's thread changes it
        /// through Play, Pause, Stop and CloseInterfaces.
        /// </summary>
        private volatile PlaybackState playbackState;
        /// <summary>
        /// Chooses the watcher thread (true) or polling through the parameterless Update (false);
        /// nothing shown changes it from true.
        /// </summary>
        private bool useThread = true;
        /// <summary>
        /// Serializes CloseInterfaces against the watcher's event drain, so the graph is not torn
        /// down while events are being read.
        /// </summary>
        private object _objectLock = new object();
        /// <summary>
        /// Last known position in 100-nanosecond units, the default IMediaSeeking time format.
        /// </summary>
        private long currentPosition = 0;

        /// <summary>
        /// Queries the graph when one is open and otherwise returns the cached value; dividing by
        /// 10,000,000 gives seconds, so 25,000,000 reads as 2.5.
        /// </summary>
        public double CurrentPosition
        {
            get
            {
                if (this._ms != null)
                {
                    DsError.ThrowExceptionForHR(this._ms.GetCurrentPosition(out currentPosition));
                }
                return (currentPosition / 10000000.0);
            }

            // Clamps to the range 0 to Duration, so 90 becomes 60 on a 60-second clip, then seeks
            // through IMediaPosition, which takes seconds.
            set
            {
                if(value < 0.0f) value = 0.0f;
                if(value > this.Duration) value = this.Duration;
                DsError.ThrowExceptionForHR(this._mp.put_CurrentPosition(value));
                currentPosition = (long)value * 10000000;
            }
        }

        #endregion

        #endregion

        #region Members

        private D3D9Renderer _renderer;

        /// <summary>
        /// The renderer must be a D3D9Renderer; any other type fails the cast here.
        /// </summary>
        public VideoTexture(Renderer renderer)
        {
            this._renderer = (D3D9Renderer)renderer;
        }

        #endregion

        #region LoadFile
        /// <summary>
        /// SetupGraph must run first because it sets TextureSize, which sizes both textures. If
        /// anything throws, Dispose releases whatever was built and the exception is rethrown. The
        /// state ends as Stopped, replacing the Exiting left by CloseInterfaces so that Play can
        /// start again.
        /// </summary>
        public void LoadFile(string videoFile)
        {
            CloseInterfaces();
            try
            {
                this.videoFile = videoFile;
                SetupGraph(this.videoFile);

                _textures = new D3D9Texture[2];
                _textures[0] = new D3D9Texture(this._renderer);
                // A8R8G8B8 uses 4 bytes per pixel in the same layout as the ARGB32 frames the
                // grabber was asked for, so Update copies rows without conversion.
                _textures[0].Create(TextureWidth, TextureHeight, 1, SlimDX.Direct3D9.Usage.None, SlimDX.Direct3D9.Format.A8R8G8B8, SlimDX.Direct3D9.Pool.Managed);

                _textures[1] = new D3D9Texture(this._renderer);
                _textures[1].Create(TextureWidth, TextureHeight, 1, SlimDX.Direct3D9.Usage.None, SlimDX.Direct3D9.Format.A8R8G8B8, SlimDX.Direct3D9.Pool.Managed);
                playbackState = PlaybackState.Stopped;
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Close()
        {
            this.CloseInterfaces();
        }

        #endregion

        #region DShow Interfaces

        /// <summary>
        /// Only _fg holds the created COM object; the others are interfaces obtained from it by
        /// casting, so CloseInterfaces releases _fg alone and just nulls the rest.
        /// </summary>
        private FilterGraph _fg = null;
        private IGraphBuilder _gb = null;
        private IMediaControl _mc = null;
        private IMediaEventEx _me = null;
        private IMediaSeeking _ms = null;
        private IMediaPosition _mp = null;

        private void InitInterfaces()
        {
            LogManager.Verbose("Initializing DShow interfaces ...");
            this._fg = new DirectShowLib.FilterGraph();
            this._gb = this._fg as IGraphBuilder;
            this._mc = this._gb as IMediaControl;
            this._me = this._gb as IMediaEventEx;
            this._ms = this._gb as IMediaSeeking;
            this._mp = this._gb as IMediaPosition;
            LogManager.Verbose("DShow interfaces initialized.");
        }

        /// <summary>
        /// Can be called more than once, since each part first checks for null or for Exiting. It
        /// stops the graph and sets Exiting, then signals the watcher's wait handle so the thread
        /// leaves its wait at once rather than after the 100 ms timeout. Last it releases the graph
        /// and disposes both textures.
        /// </summary>
        private void CloseInterfaces()
        {
            lock (this._objectLock)
            {
                // Stop the graph
                if (this._mc != null)
                {
                    DsError.ThrowExceptionForHR(this._mc.StopWhenReady());
                    this._mc = null;
                }

                // Shut down the thread
                if (playbackState != PlaybackState.Exiting)
                {
                    playbackState = PlaybackState.Exiting;
                    if (manualResetEvent != null)
                    {
                        manualResetEvent.Set();
                    }
                }

                this._ms = null;
                this._mp = null;
                this._me = null;
                this._gb = null;

                // Release and zero DirectShow interfaces
                if (this._fg != null)
                {
                    try
                    {
                        // The finally nulls the field even if the release throws, so a later call
                        // does not release it again.
                        Marshal.ReleaseComObject(this._fg);
                    }
                    finally
                    {
                        this._fg = null;
                    }
                }

                if (_textures != null)
                {
                    if (_textures[0] != null)
                    {
                        _textures[0].Dispose();
                        _textures[0] = null;
                    }
                    if (_textures[1] != null)
                    {
                        _textures[1].Dispose();
                        _textures[1] = null;
                    }
                }
            }

            GC.Collect();
        }

        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            CloseInterfaces();
        }
        #endregion

        #region SetupGraph

        /// <summary>
        /// Builds the decoding chain, then rewires its end. If a filter named "Video Renderer"
        /// exists, it and any "Color Space Converter" are cut out, and the upstream output is
        /// connected to the sample grabber, whose output feeds the null renderer. Frames then reach
        /// the grabber callback instead of a window. Each local COM reference left set is released
        /// in the finally block.
        /// </summary>
        private void SetupGraph(string videoFile)
        {
            InitInterfaces();

            IBaseFilter pVideoRenderer = null;
            ISampleGrabber pSampleGrabber = null;
            IBaseFilter pTmpRenderer = null;
            IBaseFilter pTmpConvertor = null;
            IPin pPin = null;
            IPin pPinNullRender = null;
            try
            {
                //获得播放文件的后缀名
                if (videoFile.EndsWith(".grf"))
                {
                    // EndsWith here compares case-sensitively, so only a lowercase ".grf"
                    // extension is loaded as a saved graph; anything else goes to RenderFile.
                    DirectShowLib.Utils.FilterGraphTools.LoadGraphFile(this._gb, videoFile);
                }
                else
                {
                    DsError.ThrowExceptionForHR(this._gb.RenderFile(videoFile, null));
                }

                pVideoRenderer = new NullRenderer() as IBaseFilter;
                DsError.ThrowExceptionForHR(this._gb.AddFilter(pVideoRenderer, "Null Renderer"));

                pSampleGrabber = new SampleGrabber() as ISampleGrabber;
                // The media type is set before the grabber joins any connection, so pin
                // negotiation can only produce ARGB32 video.
                ConfigureSampleGrabber(pSampleGrabber);
                DsError.ThrowExceptionForHR(this._gb.AddFilter((IBaseFilter)pSampleGrabber, "SampleGrabber"));

                DsError.ThrowExceptionForHR(_gb.FindFilterByName("Video Renderer", out pTmpRenderer));
                if (pTmpRenderer != null)
                {
                    // ConnectedTo returns the upstream output pin feeding the renderer; both ends
                    // are disconnected before the renderer is removed.
                    pPin = DsFindPin.ByDirection(pTmpRenderer, PinDirection.Input, 0);
                    pPinNullRender = null;
                    pPin.ConnectedTo(out pPinNullRender);//Gets the pin to which the current pin is connected.
                    pPin.Disconnect();//Disconnects the current pin from any other pin.
                    pPinNullRender.Disconnect();
                    //必须释放Com对象
                    Marshal.ReleaseComObject(pPin);
                    pPin = null;

                    _gb.RemoveFilter(pTmpRenderer);//Removes a filter from the graph.
                    Marshal.ReleaseComObject(pTmpRenderer);
                    pTmpRenderer = null;

                    // A null result means no converter. When one exists, the pin saved for
                    // reconnection is replaced by the converter's own upstream pin, so the
                    // converter is removed as well.
                    _gb.FindFilterByName("Color Space Converter", out pTmpConvertor);
                    if (pTmpConvertor != null)
                    {
                        Marshal.ReleaseComObject(pPinNullRender);
                        pPinNullRender = null;
                        pPin = DsFindPin.ByDirection(pTmpConvertor, PinDirection.Input, 0);
                        pPin.ConnectedTo(out pPinNullRender);
                        pPin.Disconnect();
                        pPinNullRender.Disconnect();
                        Marshal.ReleaseComObject(pPin);
                        pPin = null;
                        _gb.RemoveFilter(pTmpConvertor);
                        Marshal.ReleaseComObject(pTmpConvertor);
                        pTmpConvertor = null;
                    }

                    pPin = DsFindPin.ByDirection(((IBaseFilter)pSampleGrabber), PinDirection.Input, 0);
                    // IGraphBuilder.Connect may add intermediate filters if the two pins cannot
                    // connect directly.
                    _gb.Connect(pPinNullRender, pPin);
                    Marshal.ReleaseComObject(pPin);
                    pPin = null;
                    Marshal.ReleaseComObject(pPinNullRender);
                    pPinNullRender = null;

                    pPinNullRender = DsFindPin.ByDirection(((IBaseFilter)pSampleGrabber), PinDirection.Output, 0);
                    pPin = DsFindPin.ByDirection(pVideoRenderer, PinDirection.Input, 0);
                    _gb.Connect(pPinNullRender, pPin);
                    Marshal.ReleaseComObject(pPin);
                    pPin = null;
                    Marshal.ReleaseComObject(pPinNullRender);
                    pPinNullRender = null;
                }

                // Must follow the reconnection, since it reads the media type the grabber was
                // actually connected with.
                this.SaveSizeInfo(pSampleGrabber);

                DsError.ThrowExceptionForHR(pSampleGrabber.SetBufferSamples(true));
                // One-shot off keeps the graph streaming after the first sample instead of
                // stopping it.
                DsError.ThrowExceptionForHR(pSampleGrabber.SetOneShot(false));

                DsError.ThrowExceptionForHR(_ms.GetDuration(out _videoDuration));
            }
            catch (Exception ex)
            {
                LogManager.Exception(ex);
                throw;
            }
            finally
            {
                // Each reference is nulled right after being released in the try block, so this
                // only releases what an exception left behind.
                if (pVideoRenderer != null)
                {
                    Marshal.ReleaseComObject(pVideoRenderer);
                    pVideoRenderer = null;
                }
                if (pSampleGrabber != null)
                {
                    Marshal.ReleaseComObject(pSampleGrabber);
                    pSampleGrabber = null;
                }
                if (pTmpRenderer != null)
                {
                    Marshal.ReleaseComObject(pTmpRenderer);
                    pTmpRenderer = null;
                }
                if (pTmpConvertor != null)
                {
                    Marshal.ReleaseComObject(pTmpConvertor);
                    pTmpConvertor = null;
                }
                if (pPin != null)
                {
                    Marshal.ReleaseComObject(pPin);
                    pPin = null;
                }
                if (pPinNullRender != null)
                {
                    Marshal.ReleaseComObject(pPinNullRender);
                    pPinNullRender = null;
                }
            }
        }



        #endregion

        #region ConfigureSampleGrabber
        /// <summary>
        /// Only the major type, subtype and format type are set, leaving width and height to the
        /// upstream filter. Callback mode 1 makes the grabber call BufferCB with a pointer to the
        /// raw frame bytes; mode 0 would call SampleCB instead.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber sampleGrabber)
        {
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.ARGB32;
            media.formatType = FormatType.VideoInfo;
            DsError.ThrowExceptionForHR(sampleGrabber.SetMediaType(media));

            DsUtils.FreeAMMediaType(media);
            media = null;

            DsError.ThrowExceptionForHR(sampleGrabber.SetCallback(new SampleGrabberCallback(this), 1));
        }
        #endregion

        #region Duration & FramesPerSecond
        private long _videoDuration;

        public double Duration
        {
            get { return this._videoDuration / 10000000.0; }
        }

        /// <summary>
        /// Returns -1 when the header gave no frame time. For example, 333,667 units is 0.0333667 s
        /// per frame, about 29.97 fps, which rounds to 30.
        /// </summary>
        public int FramesPerSecond
        {
            get
            {
                if (this._avgTimePerFrame == 0)
                {
                    return -1;
                }
                float spf = this._avgTimePerFrame / 10000000.0f;
                float fps = 1.0f / spf;
                return (int)Math.Round(fps, 0, MidpointRounding.ToEven);
            }
        }

        /// <summary>
        /// Returns -1 in the same unknown case; otherwise 100-ns units divided by 10,000 give
        /// milliseconds, so 333,667 becomes about 33.37.
        /// </summary>
        public float MillisecondsPerFrame
        {
            get
            {
                if (this._avgTimePerFrame == 0)
                {
                    return -1.0f;
                }

                return (this._avgTimePerFrame / 10000.0f);
            }
        }
        #endregion

        #region SaveSizeInfo
        /// <summary>
        /// Bytes per frame row in the grabber buffer, used by Update to step from row to row.
        /// </summary>
        private int _videoStride = 0;
        public int _bitRate = 0;
        private long _avgTimePerFrame = 0;

        /// <summary>
        /// Throws NotSupportedException unless the connection carries a VideoInfo header. Once
        /// GetConnectedMediaType has filled the media type, the finally frees its format block
        /// whether or not an exception occurs.
        /// </summary>
        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            AMMediaType media = new AMMediaType();

            DsError.ThrowExceptionForHR(sampGrabber.GetConnectedMediaType(media));

            try
            {
                if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
                {
                    throw new NotSupportedException("Unknown Grabber Media Format");
                }

                VideoInfoHeader videoInfoHeader = (VideoInfoHeader)
                    Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));

                this.VideoSize = new Size(videoInfoHeader.BmiHeader.Width, videoInfoHeader.BmiHeader.Height);
                this._bitRate = videoInfoHeader.BitRate;
                this._avgTimePerFrame = videoInfoHeader.AvgTimePerFrame;

                // With 32-bit frames 640 pixels wide, the stride is 640 * 4 = 2560 bytes.
                this._videoStride = this.VideoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);

                // Texture Size
                int textureWidth = 1;
                int textureHeight = 1;
                // If the device requires power-of-two textures and lacks conditional
                // non-power-of-two support, each side doubles from 1 until it reaches the video
                // size, so 640 x 480 becomes 1024 x 512; otherwise the texture matches the video
                // exactly.
                if (((this._renderer.Device.Capabilities.TextureCaps & TextureCaps.Pow2) == TextureCaps.Pow2) &&
                    ((this._renderer.Device.Capabilities.TextureCaps & TextureCaps.NonPow2Conditional) != TextureCaps.NonPow2Conditional))
                {
                    while (textureWidth < this.VideoWidth)
                    {
                        textureWidth <<= 1;
                    }

                    while (textureHeight < this.VideoHeight)
                    {
                        textureHeight <<= 1;
                    }
                }
                else
                {
                    textureWidth = this.VideoWidth;
                    textureHeight = this.VideoHeight;
                }
                this.TextureSize = new Size(textureWidth, textureHeight);
            }
            finally
            {
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }

        #endregion

        #region Play
        /// <summary>
        /// Does nothing unless the state is Stopped or Paused and a graph is open, so it has no
        /// effect after Close until LoadFile runs again.
        /// </summary>
        public void Play()
        {
            if (playbackState == PlaybackState.Stopped || playbackState == PlaybackState.Paused)
            {
                if (this._mc != null)
                {
                    DsError.ThrowExceptionForHR(this._mc.Run());

                    // A paused graph's watcher is still running, so a new one starts only from
                    // Stopped.
                    if (this.useThread == true && playbackState == PlaybackState.Stopped)
                    {
                        ManualEventWatcher();
                    }
                    // The state changes only after Run succeeds, so a failed Run leaves it as it
                    // was.
                    playbackState = PlaybackState.Running;
                }
            }
        }
        #endregion

        #region Pause
        public void Pause()
        {
            if (playbackState == PlaybackState.Running)
            {
                if (this._mc != null)
                {
                    DsError.ThrowExceptionForHR(this._mc.Pause());
                    playbackState = PlaybackState.Paused;
                }
            }
        }
        #endregion

        #region Stop
        /// <summary>
        /// Stopping also seeks back to the start: the current position goes to 0, and NoPositioning
        /// leaves the stop position as it was.
        /// </summary>
        public void Stop()
        {
            if (playbackState == PlaybackState.Running || playbackState == PlaybackState.Paused)
            {
                if (this._mc != null)
                {
                    DsError.ThrowExceptionForHR(this._mc.Stop());
                    DsError.ThrowExceptionForHR(this._ms.SetPositions(new DsLong(0), AMSeekingSeekingFlags.AbsolutePositioning, new DsLong(0), AMSeekingSeekingFlags.NoPositioning));

                    playbackState = PlaybackState.Stopped;
                }
            }
        }

        /// <summary>
        /// Posts a user-abort event into the graph's own event queue without stopping the graph;
        /// the watcher thread reads it and leaves its loop. The playback state is not changed here.
        /// </summary>
        public void Abort()
        {
            if (playbackState == PlaybackState.Running || playbackState == PlaybackState.Paused)
            {
                if (this._gb != null)
                {
                    DsError.ThrowExceptionForHR((this._gb as IMediaEventSink).Notify(DirectShowLib.EventCode.UserAbort, IntPtr.Zero, IntPtr.Zero));
                }
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs from the grabber's BufferCB with a pointer to one ARGB32 frame, so it executes on
        /// the graph's streaming thread rather than the caller's.
        /// </summary>
        internal void Update(IntPtr ip, int bufferSize)
        {
            // The new frame goes into the texture other than the one shown, which becomes the shown
            // one only once the frame is written. Discard is only for dynamic textures, and these
            // are in the managed pool.
            int backTexture = 1 - activeTexture;
            DataRectangle rec = _textures[backTexture].D3DTexture.LockRectangle(0, LockFlags.None);

            // Upside-down (RGB -> BGR)
            for (int i = 0; i < this.VideoHeight; i++)
            {
                // Frame rows arrive bottom row first, so texture row i takes buffer row
                // VideoHeight - i - 1; at a height of 480, row 0 gets row 479. Each copy is
                // _videoStride bytes, but the destination advances by the texture's Pitch, which
                // can be wider when the texture was rounded up to a power of two.
                NativeMethods.CopyMemory(new IntPtr(rec.Data.DataPointer.ToInt64() + i * rec.Pitch), new IntPtr(ip.ToInt64() + (this.VideoHeight - i - 1) * this._videoStride), (uint)this._videoStride);
            }

            _textures[backTexture].D3DTexture.UnlockRectangle(0);
            activeTexture = backTexture;
            RaiseNewVideoTextureEvent();
        }

        //用于useThread=false的情况
        public void Update()
        {
            // Returns at once when the watcher thread handles completion; otherwise the host calls
            // this regularly, and it detects the end when the position reaches Duration.
            if (this.useThread == true)
            {
                return;
            }

            if (this.CurrentPosition >= this.Duration)
            {
                // Stop rewinds to 0, so with looping Play restarts from the beginning; Play starts
                // no watcher here because useThread is false.
                this.Stop();
                EventHandler videoCompleted = this._videoCompleted;
                if (this.isLooping)
                {
                    this.Play();
                }
                else if (videoCompleted != null)
                {
                    videoCompleted(this, new EventArgs());
                }
            }
        }

        #endregion

        #region ManualWatcher
        /// <summary>
        /// Handle owned by the graph; the SafeWaitHandle built from it passes false for ownership,
        /// so disposing the wrapper does not close the graph's handle.
        /// </summary>
        private IntPtr graphEvent = IntPtr.Zero;

        /// <summary>
        /// Each call creates a new ManualResetEvent and replaces its handle with the graph's event
        /// handle, so waiting on it waits for graph events; it then starts a new watcher thread.
        /// Play calls this only when leaving Stopped.
        /// </summary>
        private void ManualEventWatcher()
        {
            if (this._me != null)
            {
                DirectShowLib.DsError.ThrowExceptionForHR(this._me.GetEventHandle(out graphEvent));
                manualResetEvent = new ManualResetEvent(false);
                manualResetEvent.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(graphEvent, false);
                Thread eventWatcherThread = new Thread(new ThreadStart(WatchForGraphEvents));
                eventWatcherThread.Name = "Event Watcher Thread";
                eventWatcherThread.Start();
            }
        }

        /// <summary>
        /// Shared between the watcher, which waits on it, and CloseInterfaces, which sets it to
        /// wake the watcher.
        /// </summary>
        private ManualResetEvent manualResetEvent;

        //监视Event信号
        private void WatchForGraphEvents()
        {
            // Waits up to 100 ms, then under the lock checks for Exiting and drains every queued
            // event. On Complete it stops, then either restarts playback, which starts a fresh
            // watcher thread, or flags completion so the event is raised after the lock is
            // released.
            int hr;
            EventCode evCode;
            IntPtr evParam1, evParam2;
            bool fStopWatcher = false;
            bool completed = false;

            Console.WriteLine("Starting 'Event Watcher Thread'. :)");

            while (!fStopWatcher)
            {
                // The 100 ms timeout bounds how long an Exiting state goes unnoticed when no event
                // is signalled.
                manualResetEvent.WaitOne(100, true);
                lock (this._objectLock)
                {
                    if (playbackState == PlaybackState.Exiting)
                    {
                        Console.WriteLine("PlaybackState.Exiting");
                        break;
                    }
                    // A zero timeout makes GetEvent return E_ABORT once the queue is empty, which
                    // ends the drain.
                    while ((hr = this._me.GetEvent(out evCode, out evParam1, out evParam2, 0)) >= 0)
                    {
                        if (evCode == DirectShowLib.EventCode.Complete)
                        {
                            // Exceptions from Stop or Play are swallowed, so draining continues.
                            try
                            {
                                this.Stop();
                                // Play starts the next watcher, which takes the lock once this
                                // drain ends.
                                if (this.isLooping)
                                {
                                    this.Play();
                                }
                                else
                                {
                                    completed = true;
                                }
                            }
                            catch (Exception) { }
                        }
                        // Recomputed for every event, so whether the loop ends depends on the last
                        // event drained in this pass.
                        fStopWatcher = ((evCode == DirectShowLib.EventCode.Complete) || (evCode == DirectShowLib.EventCode.UserAbort));
                        DsError.ThrowExceptionForHR(this._me.FreeEventParams(evCode, evParam1, evParam2));
                    }
                    // E_ABORT only means the queue is empty; any other failure HRESULT throws out
                    // of this method.
                    if (hr != unchecked((int)0x80004004) /*E_ABORT*/)
                    {
                        DsError.ThrowExceptionForHR(hr);
                    }
                }
                // Raised outside the lock and after the drain, so a handler may Close, Dispose or
                // LoadFile the next clip. Exceptions from the handlers are swallowed.
                if (completed)
                {
                    completed = false;
                    EventHandler videoCompleted = this._videoCompleted;
                    try
                    {
                        if (videoCompleted != null)
                        {
                            videoCompleted(this, new EventArgs());
                        }
                    }
                    catch (Exception) { }
                }
            }
            Console.WriteLine("Exiting 'Event Watcher Thread'. :)");
        }
        #endregion
    }
    #endregion
}
