namespace Sollano.Framework.UI.Renderers.Direct3D9
{
    /// <summary>
    /// The States for Video Playback.
    /// </summary>	
    public enum VideoState
    {
        /// <summary>
        /// Video is playing.
        /// </summary>
        Playing = 0,

        /// <summary>
        /// Video is paused.
        /// </summary>
        Paused = 1,

        /// <summary>
        /// Video is Stopped.
        /// </summary>
        Stopped = 2
    }
}
