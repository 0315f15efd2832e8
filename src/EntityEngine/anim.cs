/*
 * Two renderers draw an entity's tile centred on its position and offset by the world scroll,
 * advancing the entity's frame as they go. Both skip some calls so flashing or invulnerable
 * entities blink.
 */
namespace EntityEngine{
	public class SpriteRenderer : Renderer
	{
		int count;
		public SpriteRenderer ()
		{
		}

		public void draw(Entity e, World w){
			// With flash set, count runs 1 to 5 and calls where it is 3, 4 or 5 return early, so
			// the sprite shows on two calls out of every five.
			if (e.flash) {
				count++;
				if (count > 2) {
					if(count == 5)
						count=0;
					return;
				}
			}
			int xx = (int)(e.x - e.w / 2) - w.xoffset;
			int yy = (int)(e.y - e.h / 2) - w.yoffset;
			e.frame++;
			// Each tile lasts ten calls, since the tile index is frame/10.
			if (e.frame/10 > e.frameMax)
				e.frame = 0;
			w.console.drawSprite (xx, yy, (int)e.w, (int)e.h, e.tilex + e.frame/10, e.tiley,e.faceLeft,e.yflip);
		}
	}

	public class SmallSpriteRenderer :Renderer
	{
		public bool useRenderWidth = false;
		public int render_w = 0;
		public int render_h = 0;
		int frame = 0;
		public SmallSpriteRenderer ()
		{
		}

		public void draw (Entity e, World wo)
		{
			frame++;
			if(e.invunerable>0 && frame%2==0){
				return;
			}
			int w;
			int h;
			if (useRenderWidth) {
				w = render_w;
				h = render_h;
			} else {
				w = (int)e.w;
				h = (int)e.h;
			}
			int xx = (int)e.x-wo.xoffset - w / 2;
			int yy = (int)e.y-wo.yoffset - h / 2;
			wo.console.drawSpriteSmall (xx, yy, e.tilex + e.frame / 5, e.tiley,!e.faceLeft,e.yflip);
			e.frame++;
			// Wraps at frameMax*5, so tiles 0..frameMax-1 are shown.
			if (e.frame >= e.frameMax * 5)
				e.frame = 0;
		}
	}

}
