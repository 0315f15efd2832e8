/*
 * Moves the entity by its velocity, slows horizontal speed toward zero when decay is on, and adds
 * gravity to vertical speed. It queues the entity in ler once it falls below ys, is dead, or, with
 * osd set, leaves the view.
 */
using System.Collections.Generic;

namespace EntityEngine
{
	public class GVBehaviour : Behaviour
	{
		int ys;
		public bool osd = false;
		float slowDown = 0.5f;
		bool decay = true;
		public GVBehaviour (bool decay,int ys)
		{
			this.ys = ys;
			this.decay = decay;
		}

		public void Perform (Entity e, World wo, List<Behaviour> lbr, List<Entity> ler)
		{
			e.x += e.xv;
			e.y += e.yv;

			if (decay) {
				if (e.xv > 0) {
					// slowDown*2 takes 1 off the speed per call and clamps at 0, so decay never
					// reverses direction, e.g. 0.6 becomes 0.
					e.xv -= slowDown*2;
					if (e.xv < 0)
						e.xv = 0;
				} else if (e.xv < 0) {
					e.xv += slowDown*2;
					if (e.xv > 0)
						e.xv = 0;
				}
			}
			if (e.yv < 6) {
				e.yv += slowDown;
			}
			
			if (e.y > this.ys)
				ler.Add (e);
			
			int xo = wo.xoffset;
			int yo = wo.yoffset;
			int width = wo.console.width;
			int height = wo.console.height;
			if (e.dead || (osd && (e.x > xo + width || e.x + e.w < xo || e.y > yo + height || e.y + e.h < yo))) {
				ler.Add (e);
			}
		}
	}
}
