/*
 * Every second frame, spawns dust six velocity steps behind the entity, queued for the inert list.
 */
using System.Collections.Generic;
using EntityEngine;

namespace TankGame
{
	public class DustBehvaiour : Behaviour
	{
		public void Perform (Entity e, World w, List<Behaviour> lbr, List<Entity> ler)
		{
			if(w.frames%2==0){
				w.dust((int)(e.x+e.xv*-1*6),(int)e.y,w.toBeAddedToInert);
			}
		}
	}
}
