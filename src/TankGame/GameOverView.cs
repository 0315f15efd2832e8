/*
 * End-of-battle results panel. The constructor settles the outcome once: a lost game shows Failure
 * and rank F. Otherwise a rank is computed and, outside skirmish, the cash and mission progress
 * are stored and persisted. draw slides the panel up from the bottom as counter rises to
 * appearTime. After Cross, update runs the counter back down and then replaces the whole UI stack
 * with the next screen.
 */
using System;
using EntityEngine;
using ConsoleEngine;
using UIEngine;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace TankGame
{
    public class GameOverView : UIComponent
    {
        /// <summary>
        /// Mission payout from MapView.getWinnings; it is shown as won only when gv.isGameWon
        /// holds.
        /// </summary>
        private int winnings = 0;

        private string missionName;
        private string rank;
        private int padding = 4;

        private GameView gv;

        private int counter = 0;
        /// <summary>
        /// Number of update calls that the slide-in and the slide-out each take.
        /// </summary>
        private float appearTime = 20.0f;

        private string outcome = "Success";

        private bool done = false;

        public GameOverView(GameView gv, World w) 
        {
            w.tickerSay(null);            
            this.missionName = MapView.missions[w.levelNumber].name;
            this.winnings = MapView.getWinnings(w.levelNumber);
            this.gv = gv;

            // Blocks the game view while the results are showing.
            gv.block = true;
            rank = "?";

            
            if (gv.isGameLost(w))
            {
                this.outcome = "Failure";
                this.rank = "F";                
            }
            else
            {
                // Starts from the best rank and subtracts one for losing more hands than were won,
                // one per player vehicle lost and one per five turns. With 2 vehicles lost, 12
                // turns and more hands lost than won, the result is RANK_SSS minus 5.
                int rank = TankStorage.RANK_SSS;
                if (gv.handsWon < gv.handsLost)
                    rank--;

                rank -= gv.playerDestroyed;
                rank -= gv.turnsTaken / 5;
                // The local int shadows the string field: missionCleared receives the number,
                // while the field holds its display string.
                this.rank = TankStorage.getStorage().getRankString(rank);

                // Skirmish results are never paid out or saved.
                if (!gv.skirmish)
                {
                    w.tickerSay("Earned $"+winnings+".");
                    TankStorage.getStorage().addOverworldCash(winnings);
                    TankStorage.getStorage().missionCleared(w.levelNumber, rank);
                    TankStorage.getStorage().persist();
                }                                
            }            
        }

        public override void draw(World wo)
        {
            wo.console.resetTranslation();
            int h = wo.console.height;
            int w = wo.console.width;
            wo.console.drawSprite(0, 0, w, h, 0, 29);

            // counter/appearTime is float division, so at counter 10 of 20 the panel is shifted
            // down by h/2, and at 20 it sits in place.
            int s = (int)Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(h, 0, counter / appearTime);

            wo.console.translate(0, s);

            wo.plates.rawdraw(0, -16, 27, wo.console);
            
            int sw = wo.measureString(missionName);
            wo.drawString((w - sw) / 2, h - 160 - 64 + padding, missionName);

            sw = wo.measureString(outcome);
            wo.drawString((w - sw) / 2, h - 128 - 64 + 10, outcome);

            if (gv.skirmish)
            {
                wo.drawString(64, h - 128, "" + gv.enemyDestroyed + " Vehicles destroyed.\n" + gv.playerDestroyed+" Vehicles lost.");
                // Turns are displayed one higher than turnsTaken.
                wo.drawString(256, h - 128, "" + (gv.turnsTaken + 1)+" Turns taken.\n" +gv.handsWon+" Hands won.\n"+gv.handsLost+" Hands lost.");
            }
            else
            {
                wo.drawString(64, h - 128, "$" + MapView.getCost(wo.levelNumber) + " buy in.\n$" + (this.gv.isGameWon(wo) ? winnings : 0) + " won.\n" + gv.enemyDestroyed + " Vehicles destroyed.\n" + gv.playerDestroyed+" Vehicles lost.");
                wo.drawString(256, h - 128, "" + (gv.turnsTaken + 1)+" Turns taken.\n" + gv.handsWon + " Hands won.\n" + gv.handsLost+" Hands lost.");
            }

            

            string str = "Rank "+rank;
            sw = wo.measureString(str);
            wo.drawString((w - sw) / 2, h - 64 + 10, str);
        }

        public override bool update(World w)
        {
            // After confirmation the counter runs back from appearTime to zero, sliding the panel
            // away before the next screen is chosen.
            if (done)
            {
                counter--;
                if (counter <= 0)
                {
                    w.console.fadeToBlack();
                    w.fadefrom = true;
                    // Flushing first leaves the pushed screen as the only component.
                    UIContainer.getContainer().flush();
                    if (gv.skirmish)
                    {
                        UIContainer.getContainer().push(new SplashView(w));
                    }
                    else if (w.levelNumber == 30)
                    {
                        UIContainer.getContainer().push(new PresidentView("Good afternoon...\n...\nAs you know the liberation of the enemy state was a success...\nThe search for weapons of mass destruction is ongoing and we are confident that they will be found.\n...\nThat is all for today...\nI'm afraid there is no time for questions...", w, World.CMD_LOAD_MAP));
                    }
                    else
                    {
                        UIContainer.getContainer().push(new MapView(w));
                    }                    
                }
                return true;
            }
            else
            {
                // Cross is ignored until the slide-in finishes.
                if (counter < appearTime) counter++;
                else if (Sce.PlayStation.HighLevel.GameEngine2D.Base.Input2.GamePad0.Cross.Press)
                {
                    w.console.play(ConsoleCore.S_TONE_GOOD);
                    done = true;                    
                }
                return true;
            }
        }
    }
}
