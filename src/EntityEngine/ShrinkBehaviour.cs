/*
 * Grows or shrinks an entity's width and height by a fixed rate per call.
 */
using System.Collections.Generic;
using EntityEngine;

namespace EntityEngine
{
	public class ShrinkBehaviour : Behaviour
	{
		float rate;
		public ShrinkBehaviour (float rate)
		{
			this.rate = rate;
		}
		
		public void Perform(Entity e, World w, List<Behaviour> lbr, List<Entity> ler){	
			e.w += rate;
			e.h += rate;
			// Only a negative rate can add the entity to ler, once either size reaches zero or
			// below.
			if(rate < 0)
				if(e.w <= 0 || e.h <= 0)
					ler.Add(e);
		}
	}
}
