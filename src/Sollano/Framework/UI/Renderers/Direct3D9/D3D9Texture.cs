/*
 * Wraps one Direct3D 9 texture for the GUI, built from a file read through the virtual file system
 * service, from a memory stream, or empty with a given size and format. Each loader disposes any
 * previous texture first and reads the width and height from mip level 0. Only file loads keep
 * their file name, so device loss and reset dispose and reload just those textures, while the
 * others keep an empty name and are not touched.
 */
using System;
using System.Drawing;
using SlimDX.Direct3D9;
using Sollano.Framework;
using Sollano.Framework.IO;
using System.IO;
using Sollano.Framework.UI;
using Sollano.Framework.Core;

namespace Sollano.Framework.UI.Renderers.Direct3D9
{
    public class D3D9Texture : Texture, IDisposable
	{
		#region Private
		protected SlimDX.Direct3D9.Texture _texture;
		protected Device _device;
		#endregion

		public D3D9Texture(Renderer owner)
            : base(owner)
		{
			// Throws if the owner is not a D3D9Renderer; the device is captured once, here.
			_device = ((D3D9Renderer)owner).Device;
		}
		protected string _fileName;
		public void OnDeviceLost()
		{
			if (!String.IsNullOrEmpty(_fileName)) Dispose();
		}

		public void OnDeviceReset()
		{
			if (!String.IsNullOrEmpty(_fileName)) LoadFromFile(_fileName);
		}

		public override void LoadFromFile(string fileName)
		{
			Dispose();
            using (var file = IceFX.ServiceProvider.GetService<IVFSService>().GetFile(fileName, false))
            {
                // Rewound so the whole file is read from its start.
                file.Position = 0;
                _texture = SlimDX.Direct3D9.Texture.FromStream(_device, file);
            }
			_fileName = fileName;

			SurfaceDescription desc = _texture.GetLevelDescription(0);
			_width = desc.Width;
			_height = desc.Height;
		}

		public override void LoadFromMemory(Stream buffer, int bufferWidth, int bufferHeight)
		{
			Dispose();
			_texture = SlimDX.Direct3D9.Texture.FromStream(_device, buffer, bufferWidth, bufferHeight, 1, Usage.None, Format.A8R8G8B8, Pool.Managed, Filter.Point, Filter.Point, 0);
			_fileName = string.Empty;

			SurfaceDescription desc = _texture.GetLevelDescription(0);
			_width = desc.Width;
			_height = desc.Height;
		}

		internal void Create(int width, int height, int levelCount, Usage usage, SlimDX.Direct3D9.Format format, SlimDX.Direct3D9.Pool pool)
		{
			Dispose();
			_texture = new SlimDX.Direct3D9.Texture(_device, width, height, levelCount, usage, format, pool);
			_fileName = string.Empty;

			SurfaceDescription desc = _texture.GetLevelDescription(0);
			_width = desc.Width;
			_height = desc.Height;
		}


		public void Dispose()
		{
			if (_texture != null)
			{
				_texture.Dispose();
				_texture = null;
			}
		}

		public SlimDX.Direct3D9.Texture D3DTexture
		{
			get
			{
				return _texture;
			}
		}
    }
}
