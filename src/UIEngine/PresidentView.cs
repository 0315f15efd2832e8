/*
 * Paged speech screen that types out its text and ends by issuing a command. The text is split
 * into pages no wider than 288 measured units, and each page stops at a newline. draw reveals the
 * current page a few characters per frame over an animated background. update turns the page on
 * Cross once the page is fully shown, or at once on Start. After the last page the command goes to
 * World.handle and the view pops itself.
 */
using System;
using System.Linq;
using EntityEngine;
using ConsoleEngine;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace UIEngine
{
    public class PresidentView : UIComponent
    {
        /// <summary>
        /// The current page is text.Substring(start, len).
        /// </summary>
        private int start;
        private int len;
        private String text;
        private int command;
        private int val;
        private String name;
        private int padding = 4;
        /// <summary>
        /// Characters of the page revealed so far; it can run past len, which Math.Min caps.
        /// </summary>
        private int showing = 0;
        private int frame = 0;
        private int counter = 0;
        private float appearTime = 10.0f;

        private bool low = false;

        /// <summary>
        /// The first page is laid out here, so draw has a valid start and len from the first frame.
        /// </summary>
        public PresidentView(string text, World wo, int command)
        {
            this.text = text;
            this.command = command;
            
            nextPage(wo);
        }

        public override void draw(World wo)
        {
            wo.console.resetTranslation();
            int h = wo.console.height;
            int w = wo.console.width;

            // The background frame cycles through 35, 36 and 37, changing every 10 world frames.
            wo.plates.rawdraw(0, 0, 35+(wo.frames/10)%3, wo.console);
            // Holding Cross doubles the reveal speed.
            int speed = Input2.GamePad0.Cross.Down ? 2 : 1;
            wo.drawString(32, (wo.console.height - 160) + padding, text.Substring(start, System.Math.Min(showing+=speed, len)));
            if (showing >= len)
            {
                if (UIContainer.getContainer().isOnTop(this))
                {
                    frame++;
                    // The continue marker blinks, visible on 3 of every 8 frames, and only while
                    // this view is on top.
                    if ((wo.frames % 8) > 4)
                        wo.console.drawSpriteSmall(wo.console.width - 160 - 10, wo.console.height - 128 - 10, 36, 32);
                }
            }
            
            

            // When the previous screen set fadefrom, this view fades in and starts the map music
            // once, then clears the flag.
            if (wo.fadefrom)
            {
                wo.console.stopMusic();                
                wo.fadefrom = false;
                wo.console.fadeFromBlack();
                wo.console.playMapMusic();
            }
        }

        private void nextWord()
        {
            do
            {
                // Extends len by at least one character, then on to the next space or newline.
                this.len++;
            } while (start + len < text.Length && text[start + len] != ' ' && text[start+len] != '\n');
        }

        private void undoLastWord()
        {
            do
            {
                this.len--;
            } while (text[start + len] != ' ');
        }

        /// <summary>
        /// Returns true when no text is left, and false when a new page was laid out. For text
        /// starting "Good afternoon...\n", the first page grows word by word until the newline at
        /// index 17, giving "Good afternoon..."; the next call skips that newline and starts at 18.
        /// </summary>
        private bool nextPage(World wo)
        {
            if (start + len < text.Length)
            {
                start += len;
                len = 0;
                this.showing = 0;
                if ((text[start] == ' ') || (text[start] == '\n')) start++;

                do
                {
                    nextWord();
                } while (start+len < text.Length && wo.measureString(text.Substring(start, len)) < 288 && text[start + len] != '\n');
                

                // Words are added while the width is under 288, so the last one can overshoot; if
                // it does, it is removed again.
                if (wo.measureString(text.Substring(start, len)) > 288)
                    undoLastWord();
            }
            else
            {                
                return true;
            }
            return false;
        }

        public override bool update(World w)
        {
            // Start skips the reveal and turns the page immediately.
            if ((Input2.GamePad0.Cross.Press && showing >= len) || Input2.GamePad0.Start.Press)
            {
                w.console.play(ConsoleCore.S_TONE_A);
                if (nextPage(w))
                {            
                    if (command != -1)
                    {                        
                        w.handle(command, val, w);                        
                    }
                    UIContainer.getContainer().pop(this);
                }
            }
            return true;
        }
    }
}
