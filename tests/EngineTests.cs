/*
 * Checks engine pieces outside the overworld flow: the save file round trip and its fallback, the
 * purchase path, music and sound switching, UI stack components, text paging, entity behaviours
 * and renderers, tiled map drawing, the five-card evaluator and the computer's choices. Each test
 * begins with Game.Start, which builds a new console and world and flushes the UI stack, so tests
 * share only singletons such as TankStorage and UIContainer. Drawing checks call frameStart, draw,
 * then Drawn, which collects the sprites placed into the scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConsoleEngine;
using EntityEngine;
using Evaluator;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Services;
using Sce.PlayStation.HighLevel.GameEngine2D;
using UIEngine;
using Xunit;

namespace TankGame.Tests
{
	public class EngineTests
	{
		/// <summary>
		/// The save file path, which these tests read, delete and overwrite directly to check its
		/// layout and fallback.
		/// </summary>
		const string save = "/Documents/file.txt";

		/// <summary>
		/// Records each (command, val) pair the options menu hands back, in order, so a test can
		/// see which option fired and with what value.
		/// </summary>
		class Commands : CommandHandler
		{
			public List<(int command, int val)> handled = new List<(int, int)>();
			public void handle(int command, int val, World w) { handled.Add((command, val)); }
		}

		/// <summary>
		/// The sprites batched since the frame started, in drawing order.
		/// </summary>
		static List<RawSpriteTile> Drawn(World w)
		{
			// Flush comes first so sprites still batched reach the scene's RawSpriteTileList
			// children before they are collected.
			w.console.flush();
			// Sprites of every RawSpriteTileList child are joined in child order; other scene
			// children are ignored.
			return w.console.scene.Children.OfType<RawSpriteTileList>().SelectMany(l => l.Sprites).ToList();
		}

		[Fact]
		public void Job17_TheSaveKeepsRanksJokersChipsAndThePlace()
		{
			Game.Start();
			var storage = TankStorage.getStorage();
			// Clearing first keeps ranks or chips left by an earlier test out of this round trip.
			storage.clear();
			storage.missionCleared(49, TankStorage.RANK_B);
			storage.jokerCleared(7);
			storage.addOverworldCash(123);
			storage.setMap(20, 18);
			storage.persist();
			// The written save is 61 lines, the same count the fresh-save test expects.
			Assert.Equal(61, File.ReadAllLines(save).Length);

			// The private constructor is called through reflection so the new instance loads its
			// state from the file instead of going through getStorage.
			var loaded = (TankStorage)Activator.CreateInstance(typeof(TankStorage), true);
			Assert.False(loaded.firstRun);
			Assert.Equal("B", loaded.getMissionRankString(49));
			// Mission 48 was never cleared, so clearing 49 must not mark its neighbour.
			Assert.False(loaded.hasClearedMission(48));
			Assert.True(loaded.hasClearedJoker(7));
			Assert.Equal((123, 20, 18), (loaded.getOverworldCash(), loaded.getMapX(), loaded.getMapY()));
		}

		[Fact]
		public void AMissingOrUnreadableSaveStartsFresh()
		{
			Game.Start();
			// Three cases: no file at all, a file of only 2 lines, and a file with 61 lines none
			// of which is a number.
			foreach (string bad in new[] { null, "1\n2\n", string.Concat(Enumerable.Repeat("x\n", 61)) })
			{
				File.Delete(save);
				if (bad != null)
					File.WriteAllText(save, bad);
				var loaded = (TankStorage)Activator.CreateInstance(typeof(TankStorage), true);
				Assert.True(loaded.firstRun);
				// The fresh defaults are 0 chips at map place (7, 18).
				Assert.Equal((0, 7, 18), (loaded.getOverworldCash(), loaded.getMapX(), loaded.getMapY()));
				// Each case leaves a new 61-line save behind, so the unreadable file is replaced
				// rather than kept.
				Assert.Equal(61, File.ReadAllLines(save).Length);
			}
		}

		[Fact]
		public void Job18_TheStoreAnswersUnpaidAndABuyIsThankedAndKept()
		{
			// Whether this file exists decides isFullGame; deleting it first makes the test start
			// unpaid.
			const string permission = "/Documents/FullGamePermission.file";
			var w = Game.Start();
			File.Delete(permission);
			try
			{
				// With the dialog result at its resting value, the same one finally restores,
				// asking to buy pushes nothing and the game stays locked.
				w.showPleaseBuyScreen();
				Assert.Equal(0, UIContainer.getContainer().getStackSize());
				Assert.False(w.isFullGame());

				InAppPurchaseDialog.PurchaseResult = CommonDialogResult.Error;
				w.showPleaseBuyScreen();
				// Top reads index 0 of the container's private stack, so index 0 is the top view.
				Assert.Equal("Error", Game.Field<string>(Game.Top(), "name"));
				Assert.False(w.isFullGame());

				InAppPurchaseDialog.PurchaseResult = CommonDialogResult.OK;
				w.showPleaseBuyScreen();
				Assert.Equal(World.EVENT_GAME_UNLOCKED, Game.Field<int>(Game.Top(), "command"));
				Assert.True(File.Exists(permission));
				// A new World is built so the unlock is checked as kept in the permission file,
				// not just in this world.
				Assert.True(new World().isFullGame());
			}
			finally
			{
				// Put back so later tests that reach the purchase dialog see the resting result.
				InAppPurchaseDialog.PurchaseResult = CommonDialogResult.Canceled;
				File.Delete(permission);
			}
		}

		[Fact]
		public void Job19_MusicAndSoundsPlayAndTheMusicSwitches()
		{
			var cc = Game.Start().console;
			cc.playMapMusic();
			// The player is read through reflection each time because switching tracks replaces
			// it: the map player ends stopped and a new one plays the battle music.
			var map = Game.Field<BgmPlayer>(cc, "musicPlayer");
			Assert.Equal(BgmStatus.Playing, map.Status);
			Assert.True(map.Loop);
			cc.playBattleMusic(3);
			Assert.Equal(BgmStatus.Stopped, map.Status);
			Assert.Equal(BgmStatus.Playing, Game.Field<BgmPlayer>(cc, "musicPlayer").Status);

			cc.toggleMusic();
			Assert.False(cc.musicON);
			// Turning music off drops the player to null rather than pausing it; turning it on
			// again creates a new playing one.
			Assert.Null(Game.Field<BgmPlayer>(cc, "musicPlayer"));
			cc.toggleMusic();
			Assert.Equal(BgmStatus.Playing, Game.Field<BgmPlayer>(cc, "musicPlayer").Status);

			cc.play(ConsoleCore.S_MSG);
			Assert.Equal(SoundStatus.Playing, cc.sounds[ConsoleCore.S_MSG].Status);
			cc.drive();
			// Only one of the two drive sounds has to be playing.
			Assert.Contains(SoundStatus.Playing, new[] { cc.sounds[ConsoleCore.S_DRIVE_1].Status, cc.sounds[ConsoleCore.S_DRIVE_2].Status });
			cc.stopDrive();
			Assert.Equal(SoundStatus.Stopped, cc.sounds[ConsoleCore.S_DRIVE_1].Status);
			Assert.Equal(SoundStatus.Stopped, cc.sounds[ConsoleCore.S_DRIVE_2].Status);
		}

		[Fact]
		public void Job20_UIPiecesStackPageListCommandAndOverlay()
		{
			var w = Game.Start();
			var ui = UIContainer.getContainer();
			var commands = new Commands();
			var menu = new OptionsList(commands);
			menu.AddOption("Map", 101, 0);
			menu.AddOption("Quit", 103, 7);
			ui.push(menu);
			// Draws the menu alone and returns the Y of the sprite using tile (2, 0); the seven
			// sprites 16 wide match the letters of Map and Quit.
			float Marker()
			{
				w.console.frameStart();
				menu.draw(w);
				var drawn = Drawn(w);
				Assert.Equal(7, drawn.Count(s => s.Quad.S.X == 16));
				return drawn.Single(s => s.Tile.X == 2 && s.Tile.Y == 0).Quad.T.Y;
			}
			float first = Marker();
			var overlay = new UIMap();
			ui.push(overlay);
			Assert.True(ui.isOnTop(overlay));
			Game.Run(w, 2, "down", "");
			Game.Run(w, 2, "cross", "");
			// While the overlay is on top, cross pops it and leaves the menu on top.
			Assert.False(ui.isOnTop(overlay));
			Game.Run(w, 4, "down", "", "cross", "");
			// Only Quit fired, with its value 7, so the earlier cross went to the overlay and not
			// the menu.
			Assert.Equal(new[] { (103, 7) }, commands.handled);
			// Selecting the second option moves that sprite 32 lower.
			Assert.Equal(first - 32, Marker());
			Game.Run(w, 2, "circle", "");
			Assert.Equal(0, ui.getStackSize());

			var list = new ListBox("One line\nand another", 2, 2, 10, 4, w);
			ui.push(list);
			w.console.frameStart();
			list.draw(w);
			var rows = Drawn(w).Where(s => s.Quad.S.X == 16).GroupBy(s => s.Quad.T.Y).Select(g => (g.Key, g.Count())).ToList();
			// Rows run 14 apart from 272 - 16 - 6 = 250: "One line" gives 7 glyphs, and the width
			// of 10 wraps "and another" into "and" (3) and "another" (7); spaces draw no sprite.
			Assert.Equal(new[] { (272f - 16 - 6, 7), (272f - 16 - 20, 3), (272f - 16 - 34, 7) }, rows);
			Game.Run(w, 2, "circle", "");
			Assert.Equal(0, ui.getStackSize());

			var box = new TextBox("First page.\nSecond page.", "Command", w, World.CMD_MENU, 0);
			ui.push(box);
			// A cross this early leaves the box on its first page, start 0; after 12 idle frames a
			// second cross turns the page.
			Game.Run(w, 2, "cross", "");
			Assert.Equal(0, Game.Field<int>(box, "start"));
			Game.Run(w, 12);
			Game.Run(w, 2, "cross", "");
			// start and len index the original text, so this substring is the shown page; the
			// newline split the two pages.
			Assert.Equal("Second page.", "First page.\nSecond page.".Substring(Game.Field<int>(box, "start"), Game.Field<int>(box, "len")));
			Game.Run(w, 14);
			// Crossing past the last page ends the box, and its CMD_MENU command leaves a
			// SplashView on top.
			Game.Run(w, 40, "cross", "");
			Assert.IsType<SplashView>(Game.Top());
		}

		[Fact]
		public void PagesBreakBeforeTheWidthAndAtNewlines()
		{
			var w = Game.Start();
			// Four copies of the phrase joined by spaces are too wide for one 288-wide page, and
			// the newline forces "End." onto its own page.
			string text = string.Join(" ", Enumerable.Repeat("Tanks roll across the island", 4)) + "\nEnd.";
			var box = new TextBox(text, w);
			var speech = new PresidentView(text, w, -1);
			UIContainer.getContainer().push(speech);
			var pages = new List<string>();
			foreach (UIComponent view in new UIComponent[] { box, speech })
			{
				// Both views expose their current page as start and len into the text, so the
				// plain TextBox and the PresidentView can be compared on where they break.
				int start = Game.Field<int>(view, "start"), len = Game.Field<int>(view, "len");
				pages.Add(text.Substring(start, len));
			}
			Assert.Equal(pages[0], pages[1]);
			Assert.True(w.measureString(pages[0]) <= 288);
			// The page holds as many whole words as fit in 288: it fits, but adding the next word
			// would not.
			Assert.True(w.measureString(pages[0] + " Tanks") > 288);

			Game.Run(w, 2, "start", "");
			Assert.NotEqual(0, Game.Field<int>(speech, "start"));
			// After three start presses the page is the text after the newline; a fourth closes
			// the speech and empties the stack.
			Game.Run(w, 2, "start", "");
			Game.Run(w, 2, "start", "");
			Assert.Equal("End.", text.Substring(Game.Field<int>(speech, "start"), Game.Field<int>(speech, "len")));
			Game.Run(w, 2, "start", "");
			Assert.Equal(0, UIContainer.getContainer().getStackSize());
		}

		[Fact]
		public void Job21_BehavioursMoveAndEndEntities()
		{
			var w = Game.Start();
			var target = new Entity(8, 8) { x = 100, y = 0 };
			var kinds = new Behaviour[] {
				new VelocityBehaviour(true), new GVBehaviour(false, 2), new ShrinkBehaviour(-4), new TimeOutBehaviour(2),
				new TrackBehaviour(target, 5), new OrbitBehaviour(target, 3, 4, 0f), new DriftBehaviour(true),
				new BobBehaviour(), new BroomBehaviour(), new OnFireBehaviour() };
			// Every entity starts with xv 4 and foffset 1, so the outcomes differ only by
			// behaviour.
			var list = kinds.Select(b => { var e = new Entity(8, 8) { xv = 4, foffset = 1 }; e.addBehaviour(b); return e; }).ToList();
			var (velocity, gravity, shrink, timeOut, track, orbit, drift, bob, broom, fire) = (list[0], list[1], list[2], list[3], list[4], list[5], list[6], list[7], list[8], list[9]);
			for (int i = 0; i < 5; i++)
				Entity.updateAll(list, w);

			// The asserted 10 with xv at 0 matches moving by xv and then dropping it by one each
			// update: 4 + 3 + 2 + 1 + 0 = 10.
			Assert.Equal((10f, 0f), (velocity.x, velocity.xv));
			// Gravity, shrink and time-out behaviours take their entity out of the list within
			// five updates.
			Assert.DoesNotContain(gravity, list);
			Assert.DoesNotContain(shrink, list);
			Assert.DoesNotContain(timeOut, list);
			Assert.Equal(25f, track.x, 3);
			// The orbiter ends at (103, 4), placed from the target at (100, 0).
			Assert.Equal((103f, 4f), (orbit.x, orbit.y));
			Assert.NotEqual(0f, drift.x);
			Assert.NotEqual(0f, bob.y);
			Assert.Equal(-1f, broom.y);
			// Five entities are queued in toBeAddedToInert during the updates.
			Assert.Equal(5, w.toBeAddedToInert.Count);
		}

		[Fact]
		public void RenderersDrawTheirSpritesAndBlinkWhileFlashing()
		{
			var w = Game.Start();
			Entity With(Renderer r) { var e = new Entity(32, 32); e.addRenderer(r); return e; }
			var entities = new[] { With(new EntityEngine.SpriteRenderer()), With(new SmallSpriteRenderer()), With(new WideSpriteRenderer()),
				With(new CardRenderer()), new Tank(1, Tank.TANK_TYPE_HEAVY), With(new TextRenderer("Rage")) };
			// Each count comes from a fresh frame, so only that entity's sprites are counted; the
			// query runs only when Assert.Equal enumerates it.
			var sprites = entities.Select(e => { w.console.frameStart(); e.draw(w); return Drawn(w).Count; });
			// The text renderer draws one sprite per letter, 4 for "Rage".
			Assert.Equal(new[] { 1, 1, 2, 2, 2, 4 }, sprites);

			var wide = entities[2];
			wide.faceLeft = true;
			wide.tilex = 4;
			w.console.frameStart();
			wide.draw(w);
			// Facing left with tilex 4, the two halves are mirrored: the left sprite uses tile 5
			// and the right one tile 4.
			Assert.Equal(new[] { 5, 4 }, Drawn(w).OrderBy(s => s.Quad.T.X).Select(s => s.Tile.X));
			var small = entities[1];
			small.frame = 100;
			small.frameMax = 2;
			small.draw(w);
			w.console.frameStart();
			small.draw(w);
			// With frame 100 past frameMax 2, the counted second draw uses tilex itself.
			Assert.Equal(small.tilex, Drawn(w).Single().Tile.X);

			var words = new Entity(1, 1) { flash = true };
			words.addRenderer(new TextRenderer("Recover"));
			var shown = new List<int>();
			for (int frame = 0; frame < 5; frame++)
			{
				w.console.frameStart();
				words.draw(w);
				shown.Add(Drawn(w).Count);
			}
			// A flashing entity blinks: "Recover" draws its 7 letters for two frames, then nothing
			// for three.
			Assert.Equal(new[] { 7, 7, 0, 0, 0 }, shown);
		}

		[Fact]
		public void Job22_MapDrawingDrawsALayersTilesThroughTheConsole()
		{
			var w = Game.Start();
			var level = TiledMax.Map.Open("/Application/Resources/level_2.tmx");
			w.console.frameStart();
			level.rawdraw(0, 0, 0, w.console);
			Assert.Equal(400, Drawn(w).Count);

			w.console.frameStart();
			w.console.translate(5, 0);
			level.rawdraw(10, 0, 0, w.console, 17, -3, 25, 2);
			var window = Drawn(w);
			Assert.Equal(6, window.Count);
			// The first sprite's X adds the offset 10, the translation 5 and column 17 times 32; Y
			// of 272 - 32 puts row 0 at the top of a 272-high screen.
			Assert.Equal((15f + 17 * 32, 272f - 32), (window[0].Quad.T.X, window[0].Quad.T.Y));
			Assert.Equal((0, 31), (window[0].Tile.X, window[0].Tile.Y));

			w.console.frameStart();
			w.console.resetTranslation();
			level.bgDraw(0, 0, 2, w.console, 0, 0, 20, 20);
			level.rawdrawO(0, 0, 2, w.console, 0, 0, 20, 20, 5);
			var obstacles = Drawn(w);
			Assert.Equal(12, obstacles.Count);
			// Tile ids map onto the 32-wide sheet as id % 32 across and 31 - id / 32 up, so 995
			// gives (3, 0) and 1000 gives (8, 0).
			Assert.Equal((995 % 32, 31 - 995 / 32), (obstacles[0].Tile.X, obstacles[0].Tile.Y));
			Assert.Equal((1000 % 32, 31 - 1000 / 32), (obstacles[6].Tile.X, obstacles[6].Tile.Y));
		}

		[Fact]
		public void HandsRankByCategoryWithTheAceLowStraightAndTies()
		{
			int[][] strongestFirst = {
				Game.Hand((12, 3), (11, 3), (10, 3), (9, 3), (8, 3)),
				Game.Hand((12, 1), (0, 1), (1, 1), (2, 1), (3, 1)),
				Game.Hand((4, 0), (4, 1), (4, 2), (4, 3), (0, 0)),
				Game.Hand((4, 0), (4, 1), (4, 2), (0, 3), (0, 0)),
				Game.Hand((12, 2), (11, 2), (10, 2), (9, 2), (7, 2)),
				Game.Hand((4, 0), (3, 1), (2, 2), (1, 3), (0, 0)),
				Game.Hand((12, 0), (0, 1), (1, 2), (2, 3), (3, 0)),
				Game.Hand((4, 0), (4, 1), (4, 2), (9, 3), (0, 0)),
				Game.Hand((4, 0), (4, 1), (9, 2), (9, 3), (0, 0)),
				Game.Hand((4, 0), (4, 1), (11, 2), (9, 3), (0, 0)),
				Game.Hand((12, 0), (11, 1), (10, 2), (9, 3), (7, 0)),
				Game.Hand((5, 0), (3, 1), (2, 2), (1, 3), (0, 1)) };
			int[] values = strongestFirst.Select(EVA.eval_5hand).ToArray();
			// Lower values are stronger: 1 for the ace-high straight flush, 10 for the ace-low
			// one, 1609 for the ace-low straight and 7462 for the weakest hand, seven high.
			Assert.Equal((1, 10, 1609, 7462), (values[0], values[1], values[6], values[11]));
			Assert.Equal(values.OrderBy(v => v), values);
			// Equal categories mark ties in kind: both straight flushes are 1, both straights 5
			// and both high-card hands 9.
			Assert.Equal(new[] { 1, 1, 2, 3, 4, 5, 5, 6, 7, 8, 9, 9 }, values.Select(EVA.hand_rank));
			Assert.Equal("Straight", EVA.value_str[EVA.hand_rank(values[6])]);
			// The same ranks in other suits score the same as hand 5, so suits count only toward
			// flushes.
			Assert.Equal(values[5], EVA.eval_5hand(Game.Hand((4, 1), (3, 2), (2, 3), (1, 0), (0, 2))));
		}

		[Fact]
		public void AShuffledDeckHoldsTheFiftyTwoCards()
		{
			int[] deck = new int[52], shuffled = new int[52];
			EVA.init_deck(deck);
			EVA.init_deck(shuffled);
			EVA.shuffle_deck(shuffled);
			Assert.Equal(52, deck.Distinct().Count(c => c > 0));
			// Shuffling only reorders: both decks hold the same 52 distinct positive codes.
			Assert.Equal(deck.OrderBy(c => c), shuffled.OrderBy(c => c));
			Assert.NotEqual(deck, shuffled);
		}

		[Fact]
		public void TheComputerFoldsWorseThanItsMinimumUnlessItBluffsAndBetsBetter()
		{
			PlayerProfile.loadPlayerProfile("Kate");
			var profile = PlayerProfile.getActiveProfile();
			var worse = Enumerable.Range(0, 200).Select(i => profile.getAction(9)).ToList();
			// Each choice is drawn 200 times because the results vary, so these are counted
			// thresholds rather than single outcomes.
			Assert.True(worse.Count(a => a == PlayerProfile.ACTION_FOLD) > 150);
			Assert.All(worse, a => Assert.NotEqual(PlayerProfile.ACTION_CALL, a));
			Assert.All(Enumerable.Range(0, 200), i => Assert.Equal(PlayerProfile.ACTION_BET, profile.getAction(4)));
			Assert.All(Enumerable.Range(0, 200), i => Assert.NotEqual(PlayerProfile.ACTION_FOLD, profile.getAction(8)));
			Assert.True(Enumerable.Range(0, 200).Count(i => profile.getBet(9, 100) == 1) > 150);
		}
	}
}
