/*
 * Makes an entity bob vertically: every fifth call to Perform moves it one unit in y, first down,
 * then up.
 */
using System.Collections.Generic;
using EntityEngine;

namespace EntityEngine
{
	public class BroomBehaviour : Behaviour
	{
		private bool other = false;
		private int modus = 0;
		public BroomBehaviour ()
		{
		}
		
		public void Perform(Entity e, World w, List<Behaviour> lbr, List<Entity> ler){
				modus++;
				// On the fifth call modus reaches 5, the entity moves and modus resets to 0.
				if(modus > 4){
					if(other) e.y ++;
					else e.y --;
					other = !other;
					modus = 0;
				}
		}
	}
}
