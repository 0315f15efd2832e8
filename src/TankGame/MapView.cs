/*
 * Runs the overworld map screen. The constructor loads the tile map, puts the player's tank on the
 * saved tile, and removes jokers and mission markers that TankStorage records as cleared. On first
 * run, update only plays an intro countdown. After that, each frame it moves the tank through
 * TileTrackBehaviour and checks the four neighbouring tiles for a mission or joker to act on. draw
 * centres the view on the tank, highlights an adjacent mission, shows joker prices and overlays
 * the chip total. Mission and joker indices are a tile id minus 1025, and progress lives in the
 * shared TankStorage instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityEngine;
using UIEngine;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Math = System.Math;

namespace TankGame
{
	public class MapView : UIComponent
	{
		/// <summary>
		/// specialRank indexes Evaluator.EVA.value_str unless it is -1, and missionType indexes
		/// missionTypes.
		/// </summary>
		public struct Mission { public string name; public string person; public string message; public int specialRank; public int missionType;}
		/// <summary>
		/// Indexed by the mission number read from the map (layer-3 tile id minus 1025), so each
		/// entry's position must match the tile id placed on the map; for example, a marker tile of
		/// 1027 opens entry 2, River City.
		/// </summary>
		public static Mission[] missions = {
				new Mission(){name="First Battle", person="Baz", message="So I see you are here.\nI guess I knew this day would come.\nIt is my great pleasure to be first on the front line.\nYour little invasion will be stopped even before it has begun!", specialRank = 8, missionType = MISSION_TYPE_WAR},
				new Mission(){name="City Raid", person="Amanda", message="I had hoped it would not come to this...\nBut we are prepared.\nCome, bring your forces.\nI shall stop you in your tracks.", specialRank = 7, missionType = MISSION_TYPE_MCV},
				new Mission(){name="River City", person="Kate", message="My fellow commanders have underestimated you, but I shall not make the same mistake.\nRiver City may be small but I shall defend it to my last.", specialRank = 6, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Forest", person="Vincent", message="You have walked into my trap!\nI will crush you before you can bolster your numbers.\nLet the history books show that It was Vincent who defeated you!!!", specialRank = 5, missionType = MISSION_TYPE_DEFEND},
				new Mission(){name="Construction", person="Fiona", message="You make progress across our fine land.\nYou must know that I will not let you pass.\nWell then.\nLet us do battle!", specialRank = 4, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Shoehorn City", person="Thomas", message="You must be strong to defeat the likes of Fiona and Vincent.\nI relish a strong opponent.\nLet us make war here and to the victor the spoils!", specialRank = 9, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Heavy Compound", person="Wolfgang", message="Perhaps by now you have noticed that my forces close in on your compound?\nMy name is Wolfgang and I shall bring down the walls around you.\nFear my name.", specialRank = 6, missionType = MISSION_TYPE_DEFEND},
				new Mission(){name="River Crossing", person="Charles", message="Our forces meet and our command vehicles are exposed.\nI shall defend my land and bring shame to your nation.\nI have nothing else to say to the likes of you.\nBegin the attack!", specialRank = 6, missionType = MISSION_TYPE_MCV},
				new Mission(){name="Snake Island", person="Len", message="My calculations suggest that this battle will be over quickly and I shall win!\nWhen your forces lay ruined at my feet I shall claim victory and fame.", specialRank = 7, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Narrow City", person="Sally", message="You have done well to get this far but I am the greatest mind of my nation's military.\nYou shall go no further.", specialRank = 8, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Desert Camp", person="Thomas", message="Your strength overwhelmed me the last time we met but now you are on the defensive.\nPlease try your best to win...\nIt will make victory all the sweeter.", specialRank = 3, missionType = MISSION_TYPE_DEFEND},
				new Mission(){name="Henge", person="Charles", message="Here in the shadow of the stone monuments my nation is known for I shall reclaim my honor and best you.", specialRank = 9, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Ruined City", person="Len", message="My calculations may have been wrong the last time we clashed but I have perfected my technique.\nScience tells me who the victor shall be!\nI shall destroy your command vehicle and there is only a 0.1 percent chance you can do anything about it!", specialRank = 5, missionType = MISSION_TYPE_MCV},
				new Mission(){name="Ruined Highway", person="Vincent", message="You may have beaten me once but remember that it is the victor that writes the histories.\nWhen I am done with you here I shall ensure that your name is lost in the flapping pages of historical waste paper baskets.", specialRank = 8, missionType = MISSION_TYPE_WAR},
				new Mission(){name="River Raid", person="Amanda", message="When you defeated me in the city raid I offered my resignation to my superiors.\nTo me shame they sent me here to battle you once again.\nKnow now that I will not suffer defeat again!", specialRank = 9, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Sand Base", person="Kate", message="You took from me my dignity and my home town.\nI have followed you here to the heart of the sandy desert to stop you before you harm others as you have me.\nShow me your battle cry!", specialRank = 8, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Forest Maze", person="Fiona", message="The black forest maze is famous in the stories of my land.\nMany brave adventurers have been lost in it's belly.\nI shall hunt for you in it's depths.\nYou will never survive.", specialRank = 7, missionType = MISSION_TYPE_DEFEND},
				new Mission(){name="Water Ways", person="Sally", message="You have proven yourself to be a worthy enemy.\nWorthy of my hatred!\nI shall harness my hatred for you into a wind of steel and fire with which I shall weather the armor from your tanks and the skin from your bones!\nBegin!", specialRank = 4, missionType = MISSION_TYPE_WAR},
                new Mission(){name="Wall Breach", person="Baz", message="My people built this wall to be sure that no invading force could threaten our capital.\nKnow that I shall not be the one to let you into the bosom of our nation!\nThis will be your final battle.", specialRank = 6, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Quarry Battle", person="Wolfgang", message="This is the quarry from which our nations wealth is earned.\nIt is no doubt one of the reasons you are here.\nIn this ancient place I shall show you that my name is still something to be feared!", specialRank = 7, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Quarry Escape", person="Wolfgang", message="You have defeated me for the last time!\nI will make a stand here and you will not leave this quarry alive!", specialRank = 8, missionType = MISSION_TYPE_DEFEND},
				new Mission(){name="Snow Lakes", person="Thomas", message="You are very powerful.\nKnow that it is my honor to battle a warrior such as yourself.\nKnow also that if I fail again...\n...I will not let that happen.", specialRank = 9, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Pizza Island", person="Charles", message="My honor is in ruin thanks to you and your blasted crusade.\nMy good name is no longer reclaimable after the defeats I have suffered at your hand.\nI am here only to kill you.", specialRank = 4, missionType = MISSION_TYPE_DEFEND},
				new Mission(){name="Oil Pipeline", person="Len", message="I take it you know of our nation's rich oil and mineral deposits?\nYes, you've done your homework.\nThis is one of our pipelines and it is vital to our continued war effort.\nI will not let you take it!", specialRank = 2, missionType = MISSION_TYPE_MCV},
				new Mission(){name="End of the Line", person="Vincent", message="Ho ho ho...\nIt is cold in the north of our fair isle, don't you think?\nThis is where your progress ends!", specialRank = 8, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Broken Dreams", person="Amanda", message="In war all we have worked for is tossed aside.\nIn the end, only victory matters.\nVictory or death.\nHere today I shall take one or the other!", specialRank = 8, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Excavation", person="Kate", message="After such a long journey is it a shock to find me waiting for you here?\nI hope it is...\nI am already building a new town here which I shall dedicate to your defeat!", specialRank = 9, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Crystal Defenders", person="Fiona", message="The beauty of the crystals is almost impossible to describe.\nMany a traveler has stopped here to admire them.\nThis mistake will be your last...", specialRank = 4, missionType = MISSION_TYPE_DEFEND},
				new Mission(){name="Main Street", person="Sally", message="You are getting nearer and nearer to your goal.\nBut what will you do when you get there?\nI hope I never find out!", specialRank = 5, missionType = MISSION_TYPE_MCV},
				new Mission(){name="Snowy Crossing", person="Fiona", message="Half our world in blanketed in this white powder.\nAt times it makes the world seem full of peace.\nI know that is a lie.\nCome and fight me one last time and we shall find peace though war.", specialRank = 8, missionType = MISSION_TYPE_WAR},
				new Mission(){name="Lost City", person="Sally", message="You have brought your war to the capital city of our fair nation.\nIs it all you hoped?\nOur people have known only war for too long.\nLet us settle this here and now.\nI would wish you luck but I doubt it will do you any good.", specialRank = 9, missionType = MISSION_TYPE_MCV}
			};
		
		/// <summary>
		/// Labels indexed by Mission.missionType; the MISSION_TYPE_* values run 0 to 2, so the
		/// shown missions only pick the first three.
		/// </summary>
		public static String[] missionTypes = {"Ground War ", "Command Battle ", "Defense Mission", "? "};
		
		/// <summary>
		/// Values stored in Mission.missionType, matching positions in missionTypes.
		/// </summary>
		public const int MISSION_TYPE_WAR = 0;
		public const int MISSION_TYPE_MCV = 1;
		public const int MISSION_TYPE_DEFEND = 2;
		
		/// <summary>
		/// Overworld tank: txp/typ is its current tile, and x/y is its pixel position, which moves
		/// toward that tile's centre over several frames.
		/// </summary>
		private Tank player;
		/// <summary>
		/// Intro countdown: it starts at 96 on first run and is zeroed otherwise. update lowers it
		/// by one per frame, and draw uses it to slide map layer 5 and to hide the tank while it is
		/// above zero.
		/// </summary>
		private int boatCounter = 96;
		/// <summary>
		/// Chip price per joker index; a joker tile id of 1026 gives index 1, which costs 70.
		/// </summary>
		private int[] jokerCosts = { 25, 70, 110, 135, 150 };
		
		public MapView(EntityEngine.World w)
			: base()
		{
			// A loaded save skips the intro, so layer 5 draws at its resting offset and the tank
			// is visible at once.
			if (!TankStorage.getStorage().firstRun) {boatCounter = 0;}
			w.map = TiledMax.Map.Open("/Application/Resources/world_30.tmx");
			// The tank is restored to the saved tile and snapped to its centre, so
			// TileTrackBehaviour starts with no movement pending.
			player = new Tank(0, Tank.TANK_TYPE_MCV);
			player.txp = TankStorage.getStorage().getMapX();
			player.typ = TankStorage.getStorage().getMapY();
			player.addBehaviour(new TileTrackBehaviour());
			player.tileAlign();
			// Visits every cell once, row by row (x = i mod width, y = i div width), reapplying
			// saved progress because the map is reopened from file on each construction.
			for (int i = 0; i < w.map.Width * w.map.Height; i++) {
				int x = i % w.map.Width;
				int y = i / w.map.Width;
				// A cleared joker loses its layer-4 tile and its layer-2 tile; TileTrackBehaviour
				// only lets the tank enter a cell whose layer 2 is 0, so this also opens the path.
				if (w.map.getTileId(x, y, 4) != 0 && TankStorage.getStorage().hasClearedJoker(w.map.getTileId(x, y, 4) - 1025)) {
					w.map.setTileId(x, y, 4, 0);
					w.map.setTileId(x, y, 2, 0);
				}
				if (w.map.getTileId(x, y, 3) != 0 && TankStorage.getStorage().hasClearedMission(w.map.getTileId(x, y, 3) - 1025))
				{
					// A cleared mission's layer-1 tile is replaced by the id 64 lower, so its
					// ground art changes.
					w.map.setTileId(x, y, 1, w.map.getTileId(x, y, 1) - 64);
				}
			}
			w.console.playMapMusic();
		}

		/// <summary>
		/// Runs one frame of map logic and returns true on every path. Until firstRun ends, only
		/// the countdown runs. After that it ticks inert entities, moves the tank and handles quit.
		/// It acts on an adjacent mission or joker only while this view is on top of the UI stack,
		/// so an open dialog blocks map input.
		/// </summary>
		public override bool update(EntityEngine.World w)
		{

			if (TankStorage.getStorage().firstRun)
			{
				// 96 frames bring the counter to 0, when draw shows the tank. 60 more bring it to
				// -60, when the briefing opens and firstRun is cleared, so this branch stops
				// running.
				boatCounter--;
				if (boatCounter == -60)
				{
					TankStorage.getStorage().firstRun = false;
					UIContainer.getContainer().push(new TextBox("Command Vehicle Deployment is complete.\nYour mission is to fight your way across the island to reach the capital city.\nEach battle along the way has a number of chips you must earn before you can begin that mission.\nBeat missions to earn more chips and this will in turn unlock new missions.\nEach battle also has a special hand class associated with it.\nWin a fight with a hand of this class and your enemy will suffer special effects.\nYou can explore the island but you will find Joker cards that block your path.\nEach joker requires a number of chips to clear it from the map.\nBeat missions to earn more chips to unlock new areas of the map.\nYou have your orders.\nI wish you luck.",
						"Command", true, w));
				}
				return true;
			}
			else
			{
				// Entities created during the update wait in toBeAddedToInert and are merged into
				// inert only after updateAll has run over it.
				Entity.updateAll(w.inert, w);
				w.inert.AddRange(w.toBeAddedToInert);
				w.toBeAddedToInert.Clear();

				// Slides the tank toward its tile and, once it is centred, applies held direction
				// buttons (see TileTrackBehaviour).
				player.behave(w, null);
				bool up = Input2.GamePad0.Up.Press;
				bool down = Input2.GamePad0.Down.Press;
				bool left = Input2.GamePad0.Left.Down;
				bool right = Input2.GamePad0.Right.Down;
				bool cross = Input2.GamePad0.Cross.Press;
				bool circle = Input2.GamePad0.Circle.Press;
				bool start = Input2.GamePad0.Start.Press;

				// Quit is tested before the top-of-stack check, so it reacts on any frame after
				// the intro.
				if (circle || start)
				{
					// Quit confirmation; on Yes, YesNoView sends World.CMD_MENU.
					UIContainer.getContainer().push(new YesNoView(w, "Quit?", World.CMD_MENU));
					// Clears any mission or joker caption before the dialog covers the map.
					w.messageShow(null, null);
					return true;
				}
				
				// Skips all map interaction while a TextBox or YesNoView sits above this view.
				if (UIContainer.getContainer().isOnTop(this))
				{
					// -1 means no adjacent mission was found.
					int mission = -1;

					// Neighbours are tried in the order up, down, left, right, and the first
					// layer-2 tile of 997 wins. Its layer-3 tile minus 1025 is the mission index;
					// for example, 1030 gives 5, Shoehorn City.
					if (w.map.getTileId(player.txp, player.typ - 1, 2) == 997)
					{
						mission = w.map.getTileId(player.txp, player.typ - 1, 3) - 1025;
					}
					else if (w.map.getTileId(player.txp, player.typ + 1, 2) == 997)
					{
						mission = w.map.getTileId(player.txp, player.typ + 1, 3) - 1025;
					}
					else if (w.map.getTileId(player.txp - 1, player.typ, 2) == 997)
					{
						mission = w.map.getTileId(player.txp - 1, player.typ, 3) - 1025;
					}
					else if (w.map.getTileId(player.txp + 1, player.typ, 2) == 997)
					{
						mission = w.map.getTileId(player.txp + 1, player.typ, 3) - 1025;
					}
					else
					{

						// With no mission beside the tank, the same order looks for a joker,
						// meaning any nonzero layer-4 tile. Cross buys it only if cash reaches its
						// jokerCosts entry. Success records it in storage, zeroes layers 4 and 2
						// so the cell becomes passable, and spawns a card entity into w.inert at
						// that cell's pixel position (tile times 32).
						if (w.map.getTileId(player.txp, player.typ - 1, 4) != 0)
						{
							if (cross)
							{
								int joker = w.map.getTileId(player.txp , player.typ - 1, 4) - 1025;
								if (TankStorage.getStorage().getOverworldCash() >= jokerCosts[joker])
								{
									TankStorage.getStorage().jokerCleared(joker);
									w.map.setTileId(player.txp, player.typ - 1, 4, 0);
									w.map.setTileId(player.txp, player.typ - 1, 2, 0);
									w.card(player.txp * 32, (player.typ - 1) * 32, w.inert);
								}
							}
						}
						else if (w.map.getTileId(player.txp, player.typ + 1, 4) != 0)
						{
							if (cross)
							{
								int joker = w.map.getTileId(player.txp, player.typ + 1, 4) - 1025;
								if (TankStorage.getStorage().getOverworldCash() >= jokerCosts[joker])
								{
									TankStorage.getStorage().jokerCleared(joker);
									w.map.setTileId(player.txp, player.typ + 1, 4, 0);
									w.map.setTileId(player.txp, player.typ + 1, 2, 0);
									w.card(player.txp * 32, (player.typ + 1) * 32, w.inert);
								}
							}
						}
						else if (w.map.getTileId(player.txp - 1, player.typ, 4) != 0)
						{
							if (cross)
							{
								int joker = w.map.getTileId(player.txp - 1, player.typ, 4) - 1025;
								if (TankStorage.getStorage().getOverworldCash() >= jokerCosts[joker])
								{
									TankStorage.getStorage().jokerCleared(joker);
									w.map.setTileId(player.txp - 1, player.typ, 4, 0);
									w.map.setTileId(player.txp - 1, player.typ, 2, 0);
									w.card((player.txp - 1) * 32, player.typ * 32, w.inert);
								}
							}
						}
						else if (w.map.getTileId(player.txp + 1, player.typ, 4) != 0)
						{
							if (cross)
							{
								int joker = w.map.getTileId(player.txp + 1, player.typ, 4) - 1025;
								if (TankStorage.getStorage().getOverworldCash() >= jokerCosts[joker])
								{
									TankStorage.getStorage().jokerCleared(joker);
									w.map.setTileId(player.txp + 1, player.typ, 4, 0);
									w.map.setTileId(player.txp + 1, player.typ, 2, 0);
									w.card((player.txp + 1) * 32, player.typ * 32, w.inert);
								}
							}
						}
						else
						{
							// Nothing adjacent, so the caption is cleared; draw re-sets the joker
							// caption each frame when one is adjacent.
							w.messageShow(null, null);
						}
					}
					if (mission != -1)
					{
						// Cross opens the mission's briefing as a TextBox that issues
						// World.CMD_LOAD_LEVEL with the mission index; with too few chips it shows
						// a refusal instead.
						if (cross)
						{
							if (TankStorage.getStorage().getOverworldCash() >= getCost(mission))
							{
								UIContainer.getContainer().push(new TextBox(missions[mission].message, missions[mission].person, w, World.CMD_LOAD_LEVEL, mission));
							}
							else
							{
								UIContainer.getContainer().push(new TextBox("You don't have enough chips to buy into this mission.", "Command", false, w));
							}
						}
						else
						{
							// Without cross, shows the mission summary. For River City (index 2)
							// this gives type Ground War, the special hand name when specialRank
							// is not -1, Buy $10, Win $5 ($0 once cleared), and its stored rank
							// letter.
							w.messageShow(missions[mission].name, "[" + missionTypes[missions[mission].missionType] + (missions[mission].specialRank != -1 ? " ]" + Evaluator.EVA.value_str[missions[mission].specialRank] : "") + ".\nBuy $" + getCost(mission) + ". Win $" + getWinnings(mission) + ". Rank " + TankStorage.getStorage().getMissionRankString(mission) + ".");
						}
					}
				}
				return true;
			}
		}
		
		/// <summary>
		/// Draws a 64x64 block from four 32-pixel sprites in a 2x2 grid: the left column uses 21
		/// and the right uses 22, with rows 0 and 1.
		/// </summary>
		private void drawSelectBack(int xp, int yp, EntityEngine.World w)
		{
			w.console.drawSprite(xp, yp, 21, 0);
			w.console.drawSprite(xp + 32, yp, 22, 0);
			w.console.drawSprite(xp, yp + 32, 21, 1);
			w.console.drawSprite(xp + 32, yp + 32, 22, 1);
		}
		
		/// <summary>
		/// Draws in map space, then screen space. The background fills the screen first, using a
		/// different sprite when another view is on top. The translation moves the tank's pixel
		/// position to screen centre; with a 960-wide console and tank x of 240, the x shift is
		/// 240.
		/// </summary>
		public override void draw(EntityEngine.World w)
		{
			w.console.resetTranslation();
			if (UIContainer.getContainer().isOnTop(this))
			{
				w.console.drawSprite(0, 0, w.console.width, w.console.height, 0, 31, false, false);
			}
			else
			{
				w.console.drawSprite(0, 0, w.console.width, w.console.height, 0, 30, false, false);
			}
			w.console.translate((int)(w.console.width / 2 - player.x), (int)(w.console.height / 2 - player.y));
			// Layers 0 and 1 are drawn only for the window from 10 tiles left to 10 right and 8 up
			// to 8 down of the tank.
			w.map.rawdraw(0, 0, 0, w.console, player.txp - 10, player.typ - 8, player.txp + 10, player.typ + 8);
			w.map.rawdraw(0, 0, 1, w.console, player.txp - 10, player.typ - 8, player.txp + 10, player.typ + 8);
			// Highlights the first adjacent mission, in the same up, down, left, right order that
			// update uses, with one sprite when cleared and another when not.
			if (w.map.getTileId(player.txp, player.typ - 1, 2) == 997)
			{
				if (TankStorage.getStorage().hasClearedMission(w.map.getTileId(player.txp, player.typ - 1, 3) - 1025))
				    w.console.drawSprite(player.txp * 32, (player.typ - 1) * 32, 6, 10);
				else
					w.console.drawSprite(player.txp * 32, (player.typ - 1) * 32, 6, 12);
			}
			else if (w.map.getTileId(player.txp, player.typ + 1, 2) == 997)
			{
				if (TankStorage.getStorage().hasClearedMission(w.map.getTileId(player.txp, player.typ + 1, 3) - 1025))
				    w.console.drawSprite(player.txp * 32, (player.typ + 1) * 32, 6, 10);
				else
					w.console.drawSprite(player.txp * 32, (player.typ + 1) * 32, 6, 12);
			}
			else if (w.map.getTileId(player.txp - 1, player.typ, 2) == 997)
			{
				if (TankStorage.getStorage().hasClearedMission(w.map.getTileId(player.txp - 1, player.typ, 3) - 1025))
				    w.console.drawSprite((player.txp - 1) * 32, player.typ * 32, 6, 10);
				else
					w.console.drawSprite((player.txp - 1) * 32, player.typ * 32, 6, 12);
			}
			else if (w.map.getTileId(player.txp + 1, player.typ, 2) == 997)
			{
				if (TankStorage.getStorage().hasClearedMission(w.map.getTileId(player.txp + 1, player.typ, 3) - 1025))
				    w.console.drawSprite((player.txp + 1) * 32, player.typ * 32, 6, 10);
				else
					w.console.drawSprite((player.txp + 1) * 32, player.typ * 32, 6, 12);
			}
			else
			{
				// With no mission beside the tank, shows the price of the first adjacent joker.
				// update clears the caption only when nothing is adjacent, so setting it here each
				// frame keeps it up.
				int joker;
				if (w.map.getTileId(player.txp, player.typ - 1, 4) != 0)
				{
					joker = w.map.getTileId(player.txp, player.typ - 1, 4) - 1025;
					w.messageShow("Joker", "Pay $" + jokerCosts[joker] + " to clear the Joker.");
				}
				else if (w.map.getTileId(player.txp, player.typ + 1, 4) != 0)
				{
					joker = w.map.getTileId(player.txp, player.typ + 1, 4) - 1025;
					w.messageShow("Joker", "Pay $" + jokerCosts[joker] + " to clear the Joker.");
				}
				else if (w.map.getTileId(player.txp - 1, player.typ, 4) != 0)
				{
					joker = w.map.getTileId(player.txp - 1, player.typ, 4) - 1025;
					w.messageShow("Joker", "Pay $" + jokerCosts[joker] + " to clear the Joker.");
				}
				else if (w.map.getTileId(player.txp + 1, player.typ, 4) != 0)
				{
					joker = w.map.getTileId(player.txp + 1, player.typ, 4) - 1025;
					w.messageShow("Joker", "Pay $" + jokerCosts[joker] + " to clear the Joker.");
				}
			}
			// Layer 5 covers tiles 5..10 by 15..20 with a y offset of min(0, -boatCounter). The
			// offset is -96 at the start of the intro, rises one pixel per frame to 0, and stays
			// at 0 once the counter goes negative.
			w.map.rawdraw(0, Math.Min(0, -boatCounter), 5, w.console, 5, 15, 10, 20);
			// On first run the tank stays hidden until the countdown reaches 0.
			if (!TankStorage.getStorage().firstRun || boatCounter <= 0) player.draw(w);
			Entity.drawAll(w.inert, w);
			// Joker cards are drawn over the tank and entities, in the same window as the map
			// layers.
			drawCards(w, player.txp - 10, player.typ - 8, player.txp + 10, player.typ + 8);
			// Returns to screen space so the chip pool, the select backing and the message UI stay
			// fixed while the map scrolls.
			w.console.resetTranslation();
			w.drawChipPool(false, true, true, TankStorage.getStorage().getOverworldCash(), 32, w.console.height - 64);

			drawSelectBack(10, -2, w);
			w.ticker();
			w.message();
			// One-shot fade: the flag is cleared as soon as the fade starts.
			if (w.fadefrom)
			{
				w.console.fadeFromBlack();
				w.fadefrom = false;
			}
		}
		
		/// <summary>
		/// Draws a card for each nonzero layer-4 tile in the window, clamped to the map bounds. pid
		/// is the tile id minus 1024, so any id from 1025 up counts. The two stacked sprites start
		/// 32 pixels above the tile, covering the tile above and the tile itself.
		/// </summary>
		private void drawCards(World w, int xstart, int ystart, int xend, int yend)
		{
			for (int y = Math.Max(0, ystart); y < Math.Min(w.map.Height, yend); y++) 
			{
				for (int x = Math.Max(0, xstart); x < Math.Min(w.map.Width, xend); x++) 
				{
					int pid = w.map.getTileId(x, y, 4) - 1024;
					if (pid > 0)
					{
						w.console.drawSprite(x * 32, y * 32 - 32, 14, 3);
						w.console.drawSprite(x * 32, (y + 1) * 32 - 32, 14, 4);
					}
				}
			}
		}

		/// <summary>
		/// Pays 5 chips for a first win and 0 once the mission is cleared.
		/// </summary>
		public static int getWinnings(int level)
		{
			if (TankStorage.getStorage().hasClearedMission(level)) return 0;
			else return 5;
		}
		
		/// <summary>
		/// Entry price rises by 5 per index: mission 0 is free and mission 4 costs 20.
		/// </summary>
		public static int getCost(int level)
		{
			return level * 5;
		}
	}
	
	/// <summary>
	/// Moves a Tank one tile at a time on the overworld grid. Each call slides it 4 pixels toward
	/// the centre of tile (txp, typ), horizontal before vertical, and a new direction is accepted
	/// only when it is exactly centred.
	/// </summary>
	public class TileTrackBehaviour : Behaviour
	{
		public const int ESCAPE_NEVER = -1;
		public const int ESCAPE_SOONER = 60;
		public const int ESCAPE_LATER = 200;
		
		public void Perform(Entity e, World wo, List<Behaviour> lbr, List<Entity> ler)
		{
			// The entity must be a Tank; the cast throws otherwise.
			Tank sel = (Tank)e;
			
			// A dead entity is added to ler but is still processed for the rest of this call.
			if (e.dead) 
			{
				ler.Add(e);
			}
			
			int speed = 4;
			
			// A tile centre is tile times 32 plus 16, so txp 7 gives x 240. The equality test
			// below passes only when x and y land exactly on that value in 4-pixel steps.
			if (sel.txp * 32 + 16 < sel.x)
				sel.x -= speed;
			else if (sel.txp * 32 + 16 > sel.x)
				sel.x += speed;
			else if (sel.typ * 32 + 16 < sel.y)
				sel.y -= speed;
			else if (sel.typ * 32 + 16 > sel.y)
				sel.y += speed;
			
			if (sel.typ * 32 + 16 == sel.y
				&& sel.txp * 32 + 16 == sel.x) 
			{
				// Directions use Down (held), so holding a button walks tile after tile; priority
				// is up, down, left, right.
				bool up = Input2.GamePad0.Up.Down;
				bool down = Input2.GamePad0.Down.Down;
				bool left = Input2.GamePad0.Left.Down;
				bool right = Input2.GamePad0.Right.Down;
				bool cross = Input2.GamePad0.Cross.Press;
				bool circle = Input2.GamePad0.Circle.Press;
				
				// A move is allowed only into a cell whose layer-2 tile is 0, which is why
				// clearing a joker also zeroes layer 2.
				if (up && wo.map.getTileId(sel.txp, sel.typ - 1, 2) == 0) 
				{
					sel.typ--;
					sel.setDirection(Tank.UP);
				}
				else if (down && wo.map.getTileId(sel.txp, sel.typ + 1, 2) == 0) 
				{
					sel.typ++;
					sel.setDirection(Tank.DOWN);
				}
				else if (left && wo.map.getTileId(sel.txp - 1, sel.typ, 2) == 0) 
				{
					sel.txp--;
					sel.setDirection(Tank.LEFT);
				}
				else if (right && wo.map.getTileId(sel.txp + 1, sel.typ, 2) == 0) 
				{
					sel.txp++;
					sel.setDirection(Tank.RIGHT);
				}

				// The centred tile is written to TankStorage on every centred frame, in memory
				// only; it reaches the save file when persist is called.
				TankStorage.getStorage().setMap(sel.txp, sel.typ);
			}
		}
	}
}
