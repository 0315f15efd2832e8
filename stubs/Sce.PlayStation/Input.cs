// Stands in for the PlayStation Mobile device's gamepad (Sce.PlayStation.Core.Input). The buttons
// come from standard input, one line a frame naming the held buttons ("cross", "down left", or an
// empty line for none). The next line is read the first time the pad is looked at after each
// SystemEvents.CheckEvents(); when the input ends the program ends with exit code 0, as when the
// user closes it.
using System;
using Sce.PlayStation.Core.Environment;

namespace Sce.PlayStation.Core.Input
{
	[Flags]
	public enum GamePadButtons { Left = 1, Up = 2, Right = 4, Down = 8, Square = 16, Cross = 32, Circle = 64, Start = 128 }

	public static class GamePad
	{
		private static int readAt = -1;
		private static GamePadButtons held, before;

		public static GamePadButtons Held { get { poll(); return held; } }
		public static GamePadButtons Pressed { get { poll(); return held & ~before; } }

		private static void poll()
		{
			if (readAt == SystemEvents.Checks) return;
			readAt = SystemEvents.Checks;
			string line = Console.In.ReadLine();
			if (line == null) System.Environment.Exit(0);
			before = held;
			held = 0;
			foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
				held |= Enum.Parse<GamePadButtons>(word, true);
		}
	}
}
