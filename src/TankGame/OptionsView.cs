/*
 * Options menu with a music toggle and a Back entry. It slides in like the other panels, and Up
 * and Down move the cursor cp between 0 and max. Choosing Back slides the panel out and pops it
 * from the UI container. Toggling music leaves the menu open.
 */
using System;
using EntityEngine;
using UIEngine;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace TankGame
{
    public class OptionsView : UIComponent
    {
        /// <summary>
        /// Selected row: 0 is Music, 1 is Back.
        /// </summary>
        private int cp = 0;
        private int padding = 4;

        private int counter = 0;
        private float appearTime = 20.0f;

        private int max = 1;

        private bool done = false;

        public OptionsView(World w)
        {
            
        }

        public override void draw(World wo)
        {
            wo.console.resetTranslation();
            int h = wo.console.height;
            int w = wo.console.width;
            wo.console.drawSprite(0, 0, w, h, 0, 29);

            // The offset goes from the full screen height down to 0 as counter rises to
            // appearTime.
            int s = (int)Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(h, 0, counter / appearTime);

            wo.console.translate(0, s);

            wo.plates.rawdraw(0, -16, 28, wo.console);

            string str = "Options";
            wo.drawString((w - wo.measureString(str)) / 2, 49, str);

            str = "Options";
            wo.drawString((w - wo.measureString(str)) / 2, 186, str);

            wo.drawString(192, 80, "Music " + (wo.console.musicON ? "ON" : "OFF"));
            wo.drawString(192, 96, "Back");

            // Cursor y is 96 + cp*16 - 31, giving 65 or 81, which is 15 above the row text at 80
            // or 96.
            wo.console.drawSprite(160, 96 + cp * 16 - 31, 2, 31);

            wo.drawString(160, 138, AppMain.version);
            wo.drawString(160, 156, AppMain.err);
        }

        private void drawSelect(int xp, int yp, World w)
        {
            w.console.drawSprite(xp - 32, yp, 21, 2);
            w.console.drawSprite(xp, yp, 22, 2);
        }

        public override bool update(World w)
        {
            // Slide-out: counter falls back from appearTime, and the view pops itself at zero.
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

                // Up and Down work even while the panel is still sliding in.
                if (Input2.GamePad0.Up.Press)
                    if (cp > 0)
                        cp--;

                if (Input2.GamePad0.Down.Press)
                    if (cp < max)
                        cp++;

                if (counter < appearTime) counter++;
                else if (Input2.GamePad0.Cross.Press)
                {
                    switch (cp)
                    {
                        case 0:
                            // Returns at once so the menu stays open for further toggles.
                            w.console.toggleMusic();
                            return true;
                        case 1:                            
                            done = true;
                            break;
                        case 2:
                            break;
                    }
                }
                return true;
            }
        }
    }
}
