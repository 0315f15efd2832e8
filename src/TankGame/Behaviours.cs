/*
 * Missile flight and tank damage, written as entity behaviours. A MissileBehaviour trails smoke
 * from its entity until e.dammage is no longer above the entity's y. It then queues the missile
 * for removal, plays the explosion and gives the target a HurtBehaviour whose pain is
 * e.collectValue. A HurtBehaviour counts itself in gv.hurtCount from construction until it
 * finishes, draining the tank's chips one at a time and destroying the tank if they run out.
 */
using System.Collections.Generic;
using EntityEngine;
using ConsoleEngine;
using UIEngine;


namespace TankGame
{
    public class MissileBehaviour : Behaviour
    {
        private Tank target;

        public MissileBehaviour(Tank target)
        {
            this.target = target;
        }

        public void Perform(Entity e, World w, System.Collections.Generic.List<Behaviour> lbr, System.Collections.Generic.List<Entity> ler)
        {
            // Smoke is queued in toBeAddedToInert, 32 pixels above the missile, on every call
            // until impact.
            w.rocketSmoke((int)e.x, (int)e.y-32, w.toBeAddedToInert);

            if (e.dammage <= e.y)
            {
                // Removal goes through the caller's list, so the entity is not taken out of the
                // world here.
                ler.Add(e);
                w.explosion((int)e.x, (int)e.y, w.toBeAddedToInert);
                for (int i = 0; i < 13; i++)
                {
                    w.smoke((int)e.x, (int)e.y, w.toBeAddedToInert);
                }
                w.console.play(ConsoleCore.S_EXPLODE);

                // A null target still gets the explosion and removal, but nothing is hurt.
                if(target != null)
                    target.addBehaviour(new HurtBehaviour(e.collectValue, w));
            }
        }
    }

    public class HurtBehaviour : Behaviour
    {
        /// <summary>
        /// Number of Perform calls to wait before the first chip is lost.
        /// </summary>
        private int countdown = 30;
        private int pain;
        
        
        public HurtBehaviour(int pain, World w)
        {
            this.pain = pain;
            // Paired with the decrement when this behaviour removes itself, so hurtCount counts
            // hurts still running.
            w.gv.hurtCount++;
        }

        public void Perform(Entity e, World w, System.Collections.Generic.List<Behaviour> removeBehaviour, System.Collections.Generic.List<Entity> ler)
        {
            if (countdown > 0)
            {
                countdown--;
            }
            else
            {
                // After the countdown, one chip goes on every third world frame. A pain of 3 costs
                // three chips over about nine frames, after the 30-call wait.
                if (w.frames % 3 == 0)
                {
                    // The cast means this behaviour may only be attached to a Tank.
                    Tank t = (Tank)e;
                    t.chips--;                    
                    pain--;
                    w.lostChip((int)t.x, (int)t.y, t.side, w.inert);

                    // Running out of chips ends the behaviour even if pain remains, and destroys
                    // the tank.
                    if (t.chips == 0)
                    {
                        w.console.play(ConsoleCore.S_EXPLODE);
                        w.explosion((int)e.x, (int)e.y, w.toBeAddedToInert);
                        for (int i = 0; i < 13; i++)
                        {
                            w.smoke((int)e.x, (int)e.y, w.toBeAddedToInert);
                        }
                        w.gv.killTank(t);
                        removeBehaviour.Add(this);
                        w.gv.hurtCount--;
                        w.gv.delay();
                    }
                    else if (pain == 0)
                    {
                        removeBehaviour.Add(this);
                        w.gv.hurtCount--;
                        w.gv.delay();
                    }
                }                
            }
        }
    }
}
