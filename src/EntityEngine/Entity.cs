/*
 * A game object with position, velocity, size and sprite state, whose per-frame logic is its list
 * of Behaviours and whose drawing is its list of Renderers. updateAll runs every entity's
 * behaviours and then removes the entities they flagged; drawAll hands each entity to its
 * renderers.
 */
using System;
using System.Collections.Generic;

namespace EntityEngine
{
    public class Entity
    {
        public int tilex;
        public int tiley;
        /// <summary>
        /// Random start from 0 to 3 so entities of one kind do not animate in lockstep.
        /// </summary>
        public int frame=r.Next(4);
        public int frameMax;
        public int ioffset;
        public int health;
        /// <summary>
        /// Random phase in [0, 2π) that the floating behaviours add to world.floater.
        /// </summary>
        public float foffset = (float)(r.NextDouble() * Math.PI * 2);
        public float rot;
        public float xv;
        public float yv;
        public float x;
        public float y;
        public float dammage;
        public bool horizontal = true;
        public bool faceLeft = false;
        public bool flash = false;
        public bool yflip = false;
        public bool collected = false;
        public bool freeze=false;
        public int invunerable = 0;
        public List<Behaviour> mind = new List<Behaviour>();
        public List<Renderer> eyes = new List<Renderer>();
        public float w;
        public float h;
        public string s = null;
        public int collectValue = 0;
        public bool dead = false;
        static Random r = new Random();
        
        public Entity(int w, int h)
        {
            this.w = w;
            this.h = h;
        }
        
        
        public void addBehaviour(Behaviour b)
        {
            mind.Add(b);
        }
        /// <summary>
        /// Treats x and y as the centre; boxes that only touch edges still count as intersecting
        /// because the tests are strict.
        /// </summary>
        public bool instersects(Entity e)
        {
            float left1 = e.x - e.w / 2;
            float left2 = this.x - this.w / 2;
            float right1 = e.x + e.w / 2;
            float right2 = this.x + this.w / 2;
            float bott1 = e.y - e.h / 2;
            float bott2 = this.y - this.h / 2;
            float top1 = e.y + e.h / 2;
            float top2 = this.y + this.h / 2;
            if ((left1 > right2) || (right1 < left2) || (bott1 > top2) || (top1 < bott2))
            {
                return false;
            }
            else return true;
        }
        public void addRenderer(Renderer r)
        {
            eyes.Add(r);
        }

        public static void updateAll(List<Entity> el, World w)
        {
            // Removal is deferred because removing from el inside the foreach would make the
            // enumerator throw.
            List<Entity> remEnt = new List<Entity>();
            foreach (Entity e in el)
            {
                e.behave(w, remEnt);
            }
            foreach (Entity e in remEnt)
            {
                el.Remove(e);
            }
        }

       
        public void behave(World w, List<Entity> removeEntity)
        { 
           
            List<Behaviour> remBehave = new List<Behaviour>();

            // Counts down by one per frame until zero, before any behaviour runs.
            if (invunerable > 0) invunerable--;
            foreach (Behaviour b in mind)
            {
                b.Perform(this, w, remBehave, removeEntity);
            }
            // Behaviours flagged in remBehave leave mind only after the loop, for the same
            // enumeration reason.
            foreach (Behaviour b in remBehave)
            {
                mind.Remove(b);
            }
        }

        public static void drawAll(List<Entity> el, World w)
        {
            foreach (Entity e in el)
            {
                e.draw(w);
            }
        }

        public void draw(World w)
        {
            foreach (Renderer r in eyes)
            {
                r.draw(this, w);
            }
        }

    }
}
