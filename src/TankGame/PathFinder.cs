/*
 * Works out which tiles of a 20 by 20 grid a tank can reach and the route to a chosen tile. A
 * constructor marks tiles held by other tanks as impassable, then findPath floods outward from the
 * tank's tile, writing step levels into steps. The flood is capped by the tank's speed unless inf
 * is set. pathIsPossible and drawPath then walk downhill from a destination to fill moves, and
 * drawPath also draws the route. Static helpers test line of sight on the map's collision layer
 * and measure distance.
 */
using System;
using TiledMax;
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using EntityEngine;
using Math = System.Math;

namespace TankGame
{
	public class PathFinder
	{
		/// <summary>
		/// Map layer read by isBlocked and isHighBlocked; any nonzero tile blocks movement, and
		/// tile id 996 also blocks line of sight.
		/// </summary>
		public const int cLayer = 2;
		
		// pathfind problem.. put all pos into ready with the init sx, sy being the king of pos.
		public int[,] steps;
		/// <summary>
		/// Only read by the draw methods, where a value of 1 selects a cell.
		/// </summary>
		private int[,] possibles;
		List<int[]> ready = new List<int[]>();
		/// <summary>
		/// Largest allowed step count; the default of 10000 leaves the flood effectively unlimited
		/// in inf mode.
		/// </summary>
		int max = 10000;
		private int sx, sy;
		
		public List<int[]> moves;
		
		private Tank[,] bg;
		Tank selected;
		
		// if infinity, we can ignore these constraints.
		public PathFinder(Map m, Tank selected, Tank[,] battleGrid, bool inf){
			sx = selected.txp;
			sy = selected.typ;
			if(!inf){
				max = selected.spd;
				// Integer halving, so a speed of 3 becomes 1.
				if(selected.effect == Tank.EFF_SLOW) max = max / 2;
			}
			steps = new int[m.Width, m.Height];
			possibles = new int[m.Width, m.Height];
			this.selected = selected;
			bg = battleGrid;
			
			if(!inf){
				// k % 20 is the column and k / 20 the row, so k = 45 is (5, 2). Other tanks' cells
				// become int.MaxValue and the flood never enters them, while the selected tank's
				// own cell stays 0 so the flood can start there.
				for(int k = 0; k < 400; k ++){
					if(battleGrid[k % 20, k / 20] != null && battleGrid[k % 20, k / 20] != selected){
						steps[k%20, k/20] = int.MaxValue;
					}
				}
			}
			findPath(sx, sy, m);
		}
		/// <summary>
		/// Behaves like the other constructor with inf set to false.
		/// </summary>
		public PathFinder(Map m, Tank selected, Tank[,] battleGrid){
			sx = selected.txp;
			sy = selected.typ;
			max = selected.spd;
			if(selected.effect == Tank.EFF_SLOW) max = max / 2;
			steps = new int[m.Width, m.Height];
			possibles = new int[m.Width, m.Height];
			this.selected = selected;
			bg = battleGrid;
			for(int k = 0; k < 400; k ++){
				if(battleGrid[k % 20, k / 20] != null && battleGrid[k % 20, k / 20] != selected){
					steps[k%20, k/20] = int.MaxValue;
				}
			}
			findPath(sx, sy, m);
		}
		
		// line of sight is checked in both directions
		public static bool canAttack(int x0, int y0, int x1, int y1, Map m){
			// Rasterised lines can differ by direction, so either clear direction counts.
			return canAttackE(x0, y0, x1, y1, m) || canAttackE(x1, y1, x0, y0, m);
		}
		
		/// <summary>
		/// Bresenham line walk that returns false as soon as any cell on the line, both endpoints
		/// included, holds tile 996.
		/// </summary>
		public static bool canAttackE(int x0, int y0, int x1, int y1, Map m){
			int ax = Math.Abs(x1 - x0);
			int ay = Math.Abs(y1 - y0);
			int xo = x0 < x1 ? 1 : -1;
			int yo = y0 < y1 ? 1 : -1;
			int err = ax - ay;
			while(true){
				if(isHighBlocked(x0, y0, m))
					return false;
				if(x0 == x1 && y0 == y1){
					break;
				}
				int e2 = 2 * err;
				if(e2 > -ay){
					err -= ay;
					x0 += xo;
				}
				// Stops right after an x step that lands on the target; otherwise the y step could
				// carry past it and the loop would never end.
				if(x0 == x1 && y0 == y1){
					if(isHighBlocked(x0, y0, m))
						return false;
					break;
				}
				if(e2 < ax){
					err += ax;
					y0 += yo;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Straight-line distance truncated to an int; (0,0) to (2,3) gives sqrt(13) ≈ 3.6, which
		/// becomes 3.
		/// </summary>
		public static int distanceTo(int x, int y, int tx, int ty){
			float dx = Math.Abs(x - tx);
			float dy = Math.Abs(y - ty);
			float dist = (float)Math.Sqrt(dx*dx + dy*dy);
			return (int)dist;
		}
		
		public bool pathIsPossible(int dx, int dy){
			moves = new List<int[]>();
			// walk's sx, sy receive the destination and its dx, dy the tank's tile, so the walk
			// runs from the destination back to the start.
			return walk(null, dx, dy, sx, sy, 0, 0);
		}
		/// <summary>
		/// The ready list is a first-in, first-out queue, making this a breadth-first flood. A
		/// cell's first level is therefore its shortest distance plus one, since the start is level
		/// 1.
		/// </summary>
		private void findPath(int sx, int sy, Map m){
			readyPath(sx, sy, 1);
			while(ready.Count > 0){
				int[] arr = ready[0];
				ready.RemoveAt(0);
				findPathO(arr[0], arr[1], arr[2], m);
			}
		}
		public static bool isHighBlocked(int sx, int sy, Map level){
			return level.getTileId(sx, sy, cLayer) == 996;
		}
		public static bool isBlocked(int sx, int sy, Map level){
			return level.getTileId(sx, sy, cLayer) != 0;
		}
		// populates the steps
		private void findPathO(int sx, int sy, int level, Map m){
			// Nonzero means already visited or blocked, so duplicates queued by several neighbours
			// are dropped here.
			if(steps[sx, sy] != 0) return;
			if(isBlocked(sx, sy, m)){
				steps[sx, sy] = int.MaxValue;
			}else{
				steps[sx, sy] = level;
				// A tile k steps away has level k+1. With max 6, a tile 6 steps away (level 7) is
				// kept, but one 7 steps away (level 8) is marked int.MaxValue and not expanded.
				if(level > max + 1){
					steps[sx, sy] = int.MaxValue;
				}else{
					// The bounds are a fixed 0..19, whatever the map's size.
					if(sx > 0)
						readyPath(sx-1, sy, level+1);
					if(sx < 19)
						readyPath(sx+1, sy, level+1);
					if(sy > 0)
						readyPath(sx, sy-1, level+1);
					if(sy < 19)
						readyPath(sx, sy+1, level+1);
				}
			}
		}
		private int[] readyPath(int x, int y, int l){
			int[] arr = new int[3];
			arr[0] = x;
			arr[1] = y;
			arr[2] = l;
			ready.Add(arr);
			return arr;
		}
		
		// returns true if the move is possible
		public bool drawPath(World w, int dx, int dy){
			moves = new List<int[]>();
			w.console.drawSprite(sx * w.console.tile_s - w.xoffset, sy * w.console.tile_s - w.yoffset, 5, 5);
			return walk(w, dx, dy, sx, sy, 0, 0);
		}
		
		// populates the index map to drive to destination.
		private bool walk(World w, int sx, int sy, int dx, int dy, int tx, int ty){
			// i'm going from destination to start!
				int[] arr = new int[2];
				arr[0] = tx*-1;
				arr[1] = ty*-1;
				moves.Add(arr);
			if(steps[sx, sy] == 0) return false;
			else if(steps[sx, sy] == int.MaxValue) return false;
			else if(sx == dx && sy == dy){
				return true;
			}else{
				int bst = steps[sx, sy];
				
				// follow smaller level
				if(sx > 0 && steps[sx-1, sy] < bst){
					bst = steps[sx-1, sy];
				}
				if(sx < 19 && steps[sx+1, sy] < bst){
					bst = steps[sx+1, sy];
				}
				if(sy > 0 && steps[sx, sy-1] < bst){
					bst = steps[sx, sy-1];
				}
				if(sy < 19 && steps[sx, sy+1] < bst){
					bst = steps[sx, sy+1];
				}
					
				if(sx > 0 && steps[sx-1, sy] == bst){
					drawTile(w, sx, sy, tx, ty, -1, 0);
					return walk(w, sx - 1, sy, dx, dy, -1, 0);
				}else if(sx < 19 && steps[sx+1, sy] == bst){
					drawTile(w, sx, sy, tx, ty, 1, 0);
					return walk(w, sx + 1, sy, dx, dy, 1, 0);
				}else if(sy > 0 && steps[sx, sy-1] == bst){
					drawTile(w, sx, sy, tx, ty, 0, -1);
					return walk(w, sx, sy - 1, dx, dy, 0, -1);
				}else if(sy < 19 && steps[sx, sy+1] == bst){
					drawTile(w, sx, sy, tx, ty, 0, 1);
					return walk(w, sx, sy + 1, dx, dy, 0, 1);
				}else return false;
			}
		}
		// fxo from_x_offset
		public void drawTile(World w, int sx, int sy, int fxo, int fyo, int txo, int tyo){
			if(w == null) return;
			int c = 3;
			bool bxf, byf;
			bxf = byf = false;
			
			if(fxo == -1 && txo == -1)
				c = 0;
			else if(fxo == 1 && txo == 1)
				c = 0;
			else if(fyo == -1 && tyo == -1)
				c = 1;
			else if(fyo == 1 && tyo == 1)
				c = 1;
			else if(fyo == -1 && txo == 1){
				c = 4;
				byf = true;
			}else if(fyo == -1 && txo == -1){
				c = 4;
				byf = true;
				bxf = true;
			}else if(fyo == 1 && txo == 1){
				c = 4;
			}else if(fyo == 1 && txo == -1){
				c = 4;
				bxf = true;
			}else if(tyo == -1 && fxo == 1){
				c = 4;
				bxf = true;
			}else if(tyo == -1 && fxo == -1){
				c = 4;
			}else if(tyo == 1 && fxo == 1){
				c = 4;
				byf = true;
				bxf = true;
			}else if(tyo == 1 && fxo == -1){
				c = 4;
				byf = true;
			}else if(txo == 1){
				bxf = true;
			}else if(tyo == -1){
				c = 2;
				byf = true;
			}else if(tyo == 1){
				c = 2;
			}
			w.console.drawSprite(sx * w.console.tile_s - w.xoffset, sy * w.console.tile_s - w.yoffset, c, 5, bxf, byf);
		}
		
		/// <summary>
		/// Overlays each cell flagged in possibles and each reachable cell, meaning any level other
		/// than 0 or int.MaxValue.
		/// </summary>
		public void drawPossibleMoves(World w){
			for(int k = 0; k < 400; k ++){
				if(possibles[k%20, k/20] == 1){
					w.console.drawSprite(k%20 * w.console.tile_s - w.xoffset, k/20 * w.console.tile_s - w.yoffset, 2, 31);
				}
				if(steps[k%20, k/20] != 0 && steps[k%20, k/20] != int.MaxValue){
					w.console.drawSprite(k%20 * w.console.tile_s - w.xoffset, k/20 * w.console.tile_s - w.yoffset, 4, 31);
				}
			}
		}
		public void drawAttackField(World w){
			for(int k = 0; k < 400; k ++){
				if(possibles[k%20, k/20] == 1){
					w.console.drawSprite(k%20 * w.console.tile_s - w.xoffset, k/20 * w.console.tile_s - w.yoffset, 3, 6);
				}
			}
		}
	}
}
