/*
 * Draws a Tank each frame: it blinks while flash is set, then draws an extra sprite chosen by
 * horizontal or vertical facing, the animated body, an overlay once the tank has both moved and
 * fired, and its effect icon. The effect's name is shown while Square is held.
 */
using EntityEngine;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace TankGame
{
	public class TankRenderer : Renderer
	{
		int count;
		public TankRenderer ()
		{
		}
		
		public void draw(Entity e, World w){
			if(e.flash){
				// count runs 1 to 5, so the tank is drawn on counts 1 and 2 and skipped on 3, 4
				// and 5, where it resets: 2 frames of every 5.
				if(++count > 2){
					if(count == 5)
						count = 0;
					return;
				}
			}
			int x = (int)(e.x - e.w/2) - w.xoffset;
			int y = (int)(e.y - e.h/2) - w.yoffset;
			// Facing left, right or down (tilex % 4 below 3) lifts the sprite 10 pixels.
			if(e.tilex%4 < 3)
				y -= 10;
			
			e.frame ++;
			// frame / 10 picks the animation column, wrapping once it passes frameMax.
			if(e.frame/10 > e.frameMax)
				e.frame = 0;
			if(((Tank)e).direction == Tank.LEFT || ((Tank)e).direction == Tank.RIGHT){
				w.console.drawSprite(x-4, y + 8, 0, 23, e.faceLeft, e.yflip);
			}else
				w.console.drawSprite(x, y+4, 1, 23, e.faceLeft, e.yflip);
			w.console.drawSprite(x, y, e.tilex + e.frame/10, e.tiley, e.faceLeft, e.yflip);
			// no double move or attack :)
			if(((Tank)e).moved && ((Tank)e).fired)
				w.console.drawSprite(x, y, e.tilex%4 + 8, e.tiley, e.faceLeft, e.yflip);
			// draw effect icon
			if(((Tank)e).effect != -1){
				w.console.drawSprite(x-8, y+16, 24, ((Tank)e).effect, false, false);
				if(Input2.GamePad0.Square.Down) w.drawString(x+10, y+32, Tank.effects[((Tank)e).effect, 0]);
			}
		}
	}
}
