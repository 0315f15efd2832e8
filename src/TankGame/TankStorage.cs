/*
 * Keeps overworld progress in one lazily created instance shared through getStorage. It holds a
 * rank per mission (RANK_F means not cleared), a flag per joker, the chip total and the tank's map
 * tile. The constructor reads these from a 61-line text file, and any read or parse failure resets
 * to defaults and writes a fresh file. Changes made through the setters stay in memory until
 * persist rewrites the whole file.
 */
using System;
using System.IO;

namespace TankGame
{
    /**
     * Holds the player's overworld progress and saves it to a file.
     */
	public class TankStorage
	{
        /**
         * Here's the global we use to store the data.
         */
		private static TankStorage storage;
		private const string saveFileName = "/Documents/file.txt";
		private int cash;
        // 50 missions in total.
		private int[] missions;
		private bool[] jokers;
		private int x;
		private int y;
		
		public const int RANK_F = 0;
		public const int RANK_E = 1;
		public const int RANK_D = 2;
		public const int RANK_C = 3;
		public const int RANK_B = 4;
		public const int RANK_A = 5;
		public const int RANK_S = 6;
		public const int RANK_SSS = 7;
		
		public static TankStorage getStorage()
		{
			if (storage == null) {
				storage = new TankStorage();
			}
			return storage;
		}
		
		/// <summary>
		/// Deletes the save, ignoring any error, and resets the in-memory state; the file is
		/// recreated only on the next persist.
		/// </summary>
		public void clear()
		{
			try {
				File.Delete(saveFileName);
			} catch {
				// Do nothing.
			}
			init();
		}
		
		public bool firstRun = false;
		
		private TankStorage()
		{
            // Initialise the data.
			init();
			// Here is the file read.
			try {
				String[] lines = File.ReadAllLines(saveFileName);
				if (lines.Length != 61)
					throw new Exception();
				for (int i = 0; i < 50; i++)
				{
					missions[i] = int.Parse(lines[i]);
				}
				for (int i = 50; i < 8 + 50; i++)
				{
					jokers[i - 50] = bool.Parse(lines[i]);
				}
				cash = int.Parse(lines[58]);
				x = int.Parse(lines[59]);
				y = int.Parse(lines[60]);
				firstRun = false;
			}
			catch
			{
				// Resets again because a partial parse may have filled some entries, then writes
				// the defaults so the next start loads them.
				init();
				persist();
			}
		}
		
		public void persist()
		{
			String[] lines = new String[61];
			for (int i = 0; i < 50; i++)
			{
				lines[i] = "" + missions[i];
			}
			for (int i = 50; i < 8 + 50; i++)
			{
				lines[i] = "" + jokers[i - 50];
			}
			lines[58] = "" + cash;
			lines[59] = "" + x;
			lines[60] = "" + y;
			File.WriteAllLines(saveFileName, lines);
		}
		
        /**
         * This is the basic setup for a default file.
         */
		private void init()
		{
			cash = 0;
			missions = new int[50];
			jokers = new bool[8];
			// Starting tile for a new game.
			x = 7;
			y = 18;
			// firstRun is true only for fresh defaults; a successful load clears it, and MapView
			// uses it to play the intro.
			firstRun = true;
		}
		
		public String getRankString(int val)
		{
			switch (val)
			{
				case RANK_F:
					return "F";
				case RANK_E:
					return "E";
				case RANK_D:
					return "D";
				case RANK_C:
					return "C";
				case RANK_B:
					return "B";
				case RANK_A:
					return "A";
				case RANK_S:
					return "S";
				case RANK_SSS:
					return "SSS";
				default:
					return "!";
			}
		}
		
		/// <summary>
		/// Same letters as getRankString, applied to the stored rank of one mission; values outside
		/// 0..7 give "!".
		/// </summary>
		public String getMissionRankString(int mission)
		{
			switch (missions[mission])
			{
				case RANK_F:
					return "F";
				case RANK_E:
					return "E";
				case RANK_D:
					return "D";
				case RANK_C:
					return "C";
				case RANK_B:
					return "B";
				case RANK_A:
					return "A";
				case RANK_S:
					return "S";
				case RANK_SSS:
					return "SSS";
				default:
					return "!";
			}
		}
		
		public bool hasClearedMission(int mission)
		{
			// Any stored rank other than RANK_F counts as cleared, so recording RANK_F through
			// missionCleared leaves the mission uncleared.
			return (missions[mission] != RANK_F);
		}

		public bool hasClearedJoker(int joker)
		{
			return jokers[joker];
		}
		
		public void missionCleared(int mission, int rank)
		{
			missions[mission] = rank;
		}
		
		public void jokerCleared(int joker)
		{
			jokers[joker] = true;
		}
		
		public int getOverworldCash()
		{
			return cash;
		}
		
		public void addOverworldCash(int earn)
		{
			cash += earn;
		}
		
		public int getMapX()
		{
			return x;
		}
		
		public int getMapY()
		{
			return y;
		}
		
		public void setMap(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
