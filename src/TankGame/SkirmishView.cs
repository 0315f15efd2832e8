/*
 * Skirmish setup screen where the player picks a map and how many of each vehicle type both sides
 * get. Up and Down move the cursor over eight rows. Left and Right change the value on the
 * selected row, with a happy or sad sound reporting whether the change was accepted. Launch builds
 * a GameView, deploys an identical force for side 0 and side 1, and replaces the UI stack with it.
 * Cancel slides the panel out and pops it. The combined count of the four unit types stays between
 * 1 and 8.
 */
using System;
using EntityEngine;
using ConsoleEngine;
using UIEngine;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace TankGame
{
    public class SkirmishView : UIComponent
    {
        /// <summary>
        /// Row index: 0 map, 1 to 4 unit counts, 5 MCV, 6 Launch, 7 Cancel.
        /// </summary>
        private int cp = 0;
        private int counter = 0;
        private float appearTime = 20.0f;

        private int max = 7;

        /// <summary>
        /// Index into MapView.missions, also passed to GameView as the map.
        /// </summary>
        private int map = 0;
        /// <summary>
        /// Per-side unit counts; the defaults total 6.
        /// </summary>
        private int apc = 3;
        private int heavy = 1;
        private int rocket = 1;
        private int light = 1;
        /// <summary>
        /// When true, each side also gets one MCV, and the GameView's mcvBattle is set.
        /// </summary>
        private bool mcv = false;

        private bool done = false;

        public SkirmishView(World w)
        {
            
        }

        public override void draw(World wo)
        {
            wo.console.resetTranslation();
            int h = wo.console.height;
            int w = wo.console.width;
            wo.console.drawSprite(0, 0, w, h, 0, 29);

            int s = (int)Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(h, 0, counter / appearTime);

            wo.console.translate(0, s);

            wo.plates.rawdraw(0, -16, 30, wo.console);

            string str = "Skirmish";
            wo.drawString((w - wo.measureString(str)) / 2, 17, str);

            int x = 152;

            wo.drawString(x, 48, "Map '" + MapView.missions[map].name+"'");
            wo.drawString(x, 72, "APCs####..."+apc);
            wo.drawString(x, 88, "Light Tanks##..." + light);
            wo.drawString(x, 104, "Heavy Tanks##..." + heavy);
            wo.drawString(x, 120, "Rocket Ranks##..." + rocket);
            wo.drawString(x, 136,"MCV####..." + (mcv?"Yes":"No"));
            wo.drawString(x,160,"Launch");
            wo.drawString(x,176,"Cancel");            

            // The offset adds 8 after the map row and 8 more from Launch on, to follow gaps in the
            // layout. cp 0 gives 33, cp 1 gives 57 and cp 6 gives 145, each 15 above its row's
            // text.
            wo.console.drawSprite(120, 64 + cp * 16 - 31+ 8*(cp>5?1:0)+ 8*(cp>0?1:0), 2, 31);
        }

        private void drawSelect(int xp, int yp, World w)
        {
            w.console.drawSprite(xp - 32, yp, 21, 2);
            w.console.drawSprite(xp, yp, 22, 2);
        }

        public override bool update(World w)
        {
            if (done)
            {
                counter--;
                if (counter <= 0)
                {
                    UIContainer.getContainer().pop(this);
                }
                return true;
            }
            else
            {

                if (Input2.GamePad0.Up.Press)
                {                    
                    if (cp > 0)
                    {
                        cp--;
                        w.console.happy();
                    }
                }

                if (Input2.GamePad0.Down.Press)                
                {                    
                    if (cp < max)
                    {
                        cp++;
                        w.console.happy();
                    }
                }

                // Left and Right sit in the same else-if chain, so they are read only after the
                // slide-in and on frames without a Cross press.
                if (counter < appearTime) counter++;
                else if (Input2.GamePad0.Cross.Press)
                {
                    // Rows 0 to 5 ignore Cross; only Launch and Cancel act on it.
                    switch (cp)
                    {
                        case 6:
                            w.console.play(ConsoleCore.S_TONE_GOOD);
                            w.console.crazyFadeToBlack();
                            w.fadefrom = true;
                            GameView gv = new GameView(w, map, true);
                            gv.mcvBattle = mcv;
                            // Each pass deploys one tank for side 0 and one for side 1, so both
                            // armies match; 3 APCs means six APC tanks are placed.
                            for (int l = 0; l < apc; l++)
                            {
                                gv.setTankDeployPosition(w, new Tank(0, Tank.TANK_TYPE_APC));
                                gv.setTankDeployPosition(w, new Tank(1, Tank.TANK_TYPE_APC));
                            }
                            for (int l = 0; l < light; l++)
                            {
                                gv.setTankDeployPosition(w, new Tank(0, Tank.TANK_TYPE_LIGHT));
                                gv.setTankDeployPosition(w, new Tank(1, Tank.TANK_TYPE_LIGHT));
                            }
                            for (int l = 0; l < heavy; l++)
                            {
                                gv.setTankDeployPosition(w, new Tank(0, Tank.TANK_TYPE_HEAVY));
                                gv.setTankDeployPosition(w, new Tank(1, Tank.TANK_TYPE_HEAVY));
                            }
                            for (int l = 0; l < rocket; l++)
                            {
                                gv.setTankDeployPosition(w, new Tank(0, Tank.TANK_TYPE_ROCKET));
                                gv.setTankDeployPosition(w, new Tank(1, Tank.TANK_TYPE_ROCKET));
                            }
                            if (mcv)
                            {
                                gv.setTankDeployPosition(w, new Tank(0, Tank.TANK_TYPE_MCV));
                                gv.setTankDeployPosition(w, new Tank(1, Tank.TANK_TYPE_MCV));
                            }         
                            
                            
                            
                            // Flushing drops this menu and everything beneath it before the battle
                            // is pushed.
                            UIContainer.getContainer().flush();
                            UIContainer.getContainer().push(gv);
                            w.inert.Clear();
                            w.toBeAddedToInert.Clear();
                            // Skirmish opponents always use the Enemy profile.
                            PlayerProfile.loadPlayerProfile("Enemy");
                            break;
                        case 7:
                            w.console.play(ConsoleCore.S_TONE_BAD);
                            done = true;
                            break;
                    }
                }
                else if (Input2.GamePad0.Left.Press)
                {
                    switch (cp)
                    {
                        case 0:
                            if (map > 0)
                            {
                                map--;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 1:
                           // hasTanks requires a total above 1, so the last remaining unit cannot
                           // be removed; the sad sound marks a refused change.
                           if (apc > 0 && hasTanks())
                            {
                                apc--;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 2:
                            if (light > 0 && hasTanks())
                            {
                                light--;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 3:
                            if (heavy > 0 && hasTanks())
                            {
                                heavy--;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 4:
                            if (rocket > 0 && hasTanks())
                            {
                                rocket--;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 5:
                            // MCV is a plain flag, so Left always clears it and always plays the
                            // accept sound.
                            w.console.happy();
                            mcv = false;
                            break;
                    }
                }
                else if (Input2.GamePad0.Right.Press)
                {
                    switch (cp)
                    {
                        case 0:
                            // The map index stops at the last entry of MapView.missions.
                            if (map < MapView.missions.Length-1)
                            {
                                map++;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 1:
                           // Each type is capped at 8, and the total by tooFewTanks. With the
                           // defaults 3+1+1+1=6, two more increments are accepted across any rows
                           // before further presses are refused.
                           if (apc < 8 && tooFewTanks())
                            {
                                apc++;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 2:
                            if (light < 8 && tooFewTanks())
                            {
                                light++;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 3:
                            if (heavy < 8 && tooFewTanks())
                            {
                                heavy++;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 4:
                            if (rocket < 8 && tooFewTanks())
                            {
                                rocket++;
                                w.console.happy();
                            }
                            else
                            {
                                w.console.sad();
                            }
                            break;
                        case 5:
                            w.console.happy();
                            mcv = true;
                            break;
                    }
                }

                return true;
            }
        }

        private bool hasTanks()
        {
            // Total of the four counted types, not counting the MCV.
            return apc + light + heavy + rocket > 1;
        }

        private bool tooFewTanks()
        {
            return apc + light + heavy + rocket < 8;
        }
    }
}
