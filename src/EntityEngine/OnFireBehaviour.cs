/*
 * Starts fire at the entity's position on each of its first eight Perform calls, queued into the
 * world's toBeAddedToInert list, then does nothing.
 */
using System.Collections.Generic;
using EntityEngine;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace EntityEngine
{
	public class OnFireBehaviour : Behaviour
	{
		int count;
		public OnFireBehaviour ()
		{
			count = 8;
		}
		
		public void Perform(Entity e, World w, List<Behaviour> lbr, List<Entity> ler){
			// Post-decrement: count values 8 down to 1 pass, so exactly eight fires.
			if(count-- > 0){
				w.fire((int)e.x, (int)e.y, w.toBeAddedToInert);
			}
		}
	}
}
