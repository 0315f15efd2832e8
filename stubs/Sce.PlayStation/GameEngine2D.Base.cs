// Stands in for the PlayStation Mobile SDK (Sce.PlayStation.HighLevel.GameEngine2D.Base): maths,
// colours, quads and the gamepad as GameEngine2D hands them to the game.
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
	public static class Math
	{
		// Passed by ref to the shader, so a plain field.
		public static Vector4 UV_TransformFlipV = new Vector4(1, -1, 0, 1);

		public static float Lerp(float a, float b, float x) { return a + (b - a) * x; }
		public static float Deg2Rad(float degrees) { return degrees * (float)System.Math.PI / 180f; }
	}

	public static class Colors
	{
		// Passed by ref to the shader, so plain fields.
		public static Vector4 White = new Vector4(1, 1, 1, 1);
		public static Vector4 Black = new Vector4(0, 0, 0, 1);
	}

	public struct Bounds2
	{
		public Vector2 Min, Max;
		public Bounds2(Vector2 min, Vector2 max) { Min = min; Max = max; }
	}

	/// <summary>
	/// A quad: T its corner, S its size.
	/// </summary>
	public struct TRS
	{
		public Vector2 T, S;

		public TRS(Bounds2 bounds)
		{
			T = bounds.Min;
			S = new Vector2(bounds.Max.X - bounds.Min.X, bounds.Max.Y - bounds.Min.Y);
		}
	}

	public static class Common
	{
		public static void DisposeAndNullify<T>(ref T a) where T : class, IDisposable
		{
			if (a == null) return;
			a.Dispose();
			a = null;
		}
	}

	public static class Input2
	{
		public struct Button
		{
			private GamePadButtons button;
			public Button(GamePadButtons button) { this.button = button; }
			// Held this frame.
			public bool Down { get { return (GamePad.Held & button) != 0; } }
			// Held this frame and not in the frame before.
			public bool Press { get { return (GamePad.Pressed & button) != 0; } }
		}

		public class Pad
		{
			public Button Cross = new Button(GamePadButtons.Cross);
			public Button Circle = new Button(GamePadButtons.Circle);
			public Button Square = new Button(GamePadButtons.Square);
			public Button Start = new Button(GamePadButtons.Start);
			public Button Up = new Button(GamePadButtons.Up);
			public Button Down = new Button(GamePadButtons.Down);
			public Button Left = new Button(GamePadButtons.Left);
			public Button Right = new Button(GamePadButtons.Right);
		}

		public static Pad GamePad0 = new Pad();
	}
}
