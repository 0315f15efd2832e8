/*
 * Tank entity holding side, type, chips, speed, one status effect and per-turn flags. The
 * constructor sets stats and the sprite row by type. setDirection picks the sprite column from
 * side and facing. Tile coordinates txp and typ convert to a pixel centre through tileAlign on
 * 32-pixel tiles.
 */
using EntityEngine;
using TiledMax;

namespace TankGame
{
	public class Tank : Entity
	{
		/// <summary>
		/// These values index rows of effects; effect = -1 means no effect.
		/// </summary>
		public const int EFF_SLOW = 0; // Renders move = move/2
		public const int EFF_STUN = 1; // Can't move
		public const int EFF_BURN = 2; // Renders -1 chip per turn.
		public const int EFF_LOCK = 3; // Can't attack
		public const int EFF_RAGE = 4; // Must go all in.
		public const int EFF_SPIN = 5; // Can't set direction
		public const int EFF_RUSH = 6; // Can't change cards
		
		// tank effects
		public static string[,] effects = {{"Slow", "Special Effect! Tank movement is halved."}, {"Stun", "Special Effect! Tank can not move."}, {"Burn", "Special Effect! Tank loses a chip a turn."}, {"Lock", "Special Effect! Tank can not attack."}, {"Rage", "Special Effect! Tank must go all in."}, {"Spin", "Special Effect! Tank can not select orientation."}, {"Rush", "Special Effect! Tank can not change cards."}};
		
		/// <summary>
		/// spd is the step limit PathFinder uses for this tank.
		/// </summary>
		public int side, chips, spd;
		public int effect = -1;
		public int type;
		public bool moved, fired, turned;
		public int last_x, last_y;
		// where the cannon is facing. 0 is left, 1 is right, 2 is down, 3 is up.
		public int direction = 0;
		
		/// <summary>
		/// Clears the per-turn action flags.
		/// </summary>
		public void newTurn(){
			moved = false;
			fired = false;
			turned = false;
		}
		
		public void tileAlign(){
			// Centre of a 32-pixel tile; txp 3 gives x = 112.
			x = txp*32+16;
			y = typ*32+16;
		}
		
		/// <summary>
		/// Tile coordinates, advanced by DriveToBehaviour one step at a time.
		/// </summary>
		public int txp, typ;
		public const int TANK_TYPE_APC = 3;
		public const int TANK_TYPE_LIGHT = 1;
		public const int TANK_TYPE_HEAVY = 4;
		public const int TANK_TYPE_ROCKET = 2;
		public const int TANK_TYPE_MCV = 0;

		public const int LEFT = 0;
		public const int RIGHT = 1;
		public const int DOWN = 2;
		public const int UP = 3;
		
		public Tank (int side, int type) : base(32,32)
		{
			this.side = side;
			this.type = type;
			setDirection(RIGHT);
			this.addRenderer(new TankRenderer());
			// An unlisted type leaves chips and spd at 0.
			switch(type){
			case Tank.TANK_TYPE_APC:
				chips = 6;
				spd = 12;
				tiley = 3;
				break;
			case Tank.TANK_TYPE_LIGHT:
				chips = 12;
				spd = 6;
				tiley = 1;
				break;
			case Tank.TANK_TYPE_HEAVY:
				chips = 24;
				spd = 4;
				tiley = 4;
				break;
			case Tank.TANK_TYPE_ROCKET:
				chips = 12;
				spd = 6;
				tiley = 2;
				break;
			case Tank.TANK_TYPE_MCV:
				chips = 30;
				spd = 3;
				tiley = 0;
				break;
			}
		}
		
		public void setDirection(int d){
			direction = d;
			// Four columns per side, so side 1 facing UP (3) gives 7, and tilex % 4 recovers the
			// facing.
			tilex = (side*4)+d;
		}
		
	}
}
