namespace Sollano.Framework.UI.Renderers.Direct3D9
{
    using System;

    using SlimDX.Direct3D9;

    #region NewVideoTextureEventArgs

    /// <summary>
    /// Carries the Direct3D texture that Update has just filled.
    /// </summary>
    public class NewVideoTextureEventArgs : EventArgs
    {
        public Texture Texture { private set; get; }

        public NewVideoTextureEventArgs(D3D9Texture texture)
        {
            this.Texture = texture.D3DTexture;
        }
    }
    #endregion
}
