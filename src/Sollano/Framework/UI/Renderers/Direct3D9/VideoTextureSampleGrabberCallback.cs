namespace Sollano.Framework.UI.Renderers.Direct3D9
{
    using System;

    using DirectShowLib;

    public partial class VideoTexture : IDisposable
    {
        #region 回调函数
        /// <summary>
        /// Receives frames from the grabber. SetCallback with type 1 means only BufferCB is called.
        /// </summary>
        private class SampleGrabberCallback : ISampleGrabberCB
        {
            private VideoTexture _videoTexture;

            public SampleGrabberCallback(VideoTexture videoTexture)
            {
                this._videoTexture = videoTexture;
            }

            #region ISampleGrabberCB 成员

            /// <summary>
            /// Called for every buffered sample; copies the frame into the video texture.
            /// </summary>
            public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLength)
            {
                // Returns S_OK so streaming continues. Update copies VideoHeight rows of the
                // stride, whatever BufferLength is.
                this._videoTexture.Update(pBuffer, BufferLength);
                return 0;
            }

            /// <summary>
            /// Not used.
            /// </summary>
            /// <param name="SampleTime"></param>
            /// <param name="pSample"></param>
            /// <returns></returns>
            public int SampleCB(double SampleTime, IMediaSample pSample)
            {
                return 0;
            }

            #endregion
        }
        #endregion

    }
}
