/*
 * Screens that UIContainer stacks, each driven by update for input and draw for rendering, both
 * receiving the World for its console and drawing helpers. OptionsList is a vertical menu that
 * passes the chosen command and value to a CommandHandler. TextBox splits a long string into lines
 * of at most 288 px with World.measureString, reveals each line a few characters per frame, slides
 * in and out, and either closes itself or sends a command to World.handle when finished. ListBox
 * re-wraps its whole text into a framed box on every draw and closes on a button press. All input
 * is read as single-frame presses from Input2.GamePad0.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;
using TankGame;
using ConsoleEngine;
using EntityEngine;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace UIEngine
{
    public abstract class UIComponent
    {
        protected UIComponent()
        {
        }

        /// <summary>
        /// OptionsList and ListBox always return true. TextBox returns false only while it is
        /// sliding out after finishing.
        /// </summary>
        public abstract bool update(World w);
        public abstract void draw(World w);
    }

    public class OptionsList : UIComponent
    {
        private int position;
        /// <summary>
        /// Receives the selected option's command and val when Cross is pressed.
        /// </summary>
        private CommandHandler ch;
        private int padding = 4;
        private int frame = 0;

        public bool canDismiss = true;

        class Command{
            public int command;
            public int val;
            public string text;

            public Command(int command, int val, string text)
            {
                this.command = command;
                this.text = text;
                this.val = val;
            }
        }
        private List<Command> commands = new List<Command>();

        public OptionsList(CommandHandler ch)
        {
            this.ch = ch;
        }

        public OptionsList(CommandHandler ch, bool canDismiss)
        {
            this.ch = ch;
            this.canDismiss = canDismiss;
        }

        /// <summary>
        /// Options are shown in the order they are added, and position indexes this list.
        /// </summary>
        public void AddOption(string text, int command, int val)
        {
            commands.Add(new Command(command, val, text));
        }

        public override void draw(World wo)
        {
            // draw the box
            var y = 144 - (2 + commands.Count) * 8;
            // The box is 20 tiles wide and options plus two rows tall, bottom-anchored at y=144.
            // With 3 options, y = 144 - 5*8 = 104.
            wo.drawBox(0, y, 20, 2 + commands.Count);
            // one option a row inside the border, the marker beside the chosen one
            for (int i = 0; i < commands.Count; i++)
                wo.drawString(wo.console.tile_s * 2, y + (i + 1) * wo.console.tile_s + padding, commands[i].text);
            wo.console.drawSprite(wo.console.tile_s, y + (position + 1) * wo.console.tile_s, 2, 31);

            // The blinking prompt shows only while this menu is the top component. It switches
            // sprite every fifth frame, and frame advances only then.
            if (UIContainer.getContainer().isOnTop(this))
            {
                frame++;
                wo.console.drawSprite(wo.console.width - 12, wo.console.height - 12, 18 + (frame % 5 != 0 ? 0 : 1), 6);
            }
        }

        /// <summary>
        /// Several buttons can act in the same frame: Cross runs the command at the current
        /// position before Down or Up moves it. Up and Down clamp position to 0..Count-1. Circle
        /// closes the menu only when canDismiss is true.
        /// </summary>
        public override bool update(World w)
        {
            if (Input2.GamePad0.Cross.Press)
            {
                // do command
                ch.handle(commands[position].command, commands[position].val, w);
            }
            if (Input2.GamePad0.Circle.Press)
            {
                if (canDismiss)
                    UIContainer.getContainer().pop(this);
            }
            if (Input2.GamePad0.Down.Press)
            {
                if (position < commands.Count - 1)
                    position++;
            }
            if (Input2.GamePad0.Up.Press)
            {
                if (position > 0)
                    position--;
            }
            return true;
        }
    }

    public class TextBox : UIComponent
    {
        /// <summary>
        /// start and len mark the current line within text. showing is how many of its characters
        /// are revealed. counter drives the slide from 0 to appearTime. done means the box is
        /// sliding out.
        /// </summary>
        private int start;
        private int len;
        private string text;
        private int command;
        private int val;
        private string name;
        private int padding = 4;
        private int showing = 0;
        private int frame = 0;
        private int counter = 0;
        private float appearTime = 10;
        private bool low = false;
        private bool done = false;


        /// <summary>
        /// A command of -1 means no callback. Each constructor computes the first line straight
        /// away. Only the four-argument form sets low, and only the five-argument form sets val,
        /// which otherwise defaults to 0.
        /// </summary>
        public TextBox(string text, World wo)
        {
            this.text = text;
            this.command = -1;
            nextPage(wo);
        }

        public TextBox(string text, World wo, int command)
        {
            this.text = text;
            this.command = command;
            nextPage(wo);
        }

        public TextBox(string text, string name,  bool low, World wo)
        {
            this.text = text;
            this.command = -1;
            this.name = name;
            this.low = low;
            nextPage(wo);
        }


        public TextBox(string text, string name, World wo, int command, int val)
        {
            this.val = val;
            this.text = text;
            this.command = command;
            this.name = name;
            nextPage(wo);
        }

        public override void draw(World wo)
        {
            wo.console.resetTranslation();
            wo.console.drawSprite(0, 0, wo.console.width, wo.console.height, 0, 29, false, false);
            
            // The box slides in from the right: at counter 5 of 10, x is half the screen width.
            var x = (int)Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Lerp(wo.console.width, 0, counter / appearTime);
            wo.console.translate(x, (low == true ? 96 : 0));


            var speed = Input2.GamePad0.Cross.Down ? 2 : 1;
            wo.plates.rawdraw(0, 0 - 16, 13, wo.console, 0, 0, 20, 20);
            // showing grows inside this call, by 1 per draw or 2 while Cross is held; Min keeps
            // the substring within the line.
            wo.drawString(32, wo.console.height - 160 + padding, text.Substring(start, System.Math.Min(showing = showing + speed, len)));
            if (showing >= len && UIContainer.getContainer().isOnTop(this))
            {
                frame++;
                
                if (wo.frames % 8 > 4)
                    wo.console.drawSpriteSmall(wo.console.width - 160 - 10, wo.console.height - 128 - 10, 36, 32);
            }

            if (name != null)
            {
                wo.plates.rawdraw(0, 0 - 16, 14, wo.console, 0, 0, 20, 20);
                var c = 0;

                // Speaker names map to portrait offsets; a name not listed uses the same offset as
                // the first entry.
                if (name.Equals("Baz")) c = 0;
                else if (name.Equals("Wolfgang")) c = 1;
                else if (name.Equals("Thomas")) c = 2;
                else if (name.Equals("Charles")) c = 3;
                else if (name.Equals("Len")) c = 4;
                else if (name.Equals("Vincent")) c = 5;
                else if (name.Equals("Amanda")) c = 6;
                else if (name.Equals("Kate")) c = 7;
                else if (name.Equals("Fiona")) c = 8;
                else if (name.Equals("Sally")) c = 9;
                else if (name.Equals("Command")) c = 19;

                wo.plates.rawdraw(0, 0 - 24, 15 + c, wo.console, 0, 0, 20, 20);
                wo.drawString(wo.console.width - 96, wo.console.height - 128 - 16, name);
            }
        }

        /// <summary>
        /// Grows len by at least one character and stops before the next space or newline, or at
        /// the end of text.
        /// </summary>
        private void nextWord()
        {
            do
            {
                len++;
            } while (start + len < text.Length && text[start + len] != ' ' && text[start + len] != '\n');
        }

        /// <summary>
        /// Shrinks len back to the previous space, so a word that overflowed moves to the next
        /// line.
        /// </summary>
        private void undoLastWord()
        {
            do
            {
                len--;
            } while (text[start + len] != ' ');
        }

        /// <summary>
        /// Returns true when no text remains, which the caller treats as finished. Otherwise it
        /// skips one leading space or newline and adds words while the line is under 288 px and not
        /// at a newline. It then drops the last word if that pushed the width past 288.
        /// </summary>
        private bool nextPage(World wo)
        {
            if (start + len >= text.Length) return true;
            start += len;
            len = 0;
            showing = 0;
            if (text[start] == ' ' || text[start] == '\n') start++;
            do
            {
                nextWord();
            } while (start + len < text.Length && wo.measureString(text.Substring(start, len)) < 288 && text[start + len] != '\n');
            if (wo.measureString(text.Substring(start, len)) > 288)
                undoLastWord();
            return false;
        }

        public override bool update(World w)
        {
             
            // Start skips the rest of the box. With a command, that command runs immediately.
            // Without one, the box just begins sliding out.
            if (Input2.GamePad0.Start.Press)
            {
                if (command != -1)
                {
                    w.handle(command, val, w);
                }
                else
                {
                    done = true;
                }
                return true;
            }
            else if (done)
            {
                // counter runs back down so the box slides out, and the box is popped once it
                // reaches 0.
                counter--;
                if (counter <= 0)
                {
                    UIContainer.getContainer().pop(this);
                }
                return false;
            }
            else
            {
                // appearTime/5 is 2, so the message sound plays on the third update of the
                // slide-in.
                if (counter == appearTime / 5)
                    w.console.playOnce(ConsoleCore.S_MSG);
                if (counter < appearTime) counter++;
                if (Input2.GamePad0.Cross.Press)
                {
                    // Cross advances only after the whole line is revealed; passing the last line
                    // closes the box and fires its command.
                    if (showing >= len)
                    {
                        w.console.play(ConsoleCore.S_TONE_A);
                        if (nextPage(w))
                        {
                            done = true;
                            if (command != -1)
                            {
                                w.handle(command, val, w);
                            }
                        }
                    }
                }
                return true;
            }
        }
    }

    public class ListBox : UIComponent
    {
        /// <summary>
        /// start and len are reset at the start of every draw, which re-wraps the text from the
        /// beginning each frame.
        /// </summary>
        private int start, len;
        private string text;
        private int padding = 4;
        private int x, y, w, h;

        public ListBox(string text, int x, int y, int w, int h, World wo)
        {
            this.text = text;
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }

        public override void draw(World wo)
        {
            wo.drawBox(x, y, w, h);
            start = 0;
            len = 0;
            int row = 0;
            // Lines are drawn 14 px apart, starting inside the border by padding.
            for (string line = NextPage(wo); line != null; line = NextPage(wo))
                wo.drawString(x + padding, y + padding + row++ * 14, line);
        }

        /// <summary>
        /// Returns true when the character after the word is a newline, which forces a line break.
        /// </summary>
        bool nextWord()
        {
            do
            {
                len++;

                if (start + len < text.Length && text[start + len] == '\n')
                {
                    return true;
                }
            } while (start + len < text.Length && text[start + len] != ' ' && text[start + len] != '\n');

            return false;
        }

        void undoLastWord()
        {
            do
            {
                len--;
            } while (text[start + len] != ' ' && text[start + len] != '\n');
        }

        /// <summary>
        /// Lines wrap at w*8 minus both paddings, so w=20 gives 152 px. Returns null once all the
        /// text has been consumed.
        /// </summary>
        string NextPage(World wo)
        {
            if (start + len >= text.Length) return null;
            start += len;
            len = 0;
            if (text[start] == ' ' || text[start] == '\n') start++;
            do
            {
                if (nextWord())
                {
                    break;
                }
            } while (start + len < text.Length && wo.measureString(text.Substring(start, len)) < w*8 - padding * 2);
            if (wo.measureString(text.Substring(start, len)) > w * 8 - padding * 2)
                undoLastWord();
            return text.Substring(start, len);
        }

        public override bool update(World w)
        {
            // Either Cross or Circle closes the list.
            if (Input2.GamePad0.Cross.Press || Input2.GamePad0.Circle.Press)
            {
                UIContainer.getContainer().pop(this);
            }
            return true;
        }
    }
}
