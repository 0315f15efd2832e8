// Stands in for the PlayStation Mobile SDK (Sce.PlayStation.HighLevel.GameEngine2D). The renderer
// is not rebuilt: a scene keeps its children and a sprite list its sprites, and the Director's
// update, render and post-swap draw nothing.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public class Node { }

	public class Camera
	{
		public void SetViewFromViewport() { }
	}

	public class Scene : Node
	{
		public Camera Camera { get; } = new Camera();
		public List<Node> Children { get; } = new List<Node>();
		public void AddChild(Node child) { Children.Add(child); }
		public void RemoveAllChildren(bool disposeCleanup) { Children.Clear(); }
	}

	public class GL
	{
		public GraphicsContext Context;
	}

	public class Director
	{
		public static Director Instance { get; private set; }
		public GL GL { get; private set; }
		public Scene CurrentScene { get; private set; }

		public static void Initialize(uint spritesCapacity, uint drawHelpersCapacity, GraphicsContext context)
		{
			Instance = new Director { GL = new GL { Context = context ?? new GraphicsContext() } };
		}

		public void RunWithScene(Scene scene, bool manualLoop) { CurrentScene = scene; }
		public void Update() { }
		public void Render() { }
		public void PostSwap() { }
	}

	public class TextureInfo : IDisposable
	{
		public Texture2D Texture { get; private set; }
		public TextureInfo(Texture2D texture) { Texture = texture; }
		public TextureInfo(Texture2D texture, Vector2i numTiles) : this(texture) { }
		public void Dispose() { Texture.Dispose(); }
	}

	/// <summary>
	/// One tile of the atlas drawn over a quad; it keeps what it is given.
	/// </summary>
	public class RawSpriteTile
	{
		public TRS Quad;
		public Vector2i Tile;
		public bool FlipU, FlipV;

		public RawSpriteTile(TRS quad, Vector2i tile, bool flipU, bool flipV)
		{
			Quad = quad;
			Tile = tile;
			FlipU = flipU;
			FlipV = flipV;
		}
	}

	public class RawSpriteTileList : Node
	{
		public TextureInfo TextureInfo;
		public List<RawSpriteTile> Sprites = new List<RawSpriteTile>();
		public RawSpriteTileList(TextureInfo info) { TextureInfo = info; }
	}

	public class SpriteUV : Node
	{
		public TextureInfo TextureInfo;
		public TRS Quad;
		public Vector2 Position;
		public Vector2 Scale = new Vector2(1, 1);
		public Vector2 Pivot;
		public Vector4 Color = Vector4.One;
		public bool FlipU;
		public SpriteRenderer.ISpriteShader Shader;
		public float Angle;

		public SpriteUV() { }
		public SpriteUV(TextureInfo info) { TextureInfo = info; }

		/// <summary>
		/// Moves the quad so that the given point of it, in units of its size, sits at the origin.
		/// </summary>
		public void CenterSprite(Vector2 center)
		{
			Quad.T = new Vector2(-Quad.S.X * center.X, -Quad.S.Y * center.Y);
		}

		public void Rotate(float angle) { Angle += angle; }
	}

	public static class SpriteRenderer
	{
		public interface ISpriteShader { }
	}
}

// Stands in for the PlayStation Mobile SDK (Sce.PlayStation.HighLevel.GameEngine2D.Scenes); the game
// imports it and uses none of it.
namespace Sce.PlayStation.HighLevel.GameEngine2D.Scenes
{
	internal static class Imported { }
}
