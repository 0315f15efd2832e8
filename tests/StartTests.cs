/*
 * Covers the start of the game up to the map: the logo animation, the title menu, the options
 * screen, a new game and continuing a saved one. Each test rebuilds the game with Game.Start,
 * pushes the view under test onto the UI stack and drives it with Game.Run, reading private fields
 * such as menuPointer and musicPlayer through Game.Field.
 */
using System.IO;
using System.Linq;
using EntityEngine;
using PSMSpriter;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.HighLevel.GameEngine2D;
using UIEngine;
using Xunit;

namespace TankGame.Tests
{
	public class StartTests
	{
		static BgmPlayer Music(World w)
		{
			// The player is replaced whenever music changes, so it is read fresh each time.
			return Game.Field<BgmPlayer>(w.console, "musicPlayer");
		}

		[Fact]
		public void Job01_StartLoadsTheLogoTweensItAndShowsTheSplashWithMusic()
		{
			var w = Game.Start();
			var logo = new PSMSpriterModel("/Application/logo/", "logo.scml");
			float[] y = new float[3];
			for (int i = 0; i < 3; i++)
			{
				// The scene is emptied before each draw so First() is the logo sprite at times 0,
				// 750 and 1500, whose Y must rise over time.
				w.console.scene.RemoveAllChildren(true);
				logo.draw(0, w.console.width, w.console.height / 5, .5f, false, 0, Vector4.One, i * 750, w.console.scene);
				y[i] = w.console.scene.Children.OfType<SpriteUV>().First().Position.Y;
			}
			Assert.True(y[0] < y[1] && y[1] < y[2]);

			// A timeline key whose object has no file keeps no object to tween to.
			string dir = Directory.CreateTempSubdirectory().FullName + "/";
			File.Copy("/Application/logo/logo.png", dir + "logo.png");
			File.WriteAllText(dir + "empty.scml", File.ReadAllText("/Application/logo/logo.scml").Replace("file=\"0\" x=\"0\" y=\"0\"", "x=\"0\" y=\"0\""));
			w.console.scene.RemoveAllChildren(true);
			new PSMSpriterModel(dir, "empty.scml").draw(0, 0, 0, 1, false, 0, Vector4.One, 750, w.console.scene);
			// With the emptied key, the sprite drawn at time 750 sits at Y -64.
			Assert.Equal(-64, w.console.scene.Children.OfType<SpriteUV>().First().Position.Y);

			var splash = new SplashView(w);
			UIContainer.getContainer().push(splash);
			Game.Run(w, 3);
			// Three frames of the splash are enough to start the music.
			Assert.Equal(BgmStatus.Playing, Music(w).Status);
			Assert.True(UIContainer.getContainer().isOnTop(splash));
		}

		[Fact]
		public void Job02_TitleMenuMovesOverItsItemsAndPicksOne()
		{
			var w = Game.Start();
			UIContainer.getContainer().push(new SplashView(w));
			Game.Run(w, 2, "cross");
			// Empty lines between presses release the button, so each one counts as a separate
			// press.
			Game.Run(w, 10, "up", "", "down", "", "down", "", "down", "", "down", "");
			Assert.Equal(3, Game.Field<int>(Game.Top(), "menuPointer"));
			Game.Run(w, 4, "up", "", "start", "");
			// Moving up once from 3 and pressing start opens the skirmish screen.
			Assert.IsType<SkirmishView>(Game.Top());
		}

		[Fact]
		public void Job03_OptionsToggleMusicShowTheVersionAndGoBack()
		{
			var w = Game.Start();
			var splash = new SplashView(w);
			UIContainer.getContainer().push(splash);
			UIContainer.getContainer().push(new OptionsView(w));
			Game.Run(w, 20);
			Game.Run(w, 2, "cross");
			Assert.False(w.console.musicON);
			Assert.Null(Music(w));
			Game.Run(w, 2, "cross");
			Assert.True(w.console.musicON);
			Assert.Equal(BgmStatus.Playing, Music(w).Status);
			Assert.Equal("V1.0", AppMain.version);
			// Down then cross leaves the options and returns to the splash beneath.
			Game.Run(w, 25, "down", "", "cross");
			Assert.True(UIContainer.getContainer().isOnTop(splash));
		}

		[Fact]
		public void Job04_NewGameClearsTheSaveAndTheSpeechLeadsToTheMap()
		{
			var w = Game.Start();
			TankStorage.getStorage().clear();
			TankStorage.getStorage().addOverworldCash(40);
			// A save with 40 chips is written first so the test can see the new game reset the
			// chips and delete the file.
			TankStorage.getStorage().persist();
			UIContainer.getContainer().push(new SplashView(w));
			UIContainer.getContainer().push(new YesNoView(w, "New Game?", World.CMD_NEW_GAME));
			Game.Run(w, 20);
			Game.Run(w, 22, "cross");
			Assert.IsType<PresidentView>(Game.Top());
			Assert.Equal(0, TankStorage.getStorage().getOverworldCash());
			Assert.False(File.Exists("/Documents/file.txt"));

			Game.Run(w, 3, "cross");
			Assert.IsType<PresidentView>(Game.Top());
			// Start presses with releases page through the speech, up to 20 times, until the map
			// replaces it.
			for (int i = 0; i < 20 && Game.Top() is PresidentView; i++)
				Game.Run(w, 2, "start", "");
			Assert.IsType<MapView>(Game.Top());
		}

		[Fact]
		public void Job05_ContinueOpensTheMapWithTheSavedProgress()
		{
			var w = Game.Start();
			var storage = TankStorage.getStorage();
			storage.clear();
			storage.missionCleared(0, TankStorage.RANK_A);
			storage.jokerCleared(0);
			storage.persist();
			UIContainer.getContainer().push(new SplashView(w));
			Game.Run(w, 2, "cross");
			Game.Run(w, 2, "start");
			Assert.IsType<MapView>(Game.Top());
			var post = Game.Find(w.map, 3, 1025);
			// One cleared mission changes the first post's layer-1 tile to 97 - 64; the cleared
			// joker 1025 is gone from layer 4 while 1026 remains.
			Assert.Equal(97 - 64, w.map.getTileId(post.x, post.y, 1));
			Assert.Equal(-1, Game.Find(w.map, 4, 1025).x);
			Assert.NotEqual(-1, Game.Find(w.map, 4, 1026).x);
		}
	}
}
