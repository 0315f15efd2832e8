/*
 * Counts down per call; the entity is queued in ler with an explosion and thirteen smoke puffs on
 * call time+1, e.g. the 121st for 120, and never again.
 */
using System.Collections.Generic;
using EntityEngine;

namespace TankGame
{
	public class TimeDieBehaviour : Behaviour
	{
		int time;
		public TimeDieBehaviour (int time)
		{
			this.time = time;
		}
		public void Perform (Entity e, World w, List<Behaviour> lbr, List<Entity> ler)
		{
			if (time-- == 0) {
				ler.Add (e);
				w.explosion((int)e.x,(int)e.y,w.toBeAddedToInert);
				for (int i=0; i<13; i++) {
					w.smoke((int)e.x,(int)e.y,w.toBeAddedToInert);
				}
			}
		}
	}
}
