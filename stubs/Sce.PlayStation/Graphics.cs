// Stands in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Graphics). The renderer is not
// rebuilt: textures keep their size, the context draws nothing, and shaders load no GPU program.
using System;
using System.Collections.Generic;
using System.IO;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.Core.Graphics
{
	public enum PixelFormat { Rgba }
	public enum PixelBufferOption { None, Renderable }
	public enum TextureFilterMode { Nearest, Linear }

	public class Texture2D : IDisposable
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		/// <summary>
		/// Opens the image as the device does, so a missing file throws FileNotFoundException; the
		/// size comes from the PNG header (big-endian width and height at bytes 16 and 20).
		/// </summary>
		public Texture2D(string fileName, bool mipmap)
		{
			byte[] head = new byte[24];
			using (FileStream f = File.OpenRead(fileName))
				f.ReadExactly(head, 0, head.Length);
			Width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
			Height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
		}

		public Texture2D(int width, int height, bool mipmap, PixelFormat format, PixelBufferOption option)
		{
			Width = width;
			Height = height;
		}

		public void SetFilter(TextureFilterMode mode) { }
		public void Dispose() { }
	}

	public class FrameBuffer
	{
		public void SetColorTarget(Texture2D target) { }
		public void SetDepthTarget(Texture2D target) { }
	}

	/// <summary>
	/// Keeps the uniform values it is given; the compiled GPU program belongs to the renderer, so
	/// no file is loaded.
	/// </summary>
	public class ShaderProgram : IDisposable
	{
		private Dictionary<int, object> uniforms = new Dictionary<int, object>();

		public ShaderProgram(string fileName) { }
		public void SetUniformBinding(int index, string name) { }
		public void SetAttributeBinding(int index, string name) { }
		public void SetUniformValue(int index, ref Matrix4 value) { uniforms[index] = value; }
		public void SetUniformValue(int index, ref Vector4 value) { uniforms[index] = value; }
		public void SetUniformValue(int index, float value) { uniforms[index] = value; }
		public void Dispose() { }
	}

	/// <summary>
	/// The device screen is 960x544; clearing, binding and swapping draw nothing.
	/// </summary>
	public class GraphicsContext
	{
		public FrameBuffer Screen { get; } = new FrameBuffer();
		public void SetClearColor(Vector4 color) { }
		public ImageRect GetViewport() { return new ImageRect(0, 0, 960, 544); }
		public void SetFrameBuffer(FrameBuffer buffer) { }
		public void SwapBuffers() { }
	}
}
