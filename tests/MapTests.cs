/*
 * Drives the overworld map through the UI loop: a first run with the boat landing and walking, a
 * mission post's panel and buy-in, a joker's price and clearing, and quitting with a save.
 * Overworld sets up a saved game at a chosen place with chips and opens MapView, while On looks up
 * posts and jokers on the world_30.tmx layers so tests can stand beside them. Game.Run queues
 * gamepad lines that are read in turn, an empty line meaning no button.
 */
using System.IO;
using EntityEngine;
using UIEngine;
using Xunit;

namespace TankGame.Tests
{
	public class MapTests
	{
		/// <summary>
		/// A saved game standing at (x, y) with the chips, its map open.
		/// </summary>
		static World Overworld((int x, int y) at, int chips)
		{
			var w = Game.Start();
			var storage = TankStorage.getStorage();
			storage.clear();
			// firstRun is turned off so the map starts at the saved place instead of the first-run
			// landing.
			storage.firstRun = false;
			storage.addOverworldCash(chips);
			storage.setMap(at.x, at.y);
			UIContainer.getContainer().push(new MapView(w));
			Game.Run(w, 2);
			return w;
		}

		/// <summary>
		/// Where the id stands on a layer of the overworld; a post's road tile is the one below.
		/// </summary>
		static (int x, int y) On(int layer, int id)
		{
			// The map file is opened anew for each lookup.
			return Game.Find(TiledMax.Map.Open("/Application/Resources/world_30.tmx"), layer, id);
		}

		static string Message(string field)
		{
			// Passing the type reads a static field of World rather than one on an instance.
			return Game.Field<string>(typeof(World), field);
		}

		[Fact]
		public void Job06_OnAFirstRunTheBoatLandsThenTheTankWalksWhereLayer2Allows()
		{
			var w = Game.Start();
			TankStorage.getStorage().clear();
			UIContainer.getContainer().push(new MapView(w));
			// The landing takes over 150 frames; within 10 more a TextBox is on top and firstRun
			// is already false.
			Game.Run(w, 150);
			Assert.IsType<MapView>(Game.Top());
			Game.Run(w, 10);
			Assert.IsType<TextBox>(Game.Top());
			Assert.False(TankStorage.getStorage().firstRun);

			Game.Run(w, 14, "start");
			Assert.IsType<MapView>(Game.Top());
			Game.Run(w, 16, "right", "right", "right", "right", "right", "right", "right", "right", "right");
			Assert.Equal(9, TankStorage.getStorage().getMapX());
			Game.Run(w, 16, "up", "up", "up", "up", "up", "up", "up", "up", "up");
			Assert.Equal(18, TankStorage.getStorage().getMapY());
			// y stays 18 after the up presses, and layer 2 holds a nonzero tile directly above at
			// (9, 17).
			Assert.NotEqual(0, w.map.getTileId(9, 17, 2));
		}

		[Fact]
		public void Job07_AMissionPostShowsItsPanelAndWithEnoughChipsLeadsToItsBattle()
		{
			// The post with id 1025 + 5 is found on layer 3, and the tank is placed one tile below
			// it, on its road; the same 5 is the level number checked later.
			var post = On(3, 1025 + 5);
			var w = Overworld((post.x, post.y + 1), 25);
			Assert.Equal("Shoehorn City", Message("titleString"));
			Assert.Equal("[Ground War  ]High Card.\nBuy $25. Win $5. Rank F.", Message("messageString"));

			Game.Run(w, 2, "cross");
			Assert.IsType<TextBox>(Game.Top());
			// Cross is pressed in bursts of 8 frames, up to 60 times, until the battle view
			// follows the dialogue.
			for (int i = 0; i < 60 && !(Game.Top() is GameView); i++)
				Game.Run(w, 8, "cross");
			Assert.IsType<GameView>(Game.Top());
			Assert.Equal(5, w.levelNumber);
			Assert.Equal("Thomas", PlayerProfile.getActiveProfile().getName());
		}

		[Fact]
		public void MissionPostWithTooFewChipsShowsARefusal()
		{
			var post = On(3, 1025 + 5);
			var w = Overworld((post.x, post.y + 1), 20);
			Game.Run(w, 2, "cross");
			var refusal = Game.Top();
			Assert.Equal("You don't have enough chips to buy into this mission.", Game.Field<string>(refusal, "text"));
			// The refusal carries command -1.
			Assert.Equal(-1, Game.Field<int>(refusal, "command"));
		}

		[Fact]
		public void Job08_AJokerShowsItsPriceAndEnoughChipsClearItForGood()
		{
			var joker = On(4, 1025);
			// The tank stands just left of the joker with 24 chips, one short of the $25 price.
			var w = Overworld((joker.x - 1, joker.y), 24);
			Assert.Equal("Pay $25 to clear the Joker.", Message("messageString"));
			Game.Run(w, 2, "cross");
			// Too few chips leave the joker tile in place and uncleared.
			Assert.Equal(1025, w.map.getTileId(joker.x, joker.y, 4));
			Assert.False(TankStorage.getStorage().hasClearedJoker(0));

			TankStorage.getStorage().addOverworldCash(1);
			Game.Run(w, 2, "cross");
			Assert.Equal(0, w.map.getTileId(joker.x, joker.y, 4));
			// Paying removes the joker from layers 4 and 2, so the tank can then walk right past
			// it.
			Assert.Equal(0, w.map.getTileId(joker.x, joker.y, 2));
			Assert.True(TankStorage.getStorage().hasClearedJoker(0));
			Game.Run(w, 20, "right", "right", "right", "right", "right", "right", "right", "right", "right", "right", "right", "right");
			Assert.Equal(joker.x + 1, TankStorage.getStorage().getMapX());
		}

		[Fact]
		public void Job09_QuitFromTheMapSavesAndReturnsToTheTitle()
		{
			var w = Overworld((7, 18), 15);
			Game.Run(w, 2, "circle");
			Assert.IsType<YesNoView>(Game.Top());
			// Idle frames come before the confirming cross.
			Game.Run(w, 20);
			Game.Run(w, 22, "cross");
			Assert.IsType<SplashView>(Game.Top());
			string[] save = File.ReadAllLines("/Documents/file.txt");
			// The save keeps chips at index 58 and map x at index 59.
			Assert.Equal("15", save[58]);
			Assert.Equal(TankStorage.getStorage().getMapX().ToString(), save[59]);
		}
	}
}
