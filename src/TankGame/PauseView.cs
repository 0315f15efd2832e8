/*
 * In-battle pause menu offering Resume, End Turn and Escape. Construction blocks the game view and
 * plays a tone. The chosen row is acted on only after the panel has slid back out; the view then
 * pops itself and unblocks the game view. Escape does not end the battle directly but opens a
 * confirmation dialog.
 */
using System;
using EntityEngine;
using ConsoleEngine;
using UIEngine;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace TankGame
{
    public class PauseView : UIComponent
    {
        private GameView gv;
        /// <summary>
        /// Selected row: 0 Resume, 1 End Turn, 2 Escape, bounded by max.
        /// </summary>
        private int cp = 0;
        private int padding = 4;

        private int counter = 0;
        private float appearTime = 20.0f;

        private int max = 2;

        private bool done = false;

        public PauseView(GameView gv,World w)
        {
            this.gv = gv;
            gv.block = true;
            w.console.play(ConsoleCore.S_TONE_GOOD);
        }

        public override void draw(World wo)
        {
            wo.console.resetTranslation();
            int h = wo.console.height;
            int w = wo.console.width;
            wo.console.drawSprite(0, 0, w, h, 0, 29);

            int s = (int)Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(h, 0, counter / appearTime);

            wo.console.translate(0, s);

            wo.plates.rawdraw(0, -16, 28, wo.console);

            string str = "Pause";
            wo.drawString((w - wo.measureString(str)) / 2, 49, str);

            str = "Turn " + wo.gv.turnsTaken;
            wo.drawString((w - wo.measureString(str)) / 2, 186, str);

            wo.drawString(192, 80, "Resume Battle");
            wo.drawString(192, 96, "End Turn");
            wo.drawString(192, 112, "Escape Battle");

            wo.drawString(160, 138, "[" + MapView.missionTypes[MapView.missions[wo.levelNumber].missionType]);

            // A specialRank of -1 means the mission has none; any other value indexes
            // Evaluator.EVA.value_str.
            if (MapView.missions[wo.levelNumber].specialRank == -1)
            {
                wo.drawString(160, 156, "]None");    
            }
            else
            {
                wo.drawString(160, 156, "]" + Evaluator.EVA.value_str[MapView.missions[wo.levelNumber].specialRank]);
            }
            

            // Cursor y values 65, 81 and 97 sit 15 above the three rows at 80, 96 and 112.
            wo.console.drawSprite(160, 96 + cp * 16 - 31, 2, 31);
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
                    // Resume needs no action beyond the pop and unblock below.
                    switch (cp)
                    {
                        case 0:
                            break;
                        case 1:
                            w.gv.endTurn(w);
                            break;
                        case 2:
                            // The escape prompt passes CMD_MENU for skirmish and CMD_LOAD_MAP for a
                            // campaign. Each command is handled by World.handle.
                            if (gv.skirmish)
                            {
                                UIEngine.UIContainer.getContainer().push(new YesNoView(w, "Escape?", World.CMD_MENU));
                            }
                            else
                            {
                                UIEngine.UIContainer.getContainer().push(new YesNoView(w, "Escape?", World.CMD_LOAD_MAP));
                            }
                            
                            break;
                    }
                    // Runs after the chosen action, whichever row was picked, and hands input back
                    // to the game view.
                    UIContainer.getContainer().pop(this);
                    this.gv.block = false;
                }
                return true;
            }
            else
            {

                // Cursor moves play a sound only when the row actually changes; presses at either
                // end are silent.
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

                // A selection is confirmed only once the slide-in has completed.
                if (counter < appearTime) counter++;
                else if (Input2.GamePad0.Cross.Press)
                {                    
                    done = true;
                    w.console.play(ConsoleCore.S_TONE_GOOD);
                }
                return true;
            }
        }
    }
}
