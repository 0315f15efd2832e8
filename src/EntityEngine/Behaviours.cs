/*
 * Per-frame movement and lifetime rules for entities, each a Behaviour whose Perform gets the
 * entity, the world and two lists to fill with things to remove. Entity.behave calls each
 * behaviour in the entity's mind in order, and Entity.updateAll drops entities added to ler only
 * after every entity has run. Several rules phase their motion on world.floater plus the entity's
 * own random foffset.
 */
using System;
using System.Collections.Generic;

namespace EntityEngine
{
  public class BobBehaviour : Behaviour
    {
        public BobBehaviour() { }
        public  void Perform(Entity e,World w,List<Behaviour> lbr,List<Entity> ler)
        {       
              // Adds a step of at most one unit per call; the random foffset keeps entities that
              // share world.floater out of step.
              e.y += (float)Math.Sin(e.foffset+w.floater);
        }
    }
public class DriftBehaviour : Behaviour
    {
        private bool flip;
        public DriftBehaviour(bool flip)
        {
            this.flip = flip;
        }
        static Random r = new Random();
        public  void Perform(Entity e, World w, List<Behaviour> lbr, List<Entity> ler)
        {
          // x moves with the sine of the phase and y with the cosine at half the floater rate, so
          // the two axes wander at different speeds.
          float o=(float)Math.Sin(e.foffset + w.floater); 
            e.x += o;
            e.y += (float)Math.Cos(e.foffset + w.floater/2);
            if (flip)
            {
                // With flip set, the sprite faces the way x is currently moving.
                e.faceLeft = o < 0;
            }
        }
    }
public class OrbitBehaviour : Behaviour
    {
        int ox1;
        int oy1;
        int ox2;
        int oy2;
        bool circle=false;
        bool translate=false;
        Entity eo;
        float circleSpd=.1f;
        /// <summary>
        /// Advances by circleSpd on every call, whichever mode is chosen; the five-offset
        /// constructor leaves it at .1.
        /// </summary>
        float period = 0;
        
        public OrbitBehaviour(Entity e, int offx, int offy,float circleSpd)
        {
            eo = e;
            ox1= offx;
            oy1= offy;
            // A speed of zero keeps the entity at a fixed offset from eo.
            if (circleSpd!=0)
            {
                circle = true;
                this.circleSpd = circleSpd;
            }
        }
        public OrbitBehaviour(Entity e, int offx, int offy,int offx2, int offy2)
        {
            eo = e;
            ox1 = offx;
            oy1 = offy;
            ox2 = offx2;
            oy2 = offy2;
            translate = true;
        }

        public void Perform(Entity e, World w, List<Behaviour> lbr, List<Entity> ler)
        {
            
                period += circleSpd;
                if (translate)
                {
                    // The lerp factor sin(period)+.5 runs from -.5 to 1.5, so the entity swings
                    // past both ends: with ox1 = 0, ox2 = 10 and sine 1 it sits 15 right of eo.
                    e.x = eo.x + Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(ox1,ox2,(float)Math.Sin(period)+.5f);
                    e.y = eo.y + Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(oy1,oy2,(float)Math.Sin(period) + .5f);
                }
                else if(circle)
                {
                    e.x = eo.x + (float)Math.Sin(period)*ox1;
                    e.y = eo.y + (float)Math.Cos(period)*oy1;
                }
                else
                {
                    e.x = eo.x + ox1;
                    e.y = eo.y + oy1;
                }           
        }
    }
public class TimeOutBehaviour : Behaviour
    {

        private int time;

        public TimeOutBehaviour(int time)
        {
            this.time = time;
        }
        public  void Perform(Entity e,World w,List<Behaviour> lbr,List<Entity> ler)
        {          
            // Compares before decrementing, so time = 3 removes the entity on the fourth call.
            if (time-- == 0)
            {
                ler.Add(e);
            }
        }

       
    }
public class TrackBehaviour : Behaviour
    {
        public const int ESCAPE_NEVER = -1;
        public const int ESCAPE_SOONER = 60;
        public const int ESCAPE_LATER = 200;
        private Entity track;
        private int spd;

        public TrackBehaviour(Entity track, int spd)
        {
            this.track = track;
            this.spd = spd;
        }
        public  void Perform(Entity e,World wo,List<Behaviour> lbr,List<Entity> ler)
        {
            if (e.dead) { ler.Add(e); }
            // Atan2 takes dx first, so the angle is measured from the y axis and the sine/cosine
            // pair below gives a velocity of length spd pointing at track.
            float t = (float)(Math.Atan2(track.x - e.x, track.y - e.y));
            if (!track.dead)
            {
                e.xv = (float)Math.Sin(t) * spd;
                e.yv = (float)Math.Cos(t) * spd;
            }
            e.x += e.xv;
            e.y += e.yv;
        }
    }
public class VelocityBehaviour : Behaviour
    {
        public bool osd = false;
        private float slowDown = .5f;
        private bool decay = true;

        public VelocityBehaviour(bool decay)
        {
            this.decay = decay;
        }
        public  void Perform(Entity e,World wo,List<Behaviour> lbr,List<Entity> ler)
        {
            e.x += e.xv;
            e.y += e.yv;

            if (decay)
            {
                // x slows by 1 per call and y by .5, each clamped at zero so the sign never flips:
                // xv = 2.5 goes 1.5, .5, 0.
                if (e.xv > 0)
                {
                    e.xv -= slowDown *2;
                    if (e.xv < 0) e.xv = 0;
                }
                else if (e.xv < 0)
                {
                    e.xv += slowDown *2;
                    if (e.xv > 0) e.xv = 0;
                }
                if (e.yv > 0)
                {
                    e.yv -= slowDown;
                    if (e.yv < 0) e.yv = 0;
                }
                else if (e.yv < 0)
                {
                    e.yv += slowDown;
                    if (e.yv > 0) e.yv = 0;
                }
            }
            int xoffset = wo.xoffset;
            int yoffset = wo.yoffset;
            int consoleWidth = wo.console.width;
            int consoleHeight = wo.console.height;
            // && binds tighter than ||, so a dead entity is always removed and osd only enables
            // the off-screen test, which treats x, y as the low corner of the box.
            if (e.dead || osd && (e.x > xoffset + consoleWidth || e.x + e.w < xoffset || e.y > yoffset + consoleHeight || e.y + e.h < yoffset))
            {
                ler.Add(e);
            }
        }
    }
}
