using System.Linq;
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
		[Fact]
		public void Job01_StartLoadsTheLogoTweensItAndShowsTheSplashWithMusic()
		{
			var w = Game.Start();
			var logo = new PSMSpriterModel("/Application/logo/", "logo.scml");
			float[] y = new float[2];
			for (int i = 0; i < 2; i++)
			{
				w.console.scene.RemoveAllChildren(true);
				logo.draw(0, w.console.width, w.console.height / 5, .5f, false, 0, Vector4.One, i * 750, w.console.scene);
				y[i] = w.console.scene.Children.OfType<SpriteUV>().First().Position.Y;
			}
			Assert.NotEqual(y[0], y[1]);

			var splash = new SplashView(w);
			UIContainer.getContainer().push(splash);
			Game.Run(w, 3);
			Assert.Equal(BgmStatus.Playing, Game.Field<BgmPlayer>(w.console, "musicPlayer").Status);
			Assert.True(UIContainer.getContainer().isOnTop(splash));
		}
	}
}
