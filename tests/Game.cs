using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ConsoleEngine;
using EntityEngine;
using Evaluator;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using TiledMax;
using UIEngine;

// The game holds singletons (UIContainer, TankStorage, PlayerProfile), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TankGame.Tests
{
	/// <summary>
	/// Builds the game as AppMain.Main does and runs its loop, with the gamepad lines a test gives
	/// read by the PSM stand-in; once they are used up, no button is held.
	/// </summary>
	static class Game
	{
		static readonly Queue<string> pad = new Queue<string>();

		class PadInput : TextReader
		{
			public override string ReadLine() { return pad.Count > 0 ? pad.Dequeue() : ""; }
		}

		public static World Start()
		{
			Console.SetIn(new PadInput());
			pad.Clear();
			SystemEvents.CheckEvents();
			bool released = Input2.GamePad0.Cross.Down;
			ConsoleCore cc = new ConsoleCore();
			cc.loadSprites("/Application/Resources/sprites.png", 32, 32);
			World w = new World();
			w.console = cc;
			cc.loadMusic();
			w.plates = Map.Open("/Application/Resources/plates.tmx");
			cc.setWindowOff();
			cc.loadSounds();
			UIContainer.getContainer().flush();
			return w;
		}

		/// <summary>
		/// Queues the lines, then runs the main loop's frames (without its pacing sleep).
		/// </summary>
		public static void Run(World w, int frames, params string[] lines)
		{
			foreach (string line in lines)
				pad.Enqueue(line);
			for (int i = 0; i < frames; i++)
			{
				w.frames++;
				UIContainer.getContainer().update(w);
				w.console.frameStart();
				UIContainer.getContainer().draw(w);
				w.console.render();
				if (w.fadefrom)
				{
					w.fadefrom = false;
					w.console.fadeFromBlack();
				}
			}
		}

		/// <summary>
		/// Runs frames until the condition holds, at most max of them.
		/// </summary>
		public static bool RunUntil(World w, Func<bool> done, int max)
		{
			for (int i = 0; i < max && !done(); i++)
				Run(w, 1);
			return done();
		}

		/// <summary>
		/// The first tile of a layer holding the id, or (-1, -1).
		/// </summary>
		public static (int x, int y) Find(Map m, int layer, int id)
		{
			for (int y = 0; y < m.Height; y++)
				for (int x = 0; x < m.Width; x++)
					if (m.getTileId(x, y, layer) == id)
						return (x, y);
			return (-1, -1);
		}

		/// <summary>
		/// Five cards by rank (0 deuce .. 12 ace) and suit (0 clubs .. 3 spades).
		/// </summary>
		public static int[] Hand(params (int rank, int suit)[] cards)
		{
			int[] deck = new int[52];
			EVA.init_deck(deck);
			return cards.Select(c => deck[c.suit * 13 + c.rank]).ToArray();
		}

		public static UIComponent Top()
		{
			return Field<List<UIComponent>>(UIContainer.getContainer(), "stack")[0];
		}

		/// <summary>
		/// Reads a private field, for what the game shows but does not hand out.
		/// </summary>
		public static T Field<T>(object o, string name)
		{
			Type type = o as Type ?? o.GetType();
			return (T)type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(o is Type ? null : o);
		}
	}
}
