/*
 * Event data holding a texture, set at construction and settable afterwards.
 */
using System;

namespace Sollano.Framework.UI.Renderers.Direct3D9
{
    public class NewVideoTextureEventArgs : EventArgs
    {
		public Texture Texture { get; set; }
		public NewVideoTextureEventArgs(Texture newTexture)
		{
			this.Texture = newTexture;
		}
    }
}
