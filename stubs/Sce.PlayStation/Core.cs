// Stands in for the PlayStation Mobile SDK (Sce.PlayStation.Core): the vector and matrix values the
// game hands to the renderer.
namespace Sce.PlayStation.Core
{
	public struct Vector2
	{
		public float X, Y;
		public Vector2(float x, float y) { X = x; Y = y; }
	}

	public struct Vector2i
	{
		public int X, Y;
		public Vector2i(int x, int y) { X = x; Y = y; }
	}

	public struct Vector4
	{
		public float X, Y, Z, W;
		public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
		public static readonly Vector4 One = new Vector4(1, 1, 1, 1);
	}

	public struct Matrix4
	{
		public Vector4 ColumnX, ColumnY, ColumnZ, ColumnW;
		public static readonly Matrix4 Identity = new Matrix4 {
			ColumnX = new Vector4(1, 0, 0, 0), ColumnY = new Vector4(0, 1, 0, 0),
			ColumnZ = new Vector4(0, 0, 1, 0), ColumnW = new Vector4(0, 0, 0, 1) };
	}
}

// Stands in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Imaging): the viewport's rectangle.
namespace Sce.PlayStation.Core.Imaging
{
	public struct ImageRect
	{
		public int X, Y, Width, Height;
		public ImageRect(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
	}
}
