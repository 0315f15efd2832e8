using System;
using System.Diagnostics;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.HighLevel.GameEngine2D.Scenes;
using EntityEngine;
using UIEngine;
using TiledMax;
using ConsoleEngine;
using PSMSpriter;
namespace TankGame
{
	public class AppMain
	{
		private static World world;
		public static string version="V1.0";
		public static string err="E0";
		//Draws to screen when loading mid-game loading.
		public static void drawLoading(World w, string s){		
			Director.Instance.GL.Context.SetClearColor(Colors.Black);
			SystemEvents.CheckEvents();
			w.console.frameStart();
			w.drawString(10,0,"Loading... "+s);
			w.console.render();
			w.console.frameEnd();
			Director.Instance.GL.Context.SetClearColor(Colors.White);
		}
		public static void Main (string[] args)
		{
			ConsoleCore cc = new ConsoleCore();//We have a terminal!
			cc.loadSprites("/Application/Resources/sprites.png",32,32);
			world = new World();
			world.console=cc;//World is just a folder that all the stuff is in. It's an Object
			// Drawn twice; a single call may not reach the screen before the slow loads below
			// block the thread.
			drawLoading(world,"TANKS");
			drawLoading(world,"TANKS");
			cc.loadMusic();
			drawLoading(world,"BOMBS");
			world.plates = Map.Open("/Application/Resources/plates.tmx");//Map builder Tiled .tmx
			drawLoading(world,"CARDS");
			PSMSpriterModel psm = new PSMSpriterModel("/Application/logo/","logo.scml");//Create an instance of the Logo.
			drawLoading(world,"CHIPS");
			Stopwatch timer = new Stopwatch();
			timer.Start();
			cc.setWindowOff();
			cc.loadSounds();
			drawLoading(world,"DONE");//Just a marker to know how far it's loaded.
			// The logo plays for three seconds from timer start, however long sound loading above
			// took.
			while(timer.ElapsedMilliseconds < 3000 ){//When we reach 3s we move on!
				SystemEvents.CheckEvents();
				// The scene is rebuilt from scratch each frame, so old logo nodes must be removed
				// before drawing again.
				world.console.scene.RemoveAllChildren(true);
				//Renders the logo
				psm.draw(0,world.console.width,world.console.height/5,.5f,false,0,
					Vector4.One,(int)timer.ElapsedMilliseconds,world.console.scene);
				Director.Instance.Update ();//Looks After Node changes, I.E. z Depth Sorting
				Director.Instance.Render ();//We can render the scene now.
				Director.Instance.GL.Context.SwapBuffers ();//Gets sent to the screen and rendered.
				Director.Instance.PostSwap ();
			}
			Director.Instance.GL.Context.SetClearColor(Colors.Black);//Restore the screen default color
			//The main Container, I make yee nice GUIs
			UIContainer.getContainer().push(new SplashView(world));//Add the first GUI View!
			// Runs forever; the frame counter feeds per-frame timing elsewhere.
			while(true){
				world.frames++;
				UIContainer.getContainer().update(world);
				
				cc.frameStart();//<< Start taking
				UIContainer.getContainer().draw(world);//<< Draw Pretty things.
				cc.render();//<< Render the Frame
				cc.frameEnd();//<< Finishes the frame
				// The fade is requested once through the flag and cleared here, so it runs only
				// once per request.
				if(world.fadefrom){//<< Fade from black.
					world.fadefrom=false;
					world.console.fadeFromBlack();
				}
			}
		}
	}
}
