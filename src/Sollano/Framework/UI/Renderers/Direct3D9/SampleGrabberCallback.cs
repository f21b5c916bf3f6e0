/*
 * Bridges DirectShow's sample grabber to a VideoTexture: each buffer callback hands the raw frame
 * pointer and byte length to Update, while sample callbacks only release the COM sample. Both
 * return 0, which reports success.
 */
using System;
using DirectShowLib;
using System.Runtime.InteropServices;

namespace Sollano.Framework.UI.Renderers.Direct3D9
{
    class SampleGrabberCallback : ISampleGrabberCB
    {
        private VideoTexture _videoTexture;
        public SampleGrabberCallback(VideoTexture videoTexture)
        {
            _videoTexture = videoTexture;
        }

        #region ISampleGrabberCB Members

        public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            _videoTexture.Update(pBuffer, BufferLen);
            return 0;
        }

        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            Marshal.ReleaseComObject(pSample);
            return 0;
        }
        #endregion
    }
}
