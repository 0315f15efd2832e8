/*
 * Every twentieth frame, spawns slow smoke 8 pixels up and left of the entity, queued for the
 * inert list.
 */
using System.Collections.Generic;
using EntityEngine;

namespace TankGame
{
	public class SmokeBehvaiour: Behaviour
	{
		public void Perform (Entity e, World w, List<Behaviour> lbr, List<Entity> ler)
		{
			if (w.frames % 20 == 0) {
				w.smokeSlow((int)e.x-8,(int)e.y-8, w.toBeAddedToInert);
			}
		}
	}
}
