/*
 * Runs one tank battle on a 20 by 20 grid as a UI view whose update is called once per frame. The
 * constructor loads the level map and places tanks from a map layer. Each update first advances
 * entities and any queued burn or recovery effects, then moves the selected tank of the active
 * side through select, move, orient and fire steps. Side 0 is driven by the gamepad and side 1 by
 * scoring heuristics. battleGrid is the shared record of which tank is in each cell, and
 * setTankPosition, killTank and endTurn keep it in step with the tanks list and the per-tank
 * flags. Attacks hand over to a CardView pushed on the UI stack; draw renders the map, overlays
 * and HUD through an eased camera.
 */
using System;
using System.Collections.Generic;
using EntityEngine;
using ConsoleEngine;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Graphics;
using TiledMax;
using UIEngine;
using Math = System.Math;

namespace TankGame
{
	/// <summary>
	/// Handles the game as a whole.  Structured as a UI component for now - though not entirely nessesary.
	/// </summary>
	public class GameView : UIComponent
	{
		/// <summary>
		/// Length of a pause in update calls. delay() loads it into countTo, and update then skips
		/// its turn logic for that many calls while entities keep animating.
		/// </summary>
		public const int countDownTime = 30;
		/// <summary>
		/// These are the camera offsets in pixels that draw aims for. focus, track, the orient step
		/// and draw itself set them, and draw eases ax and ay toward them.
		/// </summary>
		private int osx, osy; // Screen offset
		/// <summary>
		/// This is the path finder for the tank being moved. While it is non-null, draw shows the
		/// reachable cells and path, and it is set to null once a move is committed or cancelled.
		/// </summary>
		PathFinder pf;
		/// <summary>
		/// This keeps the player's last committed path finder, so cancelling in the orient step can
		/// restore the move range.
		/// </summary>
		PathFinder pflast;
		PathFinder enemyFieldOfAttack;
		/// <summary>
		/// This is the tank whose turn steps are in progress. Null means the active side still has
		/// to pick one, or the AI has not chosen yet.
		/// </summary>
		public Tank selected;
		/// <summary>
		/// This is set to the defending tank when an attack opens a CardView.
		/// </summary>
		public Tank otherTank;
		/// <summary>
		/// This is set when a DriveToBehaviour starts. While it is true, update returns before any
		/// turn logic, and draw hides the orientation and attack markers.
		/// </summary>
		public bool block;
		/// <summary>
		/// These are the camera offsets actually applied in draw. Each frame they move part of the
		/// way toward osx and osy.
		/// </summary>
		int ax, ay;
		public bool skirmish = false;
		public bool mcvBattle = false;

		/// <summary>
		/// This is the cell marked on map layer 3 with a tile id above 512. Defend missions use it
		/// to draw a marker and to spawn reinforcements.
		/// </summary>
		int spawn_x, spawn_y;

		/// <summary>
		/// This list holds every tank entity that is updated and drawn. killTank only queues
		/// removal in deadTanks, and update applies it after Entity.updateAll has run over this
		/// list.
		/// </summary>
		List<Entity> tanks = new List<Entity>();
		/// <summary>
		/// The grid is indexed [x, y] and holds at most one tank per cell. Loops over it walk i
		/// from 0 to 399 as x = i % 20 and y = i / 20, so i = 45 is cell (5, 2).
		/// </summary>
		public Tank[,] battleGrid = new Tank[20, 20];

		/// <summary>
		/// Holds how long each directional button has been held, 0-3 = Up,Dn,Lt,Rt
		/// </summary>
		int[] dcount = new int[4];
		/// <summary>
		/// This is the side whose turn it is. Side 0 reads the gamepad; any other value runs the AI
		/// branch, and endTurn keeps it at 0 or 1.
		/// </summary>
		public int activeSide = 0;
		/// <summary>
		/// This is a pause counter that update decrements once per call. Turn logic resumes once it
		/// has reached zero.
		/// </summary>
		public int countTo = 0;
		/// <summary>
		/// The AI works in two calls with a delay between them. The first call picks a cell and
		/// parks the cursor on it, and with this flag set the next call acts on w.cursor_x and
		/// w.cursor_y.
		/// </summary>
		private bool targetReady = false;

		/// <summary>
		/// These counters are raised by killTank for the side that lost a tank.
		/// </summary>
		public int playerDestroyed = 0;
		public int enemyDestroyed = 0;
		/// <summary>
		/// This counts full rounds; endTurn raises it each time side 1 finishes. Defend missions
		/// read it for the turns-left display and the win check.
		/// </summary>
		public int turnsTaken = 0;

		public int handsLost = 0;
		public int handsWon = 0;
		/// <summary>
		/// While this is above zero, update stops before the burn and recovery queues and before
		/// any input.
		/// </summary>
		public int hurtCount = 0;

		/// <summary>
		/// These drive the turn banner. turnSignPos rises by 0.02 per update and the banner hides
		/// once it passes 1, about 51 calls later.
		/// </summary>
		public bool showTurn = false;
		public float turnSignPos = 0.0f;

		/// <summary>
		/// Tutorial flags: false means the matching help box still has to be shown. Each is set
		/// true as its box is pushed, so it appears once, and only while this view is on top.
		/// </summary>
		public bool selectTank = true;
		public bool moveTank = true;
		public bool orientTank = true;
		public bool fireTank = true;

		/// <summary>
		/// This is cleared when the game-over view is pushed. It stops both a second push and any
		/// further turn logic.
		/// </summary>
		private bool notYetWon = true;

		/// <summary>
		/// Tanks killed this frame wait here, and update removes them from the tanks list after
		/// updating the list.
		/// </summary>
		List<Tank> deadTanks = new List<Tank>();
		/// <summary>
		/// These are effected tanks picked in endTurn. update handles one per delay: recovery
		/// clears the effect, and burning adds a HurtBehaviour and fire.
		/// </summary>
		List<Tank> recoverTanks = new List<Tank>();
		List<Tank> burnTanks = new List<Tank>();

		public GameView (World w, int level) : this(w, level, false)
		{

		}

		/// <summary>
		/// Only the first campaign level starts with all four tutorial flags false, so their help
		/// boxes are shown; skirmishes and later levels skip them.
		/// </summary>
		public GameView (World w, int level, bool skirmish)
		{
			// delay start for first mission...
			if (level == 0 && !skirmish) {
				selectTank = false;
				moveTank = false;
				orientTank = false;
				fireTank = false;
			}

			// This registers the view on the world, then loads the level map from a file named
			// after the level number.
			w.gv = this;
			w.levelNumber = level;
			w.level = Map.Open ("/Application/Resources/level_" + level + ".tmx");
			this.skirmish = skirmish;

			// Setup map objects
			if (!skirmish) {
				// This scans layer 3 of the map. A tile id of 0 is empty, an id above 512 marks
				// the spawn cell, and any other id places a tank with side tile % 32 / 4 and type
				// tile / 32. For example, tile 37 gives side 1 and type 1.
				for (int i = 0; i < 400; i++) {
					int tile = w.level.getTileId (i % 20, i / 20, 3);
					if (tile != 0) {
						if (tile > 512) {
							spawn_x = i % 20;
							spawn_y = i / 20;
						} else {
							setTankPosition (i % 20, i / 20, w, new Tank (tile % 32 / 4, tile / 32));
						}
					}
				}
			}

			// This puts the cursor and camera on the first side-0 tank that can still act, then
			// starts the turn banner.
			lookAtFaction (0, w);
			showTurnSign ();

			// MCV battles change the win and loss rules: losing your MCV loses, and destroying the
			// enemy's wins.
			mcvBattle = MapView.missions [w.levelNumber].missionType == MapView.MISSION_TYPE_MCV;
			// This picks one of four battle tracks from the level number.
			w.console.playBattleMusic (level % 4);
		}

		/// <summary>
		/// Enables a delay before other events can be called
		/// </summary>
		public void delay ()
		{
			// Entities keep updating during the pause, so queued effects and AI choices stay
			// visible before the next step.
			countTo = countDownTime;
		}

		/// <summary>
		/// Move the cursor on the world.  This could use a global holder for the cursor (on world)
		/// 
		/// Tis would allow us to put the cursor somewhere else programatically but still move it on screen
		/// </summary>
		/// <param name="w">World to work on.</param>
		private void cursor (World w)
		{
			// Down reads held buttons, so each direction auto-repeats. The first frame steps the
			// cursor and plays a sound, the next five frames are ignored, and then it steps every
			// frame until the button is released, which resets the count. At a grid edge the count
			// keeps rising but the cursor stays within 0 to 19.
			bool cup = Input2.GamePad0.Up.Down;
			bool cdown = Input2.GamePad0.Down.Down;
			bool cleft = Input2.GamePad0.Left.Down;
			bool cright = Input2.GamePad0.Right.Down;
			int dspeed = 5;
			if (cup && w.cursor_y > 0 && (dcount [0] == 0 || dcount [0] > dspeed)) {
				w.cursor_y--;
				dcount [0]++;
				if (dcount [0] == 1)
					w.console.sad ();
			} else {
				dcount [0]++;
				if (!cup) {
					dcount [0] = 0;
				}
			}
			if (cdown && w.cursor_y < 19 && (dcount [1] == 0 || dcount [1] > dspeed)) {
				w.cursor_y++;
				dcount [1]++;
				if (dcount [1] == 1)
					w.console.sad ();
			} else {
				dcount [1]++;
				if (!cdown) {
					dcount [1] = 0;
				}
			}
			if (cleft && w.cursor_x > 0 && (dcount [2] == 0 || dcount [2] > dspeed)) {
				w.cursor_x--;
				dcount [2]++;
				if (dcount [2] == 1)
					w.console.sad ();
			} else {
				dcount [2]++;
				if (!cleft) {
					dcount [2] = 0;
				}
			}
			if (cright && w.cursor_x < 19 && (dcount [3] == 0 || dcount [3] > dspeed)) {
				w.cursor_x++;
				dcount [3]++;
				if (dcount [3] == 1)
					w.console.sad ();
			} else {
				dcount [3]++;
				if (!cright) {
					dcount [3] = 0;
				}
			}
		}

		/// <summary>
		/// This restarts the banner animation from its start position.
		/// </summary>
		public void showTurnSign ()
		{
			showTurn = true;
			turnSignPos = 0.0f;
		}

		/// <summary>
		/// Steps run in this order: banner, entities, deferred removals, then several early exits
		/// (pause, AI waiting for effects, game over, driving, hurt), the effect queues, input and
		/// AI, and finally the end-of-turn check. Every path returns true.
		/// </summary>
		public override bool update (World w)
		{
			// Update turn sign position...
			if (showTurn) {
				turnSignPos += 0.02f;
				if (turnSignPos > 1.0f)
					showTurn = false;

			}

			// Effect entities created during this update are collected in toBeAddedToInert and
			// joined to w.inert only afterward.
			Entity.updateAll (w.inert, w);
			w.inert.AddRange (w.toBeAddedToInert);
			w.toBeAddedToInert.Clear ();
			Entity.updateAll (tanks, w);

			// Removal is applied here, after Entity.updateAll has finished with the tanks list.
			foreach (Tank t in deadTanks) {
				tanks.Remove (t);
			}
			deadTanks.Clear ();

			// Check if anything should be bounced...
			if (countTo-- > 0)
				return true;

			// if enemy turn wait for inert to go...
			if (activeSide == 1 && w.inert.Count > 0)
				return true;
			// Once the game-over view is up, the battle no longer reacts to input or runs the AI.
			if (!notYetWon)
				return true;
			if (block)
				return true;
			// Queued effects are handled one at a time, each followed by a delay. Burns come
			// before recoveries, and neither starts while a hurt animation is counted in
			// hurtCount.
			if (hurtCount > 0) {
				return true;
			} else if (burnTanks.Count != 0) {
				// Attack burning tanks...
				focus (burnTanks [0].txp, burnTanks [0].typ, w);
				burnTanks [0].addBehaviour (new HurtBehaviour (1, w));
				for (int i = 0; i < 6; i++)
					w.fire ((int)burnTanks [0].x, (int)burnTanks [0].y, w.toBeAddedToInert);
				w.console.play (ConsoleCore.S_EXPLODE);
				w.console.happy ();
				burnTanks.RemoveAt (0);
				delay ();
				return true;
			} else if (recoverTanks.Count != 0) {
				// Recover tanks...
				focus (recoverTanks [0].txp, recoverTanks [0].typ, w);
				// An effect of -1 means no effect. endTurn skips such tanks when choosing tanks to
				// recover.
				recoverTanks [0].effect = -1;
				w.words (recoverTanks [0].x, recoverTanks [0].y, "Recover", w.inert);
				recoverTanks.RemoveAt (0);
				w.console.play (ConsoleCore.S_TONE_GOOD);
				delay ();
				return true;
			}

			// The c flags read held buttons for cursor auto-repeat. The m flags, cross and circle
			// read single presses, so one press is one action.
			bool cup, cdown, cleft, cright, mup, mdown, mleft, mright, cross, circle;
			cup = Input2.GamePad0.Up.Down;
			cdown = Input2.GamePad0.Down.Down;
			cleft = Input2.GamePad0.Left.Down;
			cright = Input2.GamePad0.Right.Down;
			mup = Input2.GamePad0.Up.Press;
			mdown = Input2.GamePad0.Down.Press;
			mleft = Input2.GamePad0.Left.Press;
			mright = Input2.GamePad0.Right.Press;
			cross = Input2.GamePad0.Cross.Press;
			circle = Input2.GamePad0.Circle.Press;

			// This check runs every frame, but notYetWon ensures the game-over view is pushed only
			// once.
			if (isGameWon (w) || isGameLost (w)) {
				if (notYetWon) {
					w.inert.Clear ();
					notYetWon = false;
					UIContainer.getContainer ().push (new GameOverView (this, w));
				}
			}

			// Every 20 frames, each tank with fewer than 4 chips gives off slow smoke.
			if (w.frames % 20 == 0) {
				for (int i = 0; i < 400; i++) {
					if (battleGrid [i % 20, i / 20] != null && battleGrid [i % 20, i / 20].chips < 4) {
						w.smokeSlow ((int)battleGrid [i % 20, i / 20].x - 8, (int)battleGrid [i % 20, i / 20].y - 8, w.inert);
					}
				}
			}

			// Start opens the pause view and skips the rest of this frame.
			if (Input2.GamePad0.Start.Press) {
				UIContainer.getContainer ().push (new PauseView (this, w));
				return true;
			}

			// Selection step: there is no current tank.
			if (selected == null) {
				if (activeSide == 0) {

					if (!selectTank && UIContainer.getContainer().isOnTop(this)) {
						selectTank = true;
						UIContainer.getContainer().push(new TextBox("First use the Directional Buttons to select a tank then press the X Button.\n With a tank selected you can cancel your selection with the O Button.", "Command", true, w));
					}

					// Circle jumps to the first side-0 tank, in grid scan order, that has not both
					// moved and fired.
					if (circle) {
						Tank t = getFirstActiveMemberOfFaction (0);
						if (t != null) {
							focus (t.txp, t.typ, w);
						}
					}
					cursor (w);
					// Cross picks a tank only if it belongs to the active side. An unmoved tank
					// gets a path finder for its move range, and a tank that has already moved and
					// fired is dropped at once.
					if (cross) {
						focus (w.cursor_x, w.cursor_y, w);
						Console.WriteLine ("Going to try to select a tank...");
						if (battleGrid [w.cursor_x, w.cursor_y] != null && battleGrid [w.cursor_x, w.cursor_y].side == activeSide) {
							Console.WriteLine ("Selected a tank of the correct side...");
							selected = battleGrid [w.cursor_x, w.cursor_y];
							if (!selected.moved) {
								pf = new PathFinder (w.level, selected, battleGrid);
								w.console.play (ConsoleCore.S_TONE_GOOD);
							}
							if (selected.moved && selected.fired)
								selected = null;
						}
					}

				} else {
					// The AI takes the first side-1 tank that can still act and ends the turn when
					// none is left. The move is chosen on a later call, after the delay.
					selected = getFirstActiveMemberOfFaction (1);
					if (selected == null) {
						endTurn (w);
						return true;
					}
					focus (selected.txp, selected.typ, w);
					pf = new PathFinder (w.level, selected, battleGrid);
					targetReady = false;
					w.console.play (ConsoleCore.S_TONE_GOOD);
					delay ();
				}
			} else if (selected != null) {
				if (activeSide == 0) {
					// Move step: this branch runs until a move is committed.
					if (!selected.moved) {

						if (!moveTank && UIContainer.getContainer().isOnTop(this)) {
							moveTank = true;
							UIContainer.getContainer().push(new TextBox("Use the Directional Buttons to select where you want the tank to move.\nEach tank has it's own movement range.\nPress the X Button to move the tank.\nIf you are not happy with the movement press the O Button to return and move again.", "Command", true, w));
						}

						cursor (w);
						if (cross) {
							// The destination must be empty or the tank's own cell, which lets the
							// tank stay put, and it must be reachable by the path finder.
							if ((battleGrid [w.cursor_x, w.cursor_y] == null || battleGrid [w.cursor_x, w.cursor_y] == selected) && pf.pathIsPossible (w.cursor_x, w.cursor_y)) {
								// The move plays out as a behaviour. block holds off further input
								// until it finishes, and pflast keeps the move range in case the
								// move is undone.
								selected.addBehaviour (new DriveToBehaviour (pf, w.cursor_x, w.cursor_y, this));
								block = true;
								pflast = pf;
								pf = null;
								selected.moved = true;
							}
							// This returns after any cross press, valid or not, so the same press
							// cannot also act in a later step this frame.
							return true;
						} else if (circle) {
							w.console.play (ConsoleCore.S_TONE_BAD);
							pf = null;
							selected = null;
							return true;
						}
					}
					// Orient step: a direction press turns the tank, while pressing the direction
					// it already faces scrolls the camera one 32-pixel tile that way. The offsets
					// are then kept within the 640-pixel map, and draw still pulls them back to
					// keep the cursor tile in view.
					if (selected.moved && !selected.turned) {

						if (!orientTank && UIContainer.getContainer().isOnTop(this)) {
							orientTank = true;
							UIContainer.getContainer().push(new TextBox("Use the Directional Buttons to select where you want the tank to face and press the X Button.\nOrientation is important as your enemy will pay smaller blind when attacking from the side or front.\nTry to face the enemy where possible.", "Command", true, w));
						}

						if (mup && selected.direction == Tank.UP)
							osy -= 32;
						else if (mdown && selected.direction == Tank.DOWN)
							osy += 32;
						else if (mleft && selected.direction == Tank.LEFT)
							osx -= 32;
						else if (mright && selected.direction == Tank.RIGHT)
							osx += 32;
						else if (mup)
							selected.setDirection (Tank.UP);
						else if (mdown)
							selected.setDirection (Tank.DOWN);
						else if (mleft)
							selected.setDirection (Tank.LEFT);
						else if (mright)
							selected.setDirection (Tank.RIGHT);
						if (mup || mdown || mleft || mright)
							w.console.happy ();
						if (osy < 0)
							osy = 0;
						if (osy > 640 - w.console.height)
							osy = 640 - w.console.height;
						if (osx < 0)
							osx = 0;
						if (osx > 640 - w.console.width)
							osx = 640 - w.console.width;
						if (cross) {
							w.console.play (ConsoleCore.S_TONE_GOOD);
							selected.turned = true;
							return true;
						} else if (circle) {
							w.console.play (ConsoleCore.S_TONE_BAD);
							// Undoing a move restores last_x and last_y and the saved PathFinder.
							// This is refused for a stunned tank, because endTurn keeps such tanks
							// as already moved.
							if (selected.effect != Tank.EFF_STUN) {
								selected.moved = false;
								pf = pflast;
								setTankPosition (selected.last_x, selected.last_y, w, selected);
							}
							return true;
						}
					}
					// A tank that has done all three steps is released.
					if (selected.moved && selected.turned && selected.fired) {
						selected = null;
						return true;
					}
					// Fire step: cross on a valid target starts an attack, and circle ends this
					// tank's turn without firing.
					if (selected.moved && selected.turned && !selected.fired) {

						if (!fireTank && UIContainer.getContainer().isOnTop(this)) {
							fireTank = true;
							UIContainer.getContainer().push(new TextBox("Use the Directional Buttons to select a target and press the X Button.\nYou can only attack tanks that you can see.\nVisible tanks will be marked with an Eye icon.\nIf you can see no tanks or wish not to engage the enemy, press the O Button to finish your move.\nWhen you wish to finish a turn without moving all your tanks press the Start Button to bring up the menu and select 'End Turn'.\nGood Luck!", "Command", true, w));
						}

						cursor (w);
						// A valid target is within canAttack range of the tank's cell, occupied,
						// not the tank itself, and on the other side.
						if (cross && PathFinder.canAttack (selected.txp, selected.typ, w.cursor_x, w.cursor_y, w.level) && battleGrid [w.cursor_x, w.cursor_y] != null && battleGrid [w.cursor_x, w.cursor_y] != selected && battleGrid [w.cursor_x, w.cursor_y].side != selected.side) {
							w.console.play (ConsoleCore.S_TONE_GOOD);
							focus (w.cursor_x, w.cursor_y, w);
							otherTank = battleGrid [w.cursor_x, w.cursor_y];
							int myChips = 0;
							int opponentMaxChips = 2;
							int rx = selected.txp - otherTank.txp;
							int ry = selected.typ - otherTank.typ;
							// The offset runs from the target to the attacker and is judged
							// against the target's facing. For example, an attacker two cells
							// below a target facing UP gets rx = 0 and ry = 2, so it falls in the
							// rear cone and the minimum bet is 0.
							myChips = getMinBet (rx, ry, otherTank.direction);
							// The attacker's bet is the facing-based minimum, capped by the chips
							// it holds. The defender may match up to 2. Rage on either
							// side lifts that side's cap to all its chips.
							if (myChips > selected.chips)
								myChips = selected.chips;
							if (opponentMaxChips > otherTank.chips)
								opponentMaxChips = otherTank.chips;
							if (otherTank.effect == Tank.EFF_RAGE)
								opponentMaxChips = otherTank.chips;
							if (selected.effect == Tank.EFF_RAGE)
								myChips = selected.chips;
							// fired is set before the CardView is pushed, so returning to this
							// view does not start the attack again.
							selected.fired = true;
							UIContainer.getContainer ().push (new CardView (this, myChips, selected.chips, opponentMaxChips, otherTank.chips, true));
							return true;
						} else if (circle) {
							// Skipping fire marks the tank as fired and releases it.
							w.console.play (ConsoleCore.S_TONE_BAD);
							selected.fired = true;
							selected = null;
							return true;
						}
					}
				} else {

					// AI move: the first call scores every cell and parks the cursor on the best
					// one, and the call after the delay drives there.
					if (!selected.moved) {
						// No pflast is kept here, because the AI never undoes a move.
						if (targetReady) {
							selected.addBehaviour (new DriveToBehaviour (pf, w.cursor_x, w.cursor_y, this));
							block = true;
							pf = null;
							selected.moved = true;
							targetReady = false;
							return true;
						}

						// Generate a map of where the AI thinks is best to go to
						int[] possibilities = new int[400];
						// Every reachable cell starts at 8000, and unreachable cells stay at 0.
						// For each enemy, a path finder from that enemy's cell gives step counts;
						// an MCV adds steps / 5 to move away, and other types subtract it to close
						// in. For example, a reachable cell 10 steps from one enemy scores 7998
						// for a non-MCV.
						for (int i = 0; i < 400; i++) {
							if (pf.pathIsPossible (i % 20, i / 20)) {
								possibilities [i] = 8000;
							}
							if (battleGrid [i % 20, i / 20] != null && battleGrid [i % 20, i / 20].side != activeSide) {
								// Calculate false path to this spot to try find the path length
								Tank to = battleGrid [i % 20, i / 20];
								PathFinder other = new PathFinder (w.level, to, battleGrid, true);
								for (int j = 0; j < 400; j++) { // j is the potential move
									if (pf.pathIsPossible (j % 20, j / 20)) {
										if (selected.type == Tank.TANK_TYPE_MCV) {
											possibilities [j] += other.steps [j % 20, j / 20] / 5;
										} else {
											possibilities [j] -= other.steps [j % 20, j / 20] / 5;
										}
									}
								}
							}
						}
						for (int i = 0; i < 400; i++) {

							// Refine possibilities based on placement and other attributes...
							if (pf.pathIsPossible (i % 20, i / 20)) {
								// The active profile's placement ability is added to every
								// reachable cell.
								possibilities [i] += PlayerProfile.getActiveProfile ().getPlacementAbility ();
								int attackable = 0;
								for (int j = 0; j < 400; j++) { // j is the potential opponent
									if (battleGrid [j % 20, j / 20] != null && battleGrid [j % 20, j / 20].side != activeSide) {
										Tank to = battleGrid [j % 20, j / 20];
										// Test if can attack from here
										if (PathFinder.canAttack (i % 20, i / 20, j % 20, j / 20, w.level)) {
											// For each enemy attackable from the candidate cell,
											// the score gains 10 if that enemy has fewer chips. It
											// also gains (2 - bet) * 5, which is 10 for a rear
											// attack, 5 for a side attack and 0 for a front
											// attack.
											attackable++;
											// Test if attacking this is worth it... since they cannot stop us

											if (to.chips < selected.chips)
												possibilities [i] += 10;

											// Test what we would win, make sure that positive outcomes are encouraged
											int myChips = 0;
											int rx = i % 20 - to.txp;
											int ry = i / 20 - to.typ;
											myChips = getMinBet (rx, ry, to.direction);
											possibilities [i] += (2 - myChips) * 5; // Less round possibilities...
										}
									}
								}
								// Cells that can hit exactly one enemy gain 1. Otherwise the score
								// loses one point per attackable enemy, so three enemies cost 3
								// and none costs nothing.
								if (attackable == 1)
									possibilities [i] += 1; // Try keep the player away...
								else
									possibilities [i] -= attackable;
							}
						}

						// Find best move

						int bestpos = 0;
						int bestval = 0; // there is always the possibility that we stay still.
						for (int i = 0; i < 400; i++) {
							// A cell that ties the current best replaces it with a 1 in 10 chance,
							// which varies the choice among equally scored cells.
							if (possibilities [i] > bestval || (possibilities [i] == bestval && w.r.Next (10) == 0)) {
								bestpos = i;
								bestval = possibilities [i];
							}
						}

						// The chosen cell is stored as the cursor position, which the next call
						// reads once targetReady is set.
						focus (bestpos % 20, bestpos / 20, w);
						delay ();
						w.console.play (ConsoleCore.S_TONE_GOOD);
						targetReady = true;
						return true;
					} else if (selected.moved && !selected.turned) {
						// check where to turn
						int[] dirs = new int[4];
						for (int i = 0; i < 4; i++) {
							for (int j = 0; j < 400; j++) {
								if (battleGrid [j % 20, j / 20] != null && battleGrid [j % 20, j / 20].side == 0
								    && PathFinder.canAttack (selected.txp, selected.typ, j % 20, j / 20, w.level)) {
									int addedValue = 0;
									otherTank = battleGrid [j % 20, j / 20];
									// try using blind again to find which one...
									int rx = otherTank.txp - selected.txp;
									int ry = otherTank.typ - selected.typ;
									addedValue = getMinBet (rx, ry, i);
									dirs [i] += addedValue;
								}
							}
						}
						int bestdir = 0;
						int bestval = 0;
						for (int i = 0; i < 4; i++) {
							// Ties replace the best with a 1 in 2 chance as the loop reaches them.
							if (dirs [i] > bestval || (dirs [i] == bestval && w.r.Next (2) == 0)) {
								bestdir = i;
								bestval = dirs [i];
							}
						}
						selected.setDirection (bestdir);
						selected.turned = true;
						delay ();
						w.console.play (ConsoleCore.S_TONE_GOOD);
						return true;
					} else if (selected.moved && selected.turned) {
						if (selected.fired) {
							selected = null;
							return true;
						}

						// Find an enemey to shoot...
						// Generate a list of points we can attack from here...
						if (targetReady) {
							// The roles mirror the player attack with the sides swapped. The
							// CardView gets the player's tank and chips first, capped at 2 unless
							// it has rage, then the AI's facing-based bet, and false for the final
							// argument.
							otherTank = battleGrid [w.cursor_x, w.cursor_y];
							int myChips = 2;
							int opponentMaxChips = 0;
							int rx = selected.txp - otherTank.txp;
							int ry = selected.typ - otherTank.typ;
							opponentMaxChips = getMinBet (rx, ry, otherTank.direction);
							if (myChips > otherTank.chips)
								myChips = otherTank.chips;
							if (opponentMaxChips > selected.chips)
								opponentMaxChips = selected.chips;
							if (otherTank.effect == Tank.EFF_RAGE)
								myChips = otherTank.chips;
							if (selected.effect == Tank.EFF_RAGE)
								opponentMaxChips = selected.chips;
							focus (w.cursor_x, w.cursor_y, w);
							w.console.play (ConsoleCore.S_TONE_GOOD);
							UIContainer.getContainer ().push (new CardView (this, myChips, otherTank.chips, opponentMaxChips, selected.chips, false));
							selected.fired = true;
							return true;
						}
						// check where to turn
						bool valueLargerThanZero = false;
						// Each enemy in range scores 10 if it has fewer chips than this tank, plus
						// (3 - bet) * 5, which is 15, 10 or 5. Every target in range therefore
						// scores above zero.
						int[] enemyscore = new int[400];

						for (int i = 0; i < 400; i++) {
							if (battleGrid [i % 20, i / 20] != null && battleGrid [i % 20, i / 20].side != activeSide
							    && PathFinder.canAttack (selected.txp, selected.typ, i % 20, i / 20, w.level)) {
								Tank to = battleGrid [i % 20, i / 20];


								// Calculate whether we win....
								if (to.chips < selected.chips)
									enemyscore [i] += 10;

								// Test what we would win, make sure that positive outcomes are encouraged
								int myChips = 0;
								int rx = selected.txp - to.txp;
								int ry = selected.typ - to.typ;
								myChips = getMinBet (rx, ry, to.direction);
								enemyscore [i] += (3 - myChips) * 5; // Less round possibilities...
								valueLargerThanZero = true;
							}
						}
						// With no target in range, the tank finishes its turn without firing.
						if (!valueLargerThanZero) {
							selected.fired = true;
							selected = null;
						} else {
							// Find the enemey that is easiest to attack...
							int bestpos = 0;
							int bestval = 0;
							for (int i = 0; i < 400; i++) {
								// The strict comparison keeps the first highest-scoring target in
								// grid scan order.
								if (enemyscore [i] > bestval) {
									bestpos = i;
									bestval = enemyscore [i];
								}
							}

							focus (bestpos % 20, bestpos / 20, w);
							delay ();
							w.console.play (ConsoleCore.S_TONE_BAD);
							targetReady = true;
						}
					}
				}
			}
			// This is reached only by paths that did not return early. It ends the turn once no
			// tank of the active side is left that has not both moved and fired.
			if (!isActiveMembersOfFaction (activeSide)) {
				tickerQueue ("All units have moved.", w);
				endTurn (w);
			}

			return true;
		}

		/*
		 * This is the function that ultimatly is used to calculate 'weaknesses'
		 */
		private int getMinBet (int rx, int ry, int direction)
		{
			// Scores how exposed a target facing `direction` is to an attacker offset by (rx, ry).
			// It returns 2 inside the cone the target faces, 0 inside the opposite cone and 1 at
			// the sides. Exact diagonals (|rx| == |ry|) fail the strict comparisons, so they score
			// 1. For example, UP with rx = 0 and ry = -2 passes the first test and
			// returns 2. An unrecognised direction returns 0.
			switch (direction) {
			case Tank.UP:
				if (ry < 0 && rx > ry && rx < Math.Abs (ry))
					return 2;
				else if (ry > 0 && rx > -ry && rx < ry)
					return 0;
				else
					return 1;
			// DOWN uses the UP tests with the results 2 and 0 swapped.
			case Tank.DOWN:
				if (ry < 0 && rx > ry && rx < Math.Abs (ry))
					return 0;
				else if (ry > 0 && rx > -ry && rx < ry)
					return 2;
				else
					return 1;
			// LEFT and RIGHT repeat the UP and DOWN tests with the x and y offsets exchanged.
			case Tank.LEFT:
				if (rx < 0 && ry > rx && ry < Math.Abs (rx))
					return 2;
				else if (rx > 0 && ry > -rx && ry < rx)
					return 0;
				else
					return 1;
			case Tank.RIGHT:
				if (rx < 0 && ry > rx && ry < Math.Abs (rx))
					return 0;
				else if (rx > 0 && ry > -rx && ry < rx)
					return 2;
				else
					return 1;
			}
			return 0;
		}

		/// <summary>
		/// This centres the camera on the middle of tile (x, y), at x * 32 + 16, and keeps it
		/// within 0 to 640 minus the screen size. A tile near the map edge clamps, so x = 0 gives
		/// offset 0.
		/// </summary>
		public void focus (int x,int y, World w)
		{
			w.cursor_x = x;
			w.cursor_y = y;
			osx = Math.Max (Math.Min (x * 32 + 16 - w.console.width / 2, 640 - w.console.width), 0);
			osy = Math.Max (Math.Min (y * 32 + 16 - w.console.height / 2, 640 - w.console.height), 0);

		}

		/// <summary>
		/// This is like focus, but takes a pixel position instead of a tile.
		/// </summary>
		public void track (int x, int y, World w)
		{
			osx = Math.Max (Math.Min (x - w.console.width / 2, 640 - w.console.width), 0);
			osy = Math.Max (Math.Min (y - w.console.height / 2, 640 - w.console.height), 0);
		}

		/// <summary>
		/// Draw order: background, eased camera, map layers, cursor and range overlays, blind
		/// shading, tanks, markers, effects, then screen-space HUD and banner.
		/// </summary>
		public override void draw (World w)
		{
			w.console.resetTranslation ();

			// Draw dimmed screen if not top ui..
			if (UIContainer.getContainer ().isOnTop (this)) {
				// The background sprite depends on whether this view is on top of the UI stack.
				w.console.drawSprite (0, 0, w.console.width, w.console.height, 0, 31, false, false);
			} else {
				w.console.drawSprite (0, 0, w.console.width, w.console.height, 0, 30, false, false);
			}

			// This pulls the target offsets so the whole cursor tile stays on screen. It overrides
			// any scroll from the orient step that would push the cursor out of view.
			if ((w.cursor_x + 1) * 32 - w.console.width > osx) {
				osx = (w.cursor_x + 1) * 32 - w.console.width;
			} else if (w.cursor_x * 32 < osx) {
				osx = w.cursor_x * 32;
			}
			if ((w.cursor_y + 1) * 32 - w.console.height > osy) {
				osy = (w.cursor_y + 1) * 32 - w.console.height;
			} else if (w.cursor_y * 32 < osy) {
				osy = w.cursor_y * 32;
			}

			// Ease between these points..
			if (ax < osx)
				ax += Math.Max (Math.Max (1, (int)((osx - ax) / 10.0f * 3)), (osx - ax) / 10);
			else if (ax > osx)
				ax -= Math.Max (Math.Max (1, (int)((ax - osx) / 10.0f * 3)), (ax - osx) / 10);

			// Easing moves by the larger of 1 pixel and 30 percent of the remaining gap. A gap of
			// 100 closes by 30, then by 21, and so on, and the last few pixels close one at a
			// time.
			if (ay < osy)
				ay += Math.Max (Math.Max (1, (int)((osy - ay) / 10.0f * 3)), (osy - ay) / 10);
			else if (ay > osy)
				ay -= Math.Max (Math.Max (1, (int)((ay - osy) / 10.0f * 3)), (ay - osy) / 10);
			w.console.translate (-ax, -ay);

			// Only map layers 0 and 1 are drawn. Layers 2, 3 and 4 are read as obstacle, placement
			// and deploy data.
			w.level.rawdraw (0, 0, 0, w.console, 0, 0, 20, 20);
			w.level.rawdraw (0, 0, 1, w.console, 0, 0, 20, 20);
			// draw tank orientation brakets
			if (selected != null && selected.moved && !selected.turned && !block) {
				// After moving, a bracket is drawn one tile ahead in the facing being chosen.
				if (selected.direction == Tank.UP)
					w.console.drawSprite (w.cursor_x * 32, (w.cursor_y - 1) * 32, 5, 31);
				if (selected.direction == Tank.DOWN)
					w.console.drawSprite (w.cursor_x * 32, (w.cursor_y + 1) * 32, 5, 31);
				if (selected.direction == Tank.LEFT)
					w.console.drawSprite ((w.cursor_x - 1) * 32, w.cursor_y * 32, 5, 31);
				if (selected.direction == Tank.RIGHT)
					w.console.drawSprite ((w.cursor_x + 1) * 32, w.cursor_y * 32, 5, 31);
			}
			// During a move, this shows the range, plus the path to the cursor when that cell is
			// reachable.
			if (pf != null) {
				pf.drawPossibleMoves (w);
				if (pf.pathIsPossible (w.cursor_x, w.cursor_y))
					pf.drawPath (w, w.cursor_x, w.cursor_y);
				else
					w.console.drawSprite (w.cursor_x * 32, w.cursor_y * 32, 1, 31);
			} else {
				// Once the tank has moved and turned, rocket tanks mark the four cells two tiles
				// away, and heavy tanks mark the four adjacent cells.
				if (selected != null && selected.moved && selected.turned && !block) {
					// pull back the team symbol a bit
					w.console.drawSprite (w.cursor_x * 32, w.cursor_y * 32, 5, 31);
					if (selected.type == Tank.TANK_TYPE_ROCKET) {
						w.console.drawSprite ((w.cursor_x - 2) * 32, w.cursor_y * 32, 5, 30);
						w.console.drawSprite ((w.cursor_x + 2) * 32, w.cursor_y * 32, 5, 30);
						w.console.drawSprite (w.cursor_x * 32, (w.cursor_y - 2) * 32, 5, 30);
						w.console.drawSprite (w.cursor_x * 32, (w.cursor_y + 2) * 32, 5, 30);
					}
					if (selected.type == Tank.TANK_TYPE_HEAVY) {
						w.console.drawSprite ((w.cursor_x - 1) * 32, w.cursor_y * 32, 5, 30);
						w.console.drawSprite ((w.cursor_x + 1) * 32, w.cursor_y * 32, 5, 30);
						w.console.drawSprite (w.cursor_x * 32, (w.cursor_y - 1) * 32, 5, 30);
						w.console.drawSprite (w.cursor_x * 32, (w.cursor_y + 1) * 32, 5, 30);
					}
				} else
					w.console.drawSprite (w.cursor_x * 32, w.cursor_y * 32, 1, 31);
			}

			// draw blind if we are willing to attack them...
			bool drawBlind = selected != null &&
			                 battleGrid [w.cursor_x, w.cursor_y] != null &&
			                 !(battleGrid [w.cursor_x, w.cursor_y].side == activeSide);
			// When a tank is selected and the cursor is on a tank not of the active side, every
			// cell without an obstacle is shaded by the bet an attacker standing there would owe.
			// Rear cells (0) and front cells (2) get sprites; side cells (1) stay plain.
			if (drawBlind) {

				for (int i = 0; i < 400; i++) {
					if (w.level.getTileId (i % 20, i / 20, 2) == 0) {
						int rx = i % 20 - battleGrid [w.cursor_x, w.cursor_y].txp;
						int ry = i / 20 - battleGrid [w.cursor_x, w.cursor_y].typ;
						int blind = getMinBet (rx, ry, battleGrid [w.cursor_x, w.cursor_y].direction);
						if (blind == 0)
							w.console.drawSprite (i % 20 * 32, i / 20 * 32, 4, 31);
						if (blind == 2)
							w.console.drawSprite (i % 20 * 32, i / 20 * 32, 3, 31);
					}
				}
			}

			// In defend missions, this marks the reinforcement spawn cell.
			if (!skirmish && MapView.missions [w.levelNumber].missionType == MapView.MISSION_TYPE_DEFEND)
				w.console.drawSprite (spawn_x * 32, spawn_y * 32, 4, 30);

			// Tanks are drawn after the overlays, so they appear on top of them.
			Entity.drawAll (tanks, w);

			if (drawBlind) {
				// The marker bobs through 7 positions, changing every 2 frames.
				w.console.drawSprite (w.cursor_x * 32, w.cursor_y * 32 - 14 + w.frames / 2 % 7, 6, 31);
			}
			// draw attackable units...
			int numTargets = 0;
			// This counts and marks enemies within the selected tank's attack range, for the
			// target count plate.
			for (int i = 0; i < 400; i++) {
				if (selected != null) {
					if (PathFinder.canAttack (selected.txp, selected.typ, i % 20, i / 20, w.level)) {
						if (battleGrid [i % 20, i / 20] != null && battleGrid [i % 20, i / 20].side != activeSide) {
							w.console.drawSprite (i % 20 * 32, i / 20 * 32, 2, 31);
							numTargets++;
						}
					}
				}
				if (Input2.GamePad0.Square.Down) { // always draw the team chips...
					if (battleGrid [i % 20, i / 20] != null) {
						w.drawChipPool (battleGrid [i % 20, i / 20].side == 1, true, false, battleGrid [i % 20, i / 20].chips, i % 20 * 32 + 16, i / 20 * 32 - 32);
					}
				}
			}

			// Effect entities are drawn over the tanks.
			Entity.drawAll (w.inert, w);
			// The vertical translation is read before the reset, so the cursor's screen position
			// is cursor_y * 32 + trans. When that is under 96 pixels, the info plate moves to the
			// bottom of the screen.
			int trans = w.console.getTranslateY ();
			w.console.resetTranslation ();
			if (UIContainer.getContainer ().isOnTop (this)) {
				// The plural suffix is dropped only when there is exactly one target.
				string targetstr = "s";
				if (numTargets == 1)
					targetstr = "";
				
				if (selected != null) {
					if (w.cursor_y * 32 + trans < 96) {
						w.plates.rawdraw (16, -16, 33, w.console, 0, 7, 20, 9);
						string target = numTargets + " Target" + targetstr;
						w.drawString ((w.console.width - w.measureString (target)) / 2 - 64 - 16, w.console.height - 26, target);
					} else {
						w.plates.rawdraw (16, 0, 32, w.console, 0, 0, 20, 2);
						string target = numTargets + " Target" + targetstr;
						w.drawString ((w.console.width - w.measureString (target)) / 2 - 64 - 16, 6, target);
					}

				} else if (!skirmish && MapView.missions [w.levelNumber].missionType == MapView.MISSION_TYPE_DEFEND) {
					if (w.cursor_y * 32 + trans < 96) {
						w.plates.rawdraw (16, -16, 33, w.console, 0, 7, 20, 9);
						// This shows rounds left out of 5, which matches the defend-mission win
						// once turnsTaken passes 4.
						string turnsLeft = (5 - turnsTaken) + " Turns Left";
						w.drawString ((w.console.width - w.measureString (turnsLeft)) / 2 - 64 - 16, w.console.height - 26, turnsLeft);
					} else {
						w.plates.rawdraw (16, 0, 32, w.console, 0, 0, 20, 2);
						string turnsLeft = (5 - turnsTaken) + " Turns Left";
						w.drawString ((w.console.width - w.measureString (turnsLeft)) / 2 - 64 - 16, 6, turnsLeft);
					}
				}
			}

			// A visual to indicate turn...
			if (showTurn) {
				// sin(turnSignPos * 4) rises to its peak at turnSignPos of about 0.39, then falls
				// below zero, so Lerp slides the banner in and then back off to the left. The
				// result is used as the x position, and the sprite row is chosen by activeSide.
				int height = w.console.height / 2;
				int drawY = (int)Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp (-128, w.console.width / 2, (float)Math.Sin (turnSignPos * 4));
				w.console.drawSprite (drawY, height, 20, 11 + activeSide);
				w.console.drawSprite (drawY + 32, height, 21, 11 + activeSide);
				w.console.drawSprite (drawY + 64, height, 22, 11 + activeSide);
			}

			if (UIContainer.getContainer ().isOnTop (this)) {
				int adjust = 0;
				if (w.cursor_y * 32 + trans < 96)
					adjust = w.console.height - 96; // bring it down
				int plateXC = w.console.width - 32 + 8;

				// With nothing selected, this shows the chips of the tank under the cursor;
				// otherwise it shows the selected tank's chips, and on the right the chips of a
				// different tank under the cursor.
				if (battleGrid [w.cursor_x, w.cursor_y] != null && selected == null)
					w.drawChipPool (battleGrid [w.cursor_x, w.cursor_y].side == 1, true, true, battleGrid [w.cursor_x, w.cursor_y].chips, 24, 32 + adjust);
				else if (selected != null)
					w.drawChipPool (selected.side == 1, true, true, selected.chips, 24, 32 + adjust);

				if (selected != null && battleGrid [w.cursor_x, w.cursor_y] != null && battleGrid [w.cursor_x, w.cursor_y] != selected)
					w.drawChipPool (battleGrid [w.cursor_x, w.cursor_y].side == 1, false, true, battleGrid [w.cursor_x, w.cursor_y].chips, plateXC, 32 + adjust);
				w.ticker ();
			}
		}

		/// <summary>
		/// Messages go straight to the world ticker.
		/// </summary>
		public void tickerQueue (string message, World world)
		{
			world.tickerSay (message);
		}

		/// <summary>
		/// A cell is free only when its layer 2 tile id is 0 and no tank occupies it.
		/// </summary>
		public bool isObstructed (World w, int x, int y)
		{
			if (w.level.getTileId (x, y, 2) == 0) {
				if (battleGrid [x, y] == null) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Layer 4 marks deploy cells with one tile id per side: 996 for zone 1 and 997 for zone 0.
		/// Any other id, including 0, is not a deploy cell.
		/// </summary>
		public bool isDeployZone (int zone, World w, int x, int y)
		{
			int check = w.level.getTileId (x, y, 4);
			if (check == 0)
				return false;
			else if (check == 996 && zone == 1) {
				return true;
			} else if (check == 997 && zone == 0) {
				return true;
			} else
				return false;
		}

		/// <summary>
		/// This clears the tank's previous cell and records it in last_x and last_y, which stay -1
		/// for a tank not yet on the grid. The orient step's undo moves the tank back there. The
		/// tank is added to the list on first placement, and its pixel position is the centre of
		/// the tile.
		/// </summary>
		public void setTankPosition (int x, int y, World w, Tank e)
		{
			e.last_x = -1;
			e.last_y = -1;
			if (!tanks.Contains (e))
				tanks.Add (e);
			for (int i = 0; i < 400; i++) {
				if (battleGrid [i % 20, i / 20] == e) {
					battleGrid [i % 20, i / 20] = null;
					e.last_x = i % 20;
					e.last_y = i / 20;
				}
			}
			e.x = x * w.console.tile_s + w.console.tile_s / 2;
			e.y = y * w.console.tile_s + w.console.tile_s / 2;
			battleGrid [x, y] = e;
			e.txp = x;
			e.typ = y;
		}

		/// <summary>
		/// This tries a random cell, then walks forward with wraparound to the next free one. If
		/// all 400 cells are blocked, the tank is not placed.
		/// </summary>
		public void setTankRandomPosition (World w, Tank p)
		{
			int r = w.r.Next (400);
			int ip = r;
			while (isObstructed (w, r % 20, r / 20)) {
				r++;
				r %= 400;
				if (r == ip) {
					return;
				}
			}
			setTankPosition (r % 20, r / 20, w, p); 
		}

		/// <summary>
		/// This works like random placement, but the cell must also be a deploy cell for the tank's
		/// side. With none free, it falls back to any free cell.
		/// </summary>
		public void setTankDeployPosition (World w, Tank p)
		{
			int r = w.r.Next (400);
			int ip = r;
			while (isObstructed (w, r % 20, r / 20) || !isDeployZone (p.side, w, r % 20, r / 20)) {
				r++;
				r %= 400;
				if (r == ip) {
					setTankRandomPosition (w, p);
					return;
				}
			}
			setTankPosition (r % 20, r / 20, w, p); 
		}

		/// <summary>
		/// The grid cell is cleared at once, so win checks and targeting stop seeing the tank. List
		/// removal waits for the next update.
		/// </summary>
		public void killTank (Tank t)
		{
			for (int i = 0; i < 400; i++) {
				if (battleGrid [i % 20, i / 20] == t)
					battleGrid [i % 20, i / 20] = null;
			}
			deadTanks.Add (t);
			if (t.side == 0)
				playerDestroyed++;
			else
				enemyDestroyed++;
		}

		/// <summary>
		/// turnsTaken counts rounds, because it rises only when side 1 hands back to side 0.
		/// </summary>
		public void endTurn (World w)
		{
			if (activeSide == 1)
				turnsTaken++;
			activeSide++;
			if (activeSide > 1)
				activeSide = 0;

			for (int i = 0; i < 400; i++) {
				Tank t = battleGrid [i % 20, i / 20];
				if (t == null)
					continue;
				// Each effected tank of the side that has just played has a 1 in 3 chance to be
				// queued for recovery.
				if (t.side != activeSide && t.effect != -1) {
					if (w.r.Next (3) == 0) {
						recoverTanks.Add (t);
					}
				}
				// The flags reset, then effects pre-spend steps: stun counts as already moved,
				// lock as already fired, and spin as already turned. Burning tanks of both sides
				// are queued for damage.
				t.moved = false;
				t.turned = false;
				t.fired = false;
				if (t.effect == Tank.EFF_STUN)
					t.moved = true;
				if (t.effect == Tank.EFF_BURN)
					burnTanks.Add (t);
				if (t.effect == Tank.EFF_LOCK)
					t.fired = true;
				if (t.effect == Tank.EFF_SPIN)
					t.turned = true;
			}
			// This clears any half-finished selection from the side that has just played.
			pf = null;
			selected = null;
			if (activeSide == 0)
				tickerQueue ("Player turn.", w);
			else
				tickerQueue ("Enemy turn.", w);
			showTurnSign ();
			lookAtFaction (activeSide, w);

			// At the start of each enemy turn in a defend mission, an APC spawns on the empty
			// spawn cell. Its flags are set, so it acts only from the next enemy turn.
			if (activeSide == 1 && !skirmish && MapView.missions [w.levelNumber].missionType == MapView.MISSION_TYPE_DEFEND)
				if (battleGrid [spawn_x, spawn_y] == null) {
					Tank t = new Tank (1, Tank.TANK_TYPE_APC);
					t.moved = true;
					t.fired = true;
					t.turned = true;
					setTankPosition (spawn_x, spawn_y, w, t);
					focus (spawn_x, spawn_y, w);
					delay ();
					tickerQueue ("Enemy was reinforced.", w);
				}
		}

		/// <summary>
		/// The cursor and camera move to the first tank, in scan order, of activeSide that has not
		/// both moved and fired. If there is none, they are left where they are.
		/// </summary>
		public void lookAtFaction (int faction, World w)
		{
			for (int i = 0; i < 400; i++) {
				Tank t = battleGrid [i % 20, i / 20];
				if (t != null && t.side == activeSide) {
					if (!t.moved || !t.fired) {
						w.cursor_x = i % 20;
						w.cursor_y = i / 20;
						focus (w.cursor_x, w.cursor_y, w);
						return;
					}
				}
			}
		}

		/// <summary>
		/// A tank counts as active until it has both moved and fired; turning is not considered.
		/// </summary>
		public bool isActiveMembersOfFaction (int f)
		{
			for (int i = 0; i < 400; i++) {
				Tank t = battleGrid [i % 20, i / 20];
				if (t != null && t.side == f) {
					if (!t.moved || !t.fired) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The player loses with no tanks left, or in an MCV battle once their MCV is gone.
		/// </summary>
		public bool isGameLost (World w)
		{
			bool hasBase = false;
			bool hasOwn = false;
			for (int i = 0; i < 400; i++) {
				Tank t = battleGrid [i % 20, i / 20];
				if (t != null) {
					if (t.side == 0) {
						hasOwn = true;
						if (t.type == Tank.TANK_TYPE_MCV)
							hasBase = true;
					}
				}
			}
			if (!hasBase && mcvBattle)
				return true; // Can't win if we don't have a base...
			return !hasOwn;
		}

		/// <summary>
		/// This mirrors isGameLost for side 1, and also wins a defend mission after more than four
		/// rounds. update treats either result as game over.
		/// </summary>
		public bool isGameWon (World w)
		{
			bool hasBase = false;
			bool hasOwn = false;
			for (int i = 0; i < 400; i++) {
				Tank t = battleGrid [i % 20, i / 20];
				if (t != null) {
					if (t.side == 1) {
						hasOwn = true;
						if (t.type == Tank.TANK_TYPE_MCV)
							hasBase = true;
					}
				}
			}
			if (!hasBase && mcvBattle)
				return true; // Can't win if they don't have their base...
			// Surviving more than 4 full rounds of a defence mission counts as a win.
			if (!skirmish && turnsTaken > 4 && MapView.missions [w.levelNumber].missionType == MapView.MISSION_TYPE_DEFEND)
				return true; // must have escaped...
			return !hasOwn;
		}

		/// <summary>
		/// This returns the first tank of side f, in grid scan order, that has not both moved and
		/// fired, or null if there is none.
		/// </summary>
		public Tank getFirstActiveMemberOfFaction (int f)
		{
			for (int i = 0; i < 400; i++) {
				Tank t = battleGrid [i % 20, i / 20];
				if (t != null && t.side == f) {
					if (!t.moved || !t.fired) {
						return t;
					}
				}
			}
			return null;
		}
	}
}
