/*
 * Drives battles on the shipped missions through the game's own view stack and checks the tanks,
 * turns and views that result. Each test builds a world with Game.Start, pushes a GameView for a
 * mission through Battle, then feeds pad input one frame at a time with Game.Run. Where the game
 * needs an unknown number of frames, Game.RunUntil polls a condition up to a frame limit and the
 * test asserts its result. Private state, such as CardView's playPosition and hands, is read
 * through Game.Field. Duels are CardViews pushed over the GameView and popped or finished before
 * the battle goes on.
 */
using System;
using System.Linq;
using System.Threading;
using EntityEngine;
using Evaluator;
using UIEngine;
using Xunit;

namespace TankGame.Tests
{
	/// <summary>
	/// Battles on the shipped levels. A ground war (mission 2) starts the player with a light tank
	/// at (4,8), a rocket tank at (3,10), an APC at (5,10) and a heavy tank at (4,12); the enemy
	/// mirrors them at (13,8), (14,10), (12,10) and (13,12).
	/// </summary>
	public class BattleTests
	{
		static GameView Battle(World w, int mission)
		{
			// Clearing the storage first keeps cash, ranks and cleared missions from an earlier
			// battle out of this one.
			TankStorage.getStorage().clear();
			PlayerProfile.loadPlayerProfile(MapView.missions[mission].person);
			var gv = new GameView(w, mission);
			// The view only receives frames once it is on the container's stack.
			UIContainer.getContainer().push(gv);
			return gv;
		}

		static int Position(CardView cv)
		{
			// Two stages are used here: 3, where the player may pick cards to swap, and 6, the
			// player's action.
			return Game.Field<int>(cv, "playPosition");
		}

		/// <summary>
		/// Runs frames until the duel waits for the player's action (PLAY_ACTION); the computer's
		/// discards come from a pool thread, so the frames are paced.
		/// </summary>
		static bool ToAction(World w, CardView cv)
		{
			// Each check sleeps 2 ms, for at most 3000 checks, and the bool goes back to the
			// caller to assert.
			return Game.RunUntil(w, () => { Thread.Sleep(2); return Position(cv) == 6; }, 3000);
		}

		/// <summary>
		/// Runs a duel from its start to the player's action, keeping the dealt cards.
		/// </summary>
		static CardView DuelToAction(World w, GameView gv, Tank player, Tank computer)
		{
			gv.selected = player;
			gv.otherTank = computer;
			// Both blinds are 2 and each stack is the tank's chips.
			var cv = new CardView(gv, 2, player.chips, 2, computer.chips, true);
			UIContainer.getContainer().push(cv);
			Assert.True(Game.RunUntil(w, () => Position(cv) == 3, 200));
			// Circle with no card picked leaves the swap step with the whole hand kept.
			Game.Run(w, 2, "circle");
			Assert.True(ToAction(w, cv));
			return cv;
		}

		[Fact]
		public void Job10_PlayerTurnSelectsMovesUndoesFacesAttacksAndPasses()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			var light = gv.battleGrid[4, 8];
			Assert.Equal((4, 8), (w.cursor_x, w.cursor_y));
			// Press is held this frame and not the one before, so repeated buttons below are split
			// by empty lines to release them.
			Game.Run(w, 2, "cross");
			Assert.Same(light, gv.selected);

			Game.Run(w, 6, "right", "", "right", "", "cross", "");
			// block stays set while the move plays out, and the next input would be lost before it
			// clears.
			Assert.True(Game.RunUntil(w, () => !gv.block, 100));
			Assert.Same(light, gv.battleGrid[6, 8]);
			Game.Run(w, 2, "circle");
			// Circle after a move undoes it: the tank is back on its start tile and moved is
			// false.
			Assert.Same(light, gv.battleGrid[4, 8]);
			Assert.False(light.moved);

			// Cross on the APC's tile, a friendly unit, must not order the light tank's move.
			w.cursor_x = 5;
			w.cursor_y = 10;
			Game.Run(w, 2, "cross");
			Assert.False(light.moved);
			w.cursor_x = 6;
			w.cursor_y = 8;
			Game.Run(w, 2, "cross");
			Assert.True(Game.RunUntil(w, () => !gv.block, 100));
			// Up then cross sets the facing, which also marks the tank turned.
			Game.Run(w, 4, "up", "", "cross", "");
			Assert.Equal(Tank.UP, light.direction);
			Assert.True(light.turned);
			// (13,8) holds the enemy light tank; firing opens a duel, popped here unplayed.
			w.cursor_x = 13;
			Game.Run(w, 2, "cross");
			Assert.IsType<CardView>(Game.Top());
			Assert.True(light.fired);
			UIContainer.getContainer().pop();

			var apc = gv.battleGrid[5, 10];
			// The rocket and heavy tanks are marked done so only the APC is left to act.
			gv.battleGrid[3, 10].moved = gv.battleGrid[3, 10].fired = true;
			gv.battleGrid[4, 12].moved = gv.battleGrid[4, 12].fired = true;
			Game.Run(w, 2);
			w.cursor_x = 5;
			w.cursor_y = 10;
			Game.Run(w, 4, "cross", "", "cross", "");
			Assert.True(Game.RunUntil(w, () => !gv.block, 100));
			Game.Run(w, 4, "cross", "", "circle", "");
			Assert.True(apc.fired);
			// With every side-0 unit done, one frame hands the turn to side 1.
			Game.Run(w, 1);
			Assert.Equal(1, gv.activeSide);
			// tickerString is static, so it is read through World's type, not an instance.
			Assert.Contains("All units have moved.", Game.Field<string>(typeof(World), "tickerString"));
		}

		[Fact]
		public void TheFirstMissionPromptsTheTutorial()
		{
			var w = Game.Start();
			var gv = Battle(w, 0);
			Game.Run(w, 1);
			Assert.IsType<TextBox>(Game.Top());
			// selectTank stays set while the tutorial prompt is up.
			Assert.True(gv.selectTank);
		}

		[Fact]
		public void Job11_PokerDuelSwapsCardsAndTheShowdownDamagesTheLoserWithTheSpecialEffect()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			Tank light = gv.battleGrid[4, 8], enemy = gv.battleGrid[13, 8];
			gv.selected = light;
			gv.otherTank = enemy;
			var cv = new CardView(gv, 2, light.chips, 2, enemy.chips, true);
			UIContainer.getContainer().push(cv);
			Assert.True(Game.RunUntil(w, () => Position(cv) == 3, 200));
			int[] hand = Game.Field<int[]>(cv, "playerHand");
			int discarded = hand[0];
			// Cross marks the first card and circle confirms the swap.
			Game.Run(w, 4, "cross", "", "circle", "");
			Assert.True(ToAction(w, cv));
			Assert.DoesNotContain(discarded, hand);
			// Ten distinct non-zero cards across both hands means no slot is empty and the
			// replacement was not already dealt.
			Assert.Equal(10, hand.Concat(Game.Field<int[]>(cv, "computerHand")).Distinct().Count(c => c > 0));

			// Three of a kind is mission 2's special hand; a pair is Kate's minimum, so she calls.
			Game.Hand((5, 0), (5, 1), (5, 2), (9, 0), (11, 3)).CopyTo(hand, 0);
			Game.Hand((2, 0), (2, 1), (7, 2), (9, 1), (12, 3)).CopyTo(Game.Field<int[]>(cv, "computerHand"), 0);
			// The player's three fives beat the computer's pair of deuces.
			Game.Run(w, 6, "square", "", "", "", "cross", "");
			Assert.True(Game.RunUntil(w, () => !(Game.Top() is CardView), 40));
			Assert.True(Game.RunUntil(w, () => gv.hurtCount == 0, 100));
			// The fold test shows a light tank starting at 12 (it drops to 10 on a blind of 2), so
			// here the losing enemy drops 12 to 10 and the winner keeps 12.
			Assert.Equal(10, enemy.chips);
			Assert.Equal(12, light.chips);
			Assert.Equal(1, gv.handsWon);
			Assert.NotEqual(-1, enemy.effect);
		}

		[Fact]
		public void AFoldCostsTheBlindDealtByTheShootersWeapon()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			Tank light = gv.battleGrid[4, 8], apc = gv.battleGrid[5, 10], rocket = gv.battleGrid[3, 10];
			// The APC (6 chips) goes beside the light tank and the rocket tank (12 chips) two
			// tiles below it, so each weapon's reach shows in whose chips fall.
			gv.setTankPosition(4, 9, w, apc);
			gv.setTankPosition(4, 10, w, rocket);

			// A light tank's cannon hits the target alone.
			DuelToAction(w, gv, light, gv.battleGrid[13, 8]);
			Game.Run(w, 4, "circle", "", "cross", "");
			Assert.True(Game.RunUntil(w, () => !(Game.Top() is CardView) && gv.hurtCount == 0, 150));
			// Only the light tank loses its blind: 12 to 10.
			Assert.Equal((10, 6, 12), (light.chips, apc.chips, rocket.chips));

			// A heavy tank's blast hits the target and the tiles beside it.
			DuelToAction(w, gv, light, gv.battleGrid[13, 12]);
			Game.Run(w, 4, "circle", "", "cross", "");
			Assert.True(Game.RunUntil(w, () => !(Game.Top() is CardView) && gv.hurtCount == 0, 150));
			// The blast takes 2 from the light tank and 2 from the APC beside it, 6 to 4; the
			// rocket tank two tiles off keeps 12.
			Assert.Equal((8, 4, 12), (light.chips, apc.chips, rocket.chips));

			// A rocket tank's rockets fall on the target and two tiles off it.
			DuelToAction(w, gv, light, gv.battleGrid[14, 10]);
			Game.Run(w, 4, "circle", "", "cross", "");
			// This case also waits for w.inert to empty, with a longer limit, before reading
			// chips.
			Assert.True(Game.RunUntil(w, () => !(Game.Top() is CardView) && gv.hurtCount == 0 && w.inert.Count == 0, 600));
			// Now the light tank and the rocket tank two tiles off lose 2 each (8 to 6, 12 to 10),
			// while the adjacent APC keeps 4.
			Assert.Equal((6, 4, 10), (light.chips, apc.chips, rocket.chips));
			Assert.Equal(3, gv.handsLost);
		}

		[Fact]
		public void Job12_EnemyTurnMovesFacesAndStartsADuel()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			var enemies = gv.battleGrid.Cast<Tank>().Where(t => t != null && t.side == 1).ToDictionary(t => t, t => (t.txp, t.typ));
			gv.endTurn(w);
			Assert.True(Game.RunUntil(w, () => Game.Top() is CardView, 3000));
			// A duel the enemy starts has playerBets false.
			Assert.False(Game.Field<bool>(Game.Top(), "playerBets"));
			Assert.Contains(enemies, e => e.Key.moved && e.Key.turned && e.Key.fired);
			// The cursor ends on the tank under attack, which belongs to the player.
			Assert.Equal(0, gv.battleGrid[w.cursor_x, w.cursor_y].side);

			// Alone against a light tank facing it, the enemy's light tank heads for its blind side.
			gv = Battle(w, 2);
			Tank light = gv.battleGrid[4, 8];
			// The list is taken first, so killTank changes the grid only after the scan.
			foreach (var t in gv.battleGrid.Cast<Tank>().Where(t => t != null && t != light && t != gv.battleGrid[13, 8]).ToList())
				gv.killTank(t);
			gv.setTankPosition(11, 8, w, light);
			light.setDirection(Tank.RIGHT);
			gv.endTurn(w);
			Assert.True(Game.RunUntil(w, () => Game.Field<bool>(gv, "targetReady"), 500));
			// The target lies left of x = 11 and inside the wedge behind the right-facing tank:
			// from (9,8), |0| < 2 holds; from (9,10), 2 < 2 fails.
			Assert.True(w.cursor_x < 11 && Math.Abs(w.cursor_y - 8) < 11 - w.cursor_x);
		}

		[Fact]
		public void Job13_TurnsSwitchAndCountAndEffectsActAndRecover()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			Tank light = gv.battleGrid[4, 8], rocket = gv.battleGrid[3, 10], apc = gv.battleGrid[5, 10], heavy = gv.battleGrid[4, 12];
			light.effect = Tank.EFF_STUN;
			rocket.effect = Tank.EFF_LOCK;
			apc.effect = Tank.EFF_SPIN;
			heavy.effect = Tank.EFF_BURN;
			gv.endTurn(w);
			Assert.Equal((1, 0), (gv.activeSide, gv.turnsTaken));
			// turnsTaken rises only when side 1's turn ends and play returns to side 0.
			gv.endTurn(w);
			Assert.Equal((0, 1), (gv.activeSide, gv.turnsTaken));
			// At the player's new turn each effect has spent one action: stun the move, lock the
			// shot, spin the turn.
			Assert.True(light.moved && !light.fired);
			Assert.True(rocket.fired && !rocket.moved);
			Assert.True(apc.turned && !apc.moved);
			Assert.True(Game.RunUntil(w, () => heavy.chips < 24 && gv.hurtCount == 0, 200));
			// Burn takes one chip, 24 to 23, once the hurt animation is over.
			Assert.Equal(23, heavy.chips);

			heavy.effect = -1;
			// Each pass ends a turn and runs 35 frames; 60 passes bound the wait for the stun to
			// wear off.
			for (int i = 0; i < 60 && light.effect != -1; i++)
			{
				gv.endTurn(w);
				Game.Run(w, 35);
			}
			Assert.Equal(-1, light.effect);
		}

		[Fact]
		public void SlowRageAndRushLimitTheMoveTheBlindAndTheSwap()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			Tank light = gv.battleGrid[4, 8], enemy = gv.battleGrid[13, 8];
			light.effect = Tank.EFF_SLOW;
			var pf = new PathFinder(w.level, light, gv.battleGrid);
			// From (4,8) the slowed tank reaches three tiles up but not four.
			Assert.True(pf.pathIsPossible(4, 5));
			Assert.False(pf.pathIsPossible(4, 4));

			light.effect = Tank.EFF_RAGE;
			light.moved = light.turned = true;
			gv.selected = light;
			w.cursor_x = 13;
			Game.Run(w, 2, "cross");
			// The raging tank's bet is its whole stack of 12.
			Assert.Equal(12, Game.Field<int>(Game.Top(), "playerBet"));
			UIContainer.getContainer().pop();

			light.effect = Tank.EFF_RUSH;
			var cv = new CardView(gv, 1, light.chips, 1, enemy.chips, true);
			UIContainer.getContainer().push(cv);
			Assert.True(Game.RunUntil(w, () => Position(cv) == 3, 200));
			// Under rush one cross at the swap step moves straight to stage 4 and leaves every
			// slot filled, so no card was swapped.
			Game.Run(w, 1, "cross");
			Assert.Equal(4, Position(cv));
			Assert.All(Game.Field<int[]>(cv, "playerHand"), c => Assert.True(c > 0));
		}

		[Fact]
		public void TheBlindDependsOnTheTargetsFacing()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			Tank light = gv.battleGrid[4, 8], enemy = gv.battleGrid[13, 8];
			// Indexed by the facing constants themselves, so the array must cover all four.
			int[] blinds = new int[4];
			foreach (int facing in new[] { Tank.LEFT, Tank.RIGHT, Tank.UP })
			{
				enemy.setDirection(facing);
				light.moved = light.turned = true;
				light.fired = false;
				gv.selected = light;
				w.cursor_x = 13;
				w.cursor_y = 8;
				Game.Run(w, 2, "cross");
				blinds[facing] = Game.Field<int>(Game.Top(), "playerMinBet");
				UIContainer.getContainer().pop();
			}
			// Facing the shooter costs 2, its back costs 0 and its side costs 1.
			Assert.Equal(2, blinds[Tank.LEFT]);
			Assert.Equal(0, blinds[Tank.RIGHT]);
			Assert.Equal(1, blinds[Tank.UP]);
		}

		[Fact]
		public void PathsReachTheSpeedAndAreBlockedByObstaclesAndTanks()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			var light = gv.battleGrid[4, 8];
			var pf = new PathFinder(w.level, light, gv.battleGrid);
			Assert.True(pf.pathIsPossible(10, 8));
			// (10,8) is six tiles from (4,8) and (11,8) seven, so the light tank's reach stops at
			// six.
			Assert.False(pf.pathIsPossible(11, 8));
			Assert.False(pf.pathIsPossible(8, 6));
			// (5,10) is held by the APC, so a tank blocks it like an obstacle.
			Assert.False(pf.pathIsPossible(5, 10));
			Assert.True(pf.pathIsPossible(8, 7));
			// (8,7) is five tiles away; moves holds six entries whose steps sum to 5.
			Assert.Equal(6, pf.moves.Count);
			Assert.Equal(5, pf.moves.Sum(m => Math.Abs(m[0]) + Math.Abs(m[1])));
		}

		[Fact]
		public void HighObstaclesBlockTheLineOfSightAndLowOnesDoNot()
		{
			var w = Game.Start();
			Battle(w, 2);
			// Points on mission 2's map, one pair each side of the high obstacles and one over a
			// low one.
			Assert.True(PathFinder.canAttack(9, 1, 9, 2, w.level));
			Assert.False(PathFinder.canAttack(9, 1, 9, 5, w.level));
			Assert.False(PathFinder.canAttack(7, 3, 12, 3, w.level));
			Assert.True(PathFinder.canAttack(8, 4, 8, 8, w.level));
		}

		[Fact]
		public void BattlesAreWonAndLostByMissionType()
		{
			var w = Game.Start();
			var war = Battle(w, 2);
			Assert.False(war.isGameWon(w) || war.isGameLost(w));
			foreach (var t in war.battleGrid.Cast<Tank>().Where(t => t != null && t.side == 1).ToList())
				war.killTank(t);
			Assert.True(war.isGameWon(w));

			var command = Battle(w, 1);
			command.killTank(command.battleGrid[2, 10]);
			// In mission 1, losing the unit at (2,10) loses the battle and killing the one at
			// (17,10) wins it.
			Assert.True(command.isGameLost(w));
			command.killTank(command.battleGrid[17, 10]);
			Assert.True(command.isGameWon(w));

			var defence = Battle(w, 3);
			defence.endTurn(w);
			// The defence mission brings an enemy APC in at (17,10) after the first turn ends.
			Assert.Equal(1, defence.battleGrid[17, 10].side);
			Assert.Equal(Tank.TANK_TYPE_APC, defence.battleGrid[17, 10].type);
			for (int i = 0; i < 8; i++)
				defence.endTurn(w);
			Assert.False(defence.isGameWon(w));
			defence.endTurn(w);
			// The win comes on the tenth endTurn call, which by Job13's count is five full rounds.
			Assert.True(defence.isGameWon(w));
		}

		[Fact]
		public void EveryMissionStartsWithBothSidesAsItsTypeNeeds()
		{
			var w = Game.Start();
			for (int m = 0; m < MapView.missions.Length; m++)
			{
				// Built straight away, without Battle, so storage is not cleared between missions.
				var gv = new GameView(w, m);
				var tanks = gv.battleGrid.Cast<Tank>().Where(t => t != null).ToList();
				Assert.Contains(tanks, t => t.side == 0);
				Assert.Contains(tanks, t => t.side == 1);
				int type = MapView.missions[m].missionType;
				// Only MCV missions start with MCVs, exactly two of them.
				Assert.Equal(type == MapView.MISSION_TYPE_MCV ? 2 : 0, tanks.Count(t => t.type == Tank.TANK_TYPE_MCV));
				gv.endTurn(w);
				// Only defend missions add tanks when the first turn ends.
				Assert.Equal(type == MapView.MISSION_TYPE_DEFEND, gv.battleGrid.Cast<Tank>().Count(t => t != null) > tanks.Count);
			}
		}

		[Fact]
		public void Job14_PauseResumesEndsTheTurnOrEscapes()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			Game.Run(w, 2, "start");
			Assert.IsType<PauseView>(Game.Top());
			// The idle frames come before the menu input, so the first button lands once the pause
			// menu responds.
			Game.Run(w, 20);
			Game.Run(w, 24, "down", "", "cross");
			Assert.Same(gv, Game.Top());
			// Ending the turn from the pause menu hands play to side 1 with nothing blocking.
			Assert.Equal(1, gv.activeSide);
			Assert.False(gv.block);

			UIContainer.getContainer().push(new PauseView(gv, w));
			Game.Run(w, 20);
			Game.Run(w, 26, "down", "", "down", "", "cross");
			Assert.Equal("Escape?", Game.Field<string>(Game.Top(), "message"));
			Game.Run(w, 20);
			Game.Run(w, 22, "cross");
			Assert.IsType<MapView>(Game.Top());
		}

		[Fact]
		public void Job15_GameOverRecordsACampaignWinAndMovesOn()
		{
			var w = Game.Start();
			var gv = Battle(w, 2);
			foreach (var t in gv.battleGrid.Cast<Tank>().Where(t => t != null && t.side == 1).ToList())
				gv.killTank(t);
			Game.Run(w, 2);
			Assert.IsType<GameOverView>(Game.Top());
			// An early, loss-free win rates SSS here and pays 5 cash.
			Assert.Equal("SSS", Game.Field<string>(Game.Top(), "rank"));
			Assert.Equal(5, TankStorage.getStorage().getOverworldCash());
			// The profile's third line holds the rank saved for this mission.
			Assert.Equal(TankStorage.RANK_SSS, int.Parse(System.IO.File.ReadAllLines("/Documents/file.txt")[2]));
			Game.Run(w, 20);
			Game.Run(w, 22, "cross");
			Assert.IsType<MapView>(Game.Top());
		}

		[Fact]
		public void GameOverLeadsToTheTitleAfterASkirmishAndToTheSpeechAfterTheLastMission()
		{
			foreach (var (mission, skirmish, next) in new[] { (4, true, typeof(SplashView)), (30, false, typeof(PresidentView)) })
			{
				var w = Game.Start();
				TankStorage.getStorage().clear();
				var gv = new GameView(w, mission, skirmish);
				UIContainer.getContainer().push(gv);
				// A player tank is placed at (1,1) so side 0 is still alive when the enemies die
				// and the result is a win.
				gv.setTankPosition(1, 1, w, new Tank(0, Tank.TANK_TYPE_LIGHT));
				foreach (var t in gv.battleGrid.Cast<Tank>().Where(t => t != null && t.side == 1).ToList())
					gv.killTank(t);
				Game.Run(w, 22);
				Game.Run(w, 22, "cross");
				Assert.IsType(next, Game.Top());
				// A skirmish win is not recorded as a cleared mission; a campaign win is.
				Assert.Equal(!skirmish, TankStorage.getStorage().hasClearedMission(mission));
			}
		}

		[Fact]
		public void Job16_SkirmishSetsUpUnitsAndLaunchesOnTheDeployZones()
		{
			var w = Game.Start();
			var splash = new SplashView(w);
			UIContainer.getContainer().push(splash);
			UIContainer.getContainer().push(new SkirmishView(w));
			Game.Run(w, 20);
			Game.Run(w, 8, "right", "", "down", "", "right", "", "right", "");
			Assert.Equal(1, Game.Field<int>(Game.Top(), "map"));
			Assert.Equal(5, Game.Field<int>(Game.Top(), "apc"));
			Game.Run(w, 2, "right");
			// A further right leaves the APC count at 5.
			Assert.Equal(5, Game.Field<int>(Game.Top(), "apc"));
			Game.Run(w, 8, "down", "", "down", "", "down", "", "down", "");
			Game.Run(w, 4, "right", "", "down", "cross");
			var gv = Assert.IsType<GameView>(Game.Top());
			Assert.True(gv.skirmish && gv.mcvBattle);
			for (int side = 0; side < 2; side++)
			{
				var tanks = gv.battleGrid.Cast<Tank>().Where(t => t != null && t.side == side).ToList();
				Assert.Equal(9, tanks.Count);
				// Each side's nine units all stand on its own deploy tile id in layer 4: 997 for
				// side 0, 996 for side 1.
				Assert.All(tanks, t => Assert.Equal(997 - side, w.level.getTileId(t.txp, t.typ, 4)));
			}
		}

		[Fact]
		public void SkirmishKeepsOneToEightUnitsAndCancelCloses()
		{
			var w = Game.Start();
			var splash = new SplashView(w);
			UIContainer.getContainer().push(splash);
			var view = new SkirmishView(w);
			UIContainer.getContainer().push(view);
			Game.Run(w, 20);
			Game.Run(w, 2, "down", "");
			for (int row = 1; row <= 4; row++)
			{
				for (int i = 0; i < 4; i++)
					Game.Run(w, 2, "left", "");
				Game.Run(w, 2, "down", "");
			}
			// Four lefts on each of the four unit rows leave one unit in all, so the total never
			// falls below one.
			Assert.Equal(1, new[] { "apc", "light", "heavy", "rocket" }.Sum(f => Game.Field<int>(view, f)));
			Game.Run(w, 4, "down", "", "down", "");
			Game.Run(w, 22, "cross");
			// Cancel pops the skirmish view and leaves the splash view on top.
			Assert.True(UIContainer.getContainer().isOnTop(splash));
		}
	}
}
