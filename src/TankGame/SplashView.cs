/*
 * Title screen that runs the inert entity list as moving scenery and shows a splash picture, then
 * a four-item menu. update advances an intro counter, updates inert entities and merges any queued
 * during that pass, then handles input for the current mode. In the splash mode a select press
 * fades into the menu; in the menu up and down move the pointer and select opens the chosen view
 * or issues a command. While the menu shows, a tank is spawned from a random side whenever the
 * inert list is empty. draw picks the background by whether this view is on top and renders the
 * plates for the mode.
 */
using System;
using System.Collections.Generic;
using UIEngine;
using EntityEngine;
using ConsoleEngine;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Math = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math;

namespace TankGame
{
	public class SplashView : UIComponent
	{
		public SplashView (World w)
		{
			w.console.playBattleMusic (2);
		}

		int mode = 0;

		int menuPointer = 0;
		const float tankMax = 30;
		int tankCount = 0;
		public override bool update (World w)
		{
			if (tankCount < tankMax)
				tankCount++;
			// tankCount climbs to 30 and is never reset, so the stop sound plays once, on the call
			// where it reaches 29.
			if(tankCount == (int)(tankMax-1))
			w.console.play (ConsoleCore.S_STP);
			
			Entity.updateAll (w.inert, w);
			// Entities made by behaviours during the pass (dust, smoke, explosions) wait in
			// toBeAddedToInert and join inert only here.
			w.inert.AddRange (w.toBeAddedToInert);
			w.toBeAddedToInert.Clear ();
			

			// Up and Down use Press, so holding a direction moves the pointer one step per press.
			bool up = Input2.GamePad0.Up.Press;
			bool down = Input2.GamePad0.Down.Press;
			bool left = Input2.GamePad0.Left.Down;
			bool right = Input2.GamePad0.Right.Down;
			bool select = Input2.GamePad0.Cross.Press || Input2.GamePad0.Start.Press;
			bool cancel = Input2.GamePad0.Circle.Press;
			
			if (mode == 0) { // splash mode
				if (select) {
					w.console.play (ConsoleCore.S_TONE_GOOD);
					w.console.fadeToBlack ();
					w.fadefrom = true;
					mode = 1;
				}
			}
			else if(mode == 1) { // menu mode
				if (up && menuPointer > 0) {
					menuPointer--;
					w.console.happy();
				}
				
				// The pointer stays within 0 to 3, one value per case in the switch below.
				if (down && menuPointer < 3) { 
					menuPointer++;
					w.console.happy();
				}
				
				if (select) {
					switch(menuPointer)
					{
					case 0:
						w.console.play(ConsoleCore.S_TONE_GOOD);
						w.handle(World.CMD_LOAD_MAP,-1,w);
						break;
					case 1:
						
						w.console.play(ConsoleCore.S_TONE_GOOD);
						UIContainer.getContainer().push(new YesNoView(w,"New Game?",World.CMD_NEW_GAME));
						break;
					case 2:
						w.console.play(ConsoleCore.S_TONE_GOOD);
						UIContainer.getContainer().push(new SkirmishView(w));
						break;
					case 3:
						w.console.play(ConsoleCore.S_TONE_GOOD);
						UIContainer.getContainer().push(new OptionsView(w));
						break;
					}
					// Returns as soon as select is handled, so no tank spawns on that call.
					return true;
				}
				
				// The tank starts 64 pixels off-screen on a random side at y 224, moving 3 pixels
				// per update inward. One in three also gets a 120-step TimeDieBehaviour and smoke,
				// so it explodes on its 121st update.
				if (w.inert.Count == 0) {
					Tank t;
					if (w.r.Next (2) == 0) {
						t = new Tank (0, w.r.Next (4));
						t.y = 224;
						t.x = -64;
						t.xv = 3;
					} else {
						t = new Tank (1, w.r.Next (4));
						t.x = w.console.width + 64;
						t.y = 224;
						t.setDirection (Tank.LEFT);
						t.xv = -3;
					}
					t.addBehaviour (new VelocityBehaviour (false));
					t.addBehaviour (new TimeOutBehaviour (200));
					t.addBehaviour (new DustBehvaiour ());
					if (w.r.Next (3) == 0) {
						t.addBehaviour (new TimeDieBehaviour (120));
						t.addBehaviour (new SmokeBehvaiour ());
					}
					w.inert.Add (t);
				}
			}
			return true;
		}
		
		public override void draw (World w)
		{
			w.console.resetTranslation ();

			// Tile row 31 is used while this view is on top of the container, row 30 while another
			// view covers it.
			if (UIEngine.UIContainer.getContainer ().isOnTop (this)) {
				w.console.drawSprite (0, 0, w.console.width, w.console.height, 0, 31, false, false);
			} else {
				w.console.drawSprite (0, 0, w.console.width, w.console.height, 0, 30, false, false);
			}
			
			if (mode == 0) { // splash mode
				// As tankCount goes from 0 to 30 the offsets close from half the screen to 0, e.g.
				// width 960 at count 15 gives left -240 and right 240.
				int left = (int)Math.Lerp(-w.console.width/2, 0, tankCount/tankMax);
				int right = (int)Math.Lerp(w.console.width/2, 0, tankCount/tankMax);

				w.plates.rawdraw(0,-16,0,w.console,0,0,20,20);
				w.plates.bgDraw(0,0,1,w.console,0,0,20,4);
				// normal plates

				// these guys get out of the way
				w.plates.rawdraw(left,-left-16+(w.frames/5)%2,2,w.console,0,0,20,20);
				// (frames/5)%2 flips between 0 and 1 every five frames, bobbing the plate one
				// pixel; the +1 shifts this plate's bob by one frame.
				w.plates.rawdraw(right,-left-16+((w.frames+1)/5)%2,3,w.console,0,0,20,20);
				// draw in front
				w.plates.rawdraw(0,-16,4,w.console,0,0,20,20);
				w.plates.rawdraw(16,-16+left*2,5,w.console,0,0,20,20);
				// draw in front of other background
				Entity.drawAll(w.inert,w);

			} else if (mode == 1) { // menu mode

				// plates
				w.plates.rawdraw(0,-16,6,w.console,0,0,20,20);
				w.plates.rawdraw(0,-16,7,w.console,0,0,20,20);
				// The menu plate is drawn with menuPointer, the item the pointer is on.
				w.plates.rawdrawO(-32,8,8,w.console,0,0,20,20,menuPointer);
				Entity.drawAll(w.inert,w);
			}
			// fadefrom is set by update on select and cleared here after one fade from black.
			if (w.fadefrom) {
				w.console.fadeFromBlack();
				w.fadefrom = false;
			}
		}
	}
}
