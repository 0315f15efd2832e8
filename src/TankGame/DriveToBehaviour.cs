/*
 * Drives a Tank tile by tile along the route a PathFinder builds to a destination, moving speed
 * pixels per Perform call. The constructor has the PathFinder fill its moves list and reverses it
 * into start-first order, and tx = -1 marks that no waypoint exists yet. When the list is empty,
 * the behaviour adds itself to lbr, snaps and focuses the tank at the destination, and clears
 * gv.block.
 */
using System;
using EntityEngine;
using System.Collections.Generic;

namespace TankGame
{
	public class DriveToBehaviour : Behaviour
	{
		private List<int[]> moves;
		private float tx;
		private float ty;
		private GameView gv;
		private int dx;
		private int dy;
		private int speed = 4;
		
		public DriveToBehaviour (PathFinder pf, int dx, int dy, GameView gv)
		{
			pf.pathIsPossible(dx, dy);
			moves = pf.moves;
			moves.Reverse();
			tx = -1;
			this.gv = gv;
			this.dx = dx;
			this.dy = dy;
		}
		
		public void Perform(Entity e, World w, List<Behaviour> lbr, List<Entity> ler){
			if (tx == -1) {
				w.console.drive();
			}
			// Exact pixel equality means the tank must start aligned and the tile size must be a
			// multiple of speed; a 32-pixel tile, for example, takes 8 calls.
			if(tx == e.x && ty == e.y || tx == -1){
				if(moves.Count == 0){
					w.console.stopDrive();
					lbr.Add (this);
					gv.setTankPosition(dx, dy, w, (Tank)e);
					gv.focus(dx, dy, w);
					
					gv.block = false;
					return;
				}
				tx = e.x + moves[0][0] * w.console.tile_s;
				ty = e.y + moves[0][1] * w.console.tile_s;
				((Tank)e).txp += moves[0][0];
				((Tank)e).typ += moves[0][1];
				moves.RemoveAt(0);
			}
			if(tx > e.x){
				e.x += speed;
				((Tank)e).setDirection(Tank.RIGHT);
			}
			if(ty > e.y){
				e.y += speed;
				((Tank)e).setDirection(Tank.DOWN);
			}
			if(tx < e.x){
				e.x -= speed;
				((Tank)e).setDirection(Tank.LEFT);
			}
			if(ty < e.y){
				e.y -= speed;
				((Tank)e).setDirection(Tank.UP);
			}
			gv.track((int)e.x, (int)e.y, w);
		}
	}
}
