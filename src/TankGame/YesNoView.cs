/*
 * Confirmation dialog showing a message with Yes and No choices. Cross slides it out; when the
 * slide-out ends it pops itself. If Yes was chosen and a command was given, it then passes that
 * command to World.handle. A command of -1 makes the dialog do nothing beyond closing.
 */
using System;
using EntityEngine;
using ConsoleEngine;
using UIEngine;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace TankGame
{
    public class YesNoView : UIComponent
    {
        private const String yes = "Yes";
        private const String no = "No";

        private String message;
        /// <summary>
        /// 0 is Yes and 1 is No; the cursor starts on Yes.
        /// </summary>
        private int cp = 0;
        private int padding = 4;

        private int counter = 0;
        private float appearTime = 20.0f;

         /// <summary>
         /// -1 means no command is sent on Yes.
         /// </summary>
         private int command = -1;

        private int max = 1;

        private bool done = false;

        public YesNoView(World w, String message, int command)
        {
            this.message = message;
            this.command = command;
        }

        public override void draw(World wo)
        {
            wo.console.resetTranslation();
            int h = wo.console.height;
            int w = wo.console.width;
            wo.console.drawSprite(0, 0, w, h, 0, 29);

            int s = (int)Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(h, 0, counter / appearTime);

            wo.console.translate(0, s);

            wo.plates.rawdraw(0, -16, 29, wo.console);

            wo.drawString((w - wo.measureString(yes)) / 2, 106, yes);
            wo.drawString((w - wo.measureString(no)) / 2, 126, no);

            wo.drawString((w - wo.measureString(message)) / 2, 154, message);
           
            // Cursor y is 91 or 111, which is 15 above the Yes and No text at 106 and 126.
            wo.console.drawSprite(192, 96 + cp * 20 - 5, 2, 31);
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

                    // The dialog is popped before the command runs, so the handler acts with this
                    // view already gone.
                    UIContainer.getContainer().pop(this);
                    if(this.command != -1 && cp == 0)                    
                        w.handle(command, -1, w);                    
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

                // Both answers are confirmed with Cross and the same tone; only cp decides the
                // effect.
                if (counter < appearTime) counter++;
                else if (Input2.GamePad0.Cross.Press)
                {
                    w.console.play(ConsoleCore.S_TONE_GOOD);
                    done = true;

                }
                return true;
            }
        }
    }
}
