/*
 * Holds the game's shared state and acts as the command handler that moves the UI between screens.
 * It also supplies drawing helpers (a bitmap font, numbers, framed boxes, chip stacks), a
 * scrolling ticker, a sliding message panel, and factories that build short-lived effect entities
 * into a list the caller passes in. Commands reach handle, which fades the console, flushes
 * UIContainer and pushes a new view, often with briefing TextBoxes on top. The full-game unlock
 * flow blocks the calling thread while it polls the in-app-purchase dialog, redrawing a progress
 * frame on each pass. drawString and measureString read the same charWidths layout, so the two
 * must change together.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using ConsoleEngine;
using TankGame;
using UIEngine;
using Sce.PlayStation.Core.Services;
using System.Collections.Generic;
using System.IO;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace EntityEngine
{
    public class World : CommandHandler
    {
        /// <summary>
        /// Initial value of state; no other state constant is declared here.
        /// </summary>
        public const int STATE_BOOT = 0;

        public int xoffset;
        public int yoffset;
        public int frames;
        public int cursor_x = 0;
        public int cursor_y = 0;

        public int state = STATE_BOOT;

        /// <summary>
        /// plates is drawn from with rawdraw by progress, ticker, message and the TextBox panels.
        /// </summary>
        public TiledMax.Map plates;
        public TiledMax.Map level;
        public TiledMax.Map map;
        public int levelNumber;
        public float floater = 0;

        public ConsoleEngine.ConsoleCore console;
        public System.Random r = new System.Random();

        /// <summary>
        /// Both lists are emptied together when CMD_LOAD_MAP is handled.
        /// </summary>
        public List<Entity> toBeAddedToInert = new List<Entity>();
        public List<Entity> inert = new List<Entity>();

        public Entity player_man;
        public Entity player_ship;

        public GameView gv;

        /// <summary>
        /// Given to the unlock TextBoxes as their command, so it comes back into handle when the
        /// box finishes; handle has no case for it, so it falls through to default and does
        /// nothing.
        /// </summary>
        public const int EVENT_GAME_UNLOCKED = 1000;

        /// <summary>
        /// For CMD_LOAD_LEVEL, val is an index into MapView.missions; the other commands ignore
        /// val.
        /// </summary>
        public const int CMD_LOAD_LEVEL = 100;
        public const int CMD_LOAD_MAP = 101;
        public const int CMD_NEW_GAME = 102;
        public const int CMD_MENU = 103;

        /// <summary>
        /// Cache for isFullGame; once it is true, the marker file is no longer checked.
        /// </summary>
        private bool isFullGameBool = false;
        /// <summary>
        /// Only the existence of this file matters; its contents are never read.
        /// </summary>
        private string fullGameFile = "/Documents/FullGamePermission.file";

        /// <summary>
        /// Layout by how drawString indexes it: slots 0–25 are letters A–Z, slots 26–35 are digits
        /// 0–9, and slots 36–45 are punctuation entries chosen by the punctuation index plus 36,
        /// for example '\'' reads slot 41 (3 px) and '$' reads slot 43 (12 px).
        /// </summary>
        private int[] charWidths = new int[] { 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 12, 9, 8, 7, 7, 7, 7, 7, 7, 8, 9, 7, 7, 7, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 8, 3, 8, 12, 18, 18 };

        public bool fadefrom = false;

        public bool firstRun = false;

        public long player_money = 100;

        /// <summary>
        /// One flag per mission slot, 30 in all; newGame is the only method here that resets them.
        /// </summary>
        public bool[] missionLog = new bool[30];

        /// <summary>
        /// Only clears missionLog; player_money and the other fields keep their current values.
        /// </summary>
        public void newGame()
        {
            for (int i = 0; i < missionLog.Length; i++)
            {
                missionLog[i] = false;
            }
        }
        
        /// <summary>
        /// Counts calls so that successive progress frames alternate between two overlay plates.
        /// </summary>
        int progressInd = 0;
        /// <summary>
        /// Draws a complete frame outside the normal game loop, which the store-polling loops need
        /// because they block it. Even counts draw plate 26 over the background and odd counts draw
        /// plate 27, so the indicator flickers. The 50 ms sleep keeps those loops from spinning.
        /// </summary>
        public void progress()
        {
            console.frameStart();
            plates.rawdraw(0, 0, 25, console, 0, 0, 40, 40);
            if ((progressInd++) % 2 == 0) plates.rawdraw(0, 0, 26, console, 0, 0, 40, 40);
            else
                plates.rawdraw(0, 0, 27, console, 0, 0, 40, 40);
            console.render();
            console.frameEnd();
            System.Threading.Thread.Sleep(50);
        }

        /// <summary>
        /// Empties the whole UI stack before pushing the error box, so whatever screen was showing
        /// is discarded.
        /// </summary>
        private void iapError(string error)
        {
            UIContainer.getContainer().flush();
            UIContainer.getContainer().push(new TextBox(error, "Error", true, this));
        }

        /// <summary>
        /// Runs three blocking phases in order: product info, ticket info, then purchase if no
        /// valid ticket exists. In the first two phases, Canceled or Aborted returns silently and
        /// Error shows a message. Any result other than OK after a phase also shows the error. The
        /// method returns at once if the game is already unlocked.
        /// </summary>
        public void showPleaseBuyScreen()
        {
            if (isFullGame()) return;
            
            InAppPurchaseDialog iap = new InAppPurchaseDialog();

            // Starts an asynchronous request; the loop below polls for completion and redraws the
            // progress indicator meanwhile.
            iap.GetProductInfo(null);
            while (!iap.IsProductInfoComplete)
            {
                if (iap.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.Canceled)
                {
                    return;
                }
                else if (iap.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.Aborted)
                {
                    return;
                }
                else if (iap.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.Error)
                {
                    iapError("Sorry, I couldn't access the store.\nPlease try again later!");
                    return;
                }

                progress();
            }

            // A loop can also end with a non-OK result that is none of the three checked inside
            // it, so the result is tested again here.
            if (iap.Result != Sce.PlayStation.Core.Environment.CommonDialogResult.OK)
            {
                iapError("Sorry, I couldn't access the store.\nPlease try again later!");
            }
            else
            {
                iap.GetTicketInfo();
                while (!iap.IsTicketInfoComplete)
                {
                    if (iap.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.Canceled)
                    {
                        return;
                    }
                    else if (iap.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.Aborted)
                    {
                        return;
                    }
                    else if (iap.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.Error)
                    {
                        iapError("Sorry, I couldn't access the store.\nPlease try again later!");
                        return;
                    }

                    progress();
                }

                if (iap.Result != Sce.PlayStation.Core.Environment.CommonDialogResult.OK)
                {
                    iapError("Sorry, I couldn't access the store.\nPlease try again later!");
                }
                else
                {
                    // Only the first product in the list is examined; a valid ticket means it was
                    // bought earlier, so the game is unlocked without another purchase.
                    if (iap.ProductList[0].IsTicketValid)
                    {
                        UIContainer.getContainer().flush();
                        // The box carries EVENT_GAME_UNLOCKED as its command, so finishing it
                        // calls back into handle.
                        UIContainer.getContainer().push(new TextBox("Oh, you've already bought this game!\nWell...\nThanks again!", "Sam Carter", this, EVENT_GAME_UNLOCKED, 0));

                        // Setting the flag unlocks the running session; persisting writes the
                        // marker file so isFullGame also finds it after a restart.
                        isFullGameBool = true;
                        persistFullGamePersmission();
                    }
                    else
                    {
                        // This wait loop checks only the dialog State, not Result, so the outcome
                        // is examined once the dialog reports Finished.
                        iap.Purchase(iap.ProductList[0].Label);

                        while (iap.State != Sce.PlayStation.Core.Environment.CommonDialogState.Finished)
                        {
                            progress();
                        }

                        if (iap.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.Canceled)
                        {
                            return;
                        }
                        else if (iap.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.Aborted)
                        {
                            return;
                        }
                        else if (iap.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.Error)
                        {
                            iapError("Sorry, I couldn't access the store.\nPlease try again later!");
                        }
                        else
                        {
                            UIContainer.getContainer().flush();
                            // Flushes the UI stack, then shows the thank-you box with the unlock
                            // command, mirroring the already-owned branch.
                            UIContainer.getContainer().push(new TextBox("Hi!\nI'm the game's developer.\nI'd like to Thank you for buying the full game.\nI hope you have fun!", "Sam Carter", this, EVENT_GAME_UNLOCKED, 0));

                            isFullGameBool = true;
                            persistFullGamePersmission();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once the flag is true it short-circuits; otherwise each call checks the file, and a hit
        /// is cached in the flag.
        /// </summary>
        public bool isFullGame()
        {
            if (isFullGameBool) return true;
            else
            {
                if (File.Exists(fullGameFile))
                {
                    isFullGameBool = true;
                }
                return isFullGameBool;
            }
        }

        public void persistFullGamePersmission()
        {
            // Any content works, because isFullGame tests only File.Exists.
            File.WriteAllText(fullGameFile, "egg");
        }

        /// <summary>
        /// Each handled case fades the console, sets fadefrom, flushes UIContainer and pushes the
        /// next screen. Unknown commands do nothing.
        /// </summary>
        public void handle(int command, int val, World w)
        {
            switch (command)
            {
                case CMD_LOAD_LEVEL:
                    console.stopMusic();
                    console.playOnce(ConsoleCore.S_DRAMA);
                    console.crazyFadeToBlack();

                    // The mission's person profile is loaded before the GameView for that mission
                    // is built.
                    PlayerProfile.loadPlayerProfile(MapView.missions[val].person);

                    fadefrom = true;
                    UIContainer.getContainer().flush();
                    UIContainer.getContainer().push(new GameView(this, val));

                    // Briefings are pushed after the GameView, so they sit above it. Mission 0
                    // always gets the ground-war briefing. Missions 0–4 also get a briefing for an
                    // MCV or defend type, so mission 0 of such a type would stack two boxes.
                    // Mission 7 gets none.
                    if (val == 0) UIContainer.getContainer().push(new TextBox("This is a 'Ground War'!\nDestroy all enemy tanks to win the battle.\nThis battle will be lost if all our own tanks are destroyed.", "Command", true, w));
                    if (val < 5)
                    {
                        if (MapView.missions[val].missionType == MapView.MISSION_TYPE_MCV)
                        {
                            UIContainer.getContainer().push(new TextBox("This is a 'Command Battle'!\nDestroy the enemy 'Mobile Command Vehicle' to win the battle.\nThis battle will be lost if our own MCV is destroyed.", "Command", true, w));
                        }
                        if (MapView.missions[val].missionType == MapView.MISSION_TYPE_DEFEND)
                        {
                            UIContainer.getContainer().push(new TextBox("This is a 'Defense Mission'!\nThe enemy will receive reinforcements every turn.\nSurvive for five turns to win the battle.", "Command", true, w));
                        }
                    }

                    break;
                case CMD_NEW_GAME:
                    console.fadeToBlack();
                    UIContainer.getContainer().flush();
                    fadefrom = true;
                    // Tank storage is cleared for a fresh campaign; missionLog is not touched
                    // here.
                    TankStorage.getStorage().clear();
                    // The PresidentView is handed CMD_LOAD_MAP, so when it completes, control
                    // comes back here and moves on to the map screen.
                    UIContainer.getContainer().push(new UIEngine.PresidentView("Good morning.\n...\nAfter reviewing the evidence we have all come to the same conclusion.\nThe enemy has access to, and the willingness to deploy, weapons of mass destruction.\n...\nIt is now our duty to counter this threat.\nToday I have assembled a task force to enter the island and occupy the capital city.\nThis will be a long road but it is a journey we will complete.\nThe safety of this great nation is of paramount importance.\n...\nThank you.", this, CMD_LOAD_MAP));

                    break;
                case CMD_MENU:
                    console.fadeToBlack();
                    fadefrom = true;
                    // Tank storage is saved before returning to the splash screen.
                    TankStorage.getStorage().persist();
                    UIContainer.getContainer().flush();
                    UIContainer.getContainer().push(new SplashView(this));
                    break;
                case CMD_LOAD_MAP:
                    console.fadeToBlack();
                    fadefrom = true;
                    // Clears the lists of the World passed in, not necessarily this one.
                    w.inert.Clear();
                    w.toBeAddedToInert.Clear();
                    UIContainer.getContainer().flush();

                    UIContainer.getContainer().push(new MapView(this));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// x is the right edge: digits are drawn from the least significant one leftward, 8 px
        /// apart. For example, 305 puts '5' at x-8, '0' at x-16 and '3' at x-24. The do-while
        /// ensures 0 still draws a single '0'.
        /// </summary>
        public void drawNumber(long number, int x, int y)
        {
            int i = 1;
            do
            {
                int digit = (int)(number % 10);
                console.drawSprite(x - (i * 8), y, digit, 16);

                number /= 10;
                i++;
            } while (number > 0);
        }

        /// <summary>
        /// width and height are counted in tiles of console.tile_s. Each cell picks a nine-slice
        /// piece from sprite columns 1, 2 or 3 (left, middle, right) and rows 0, 1 or 2 (top,
        /// middle, bottom). Because i==0 is tested first, a box one tile wide uses only left-column
        /// pieces. A box one tile high uses only top-row pieces.
        /// </summary>
        public void drawBox(int x, int y, int width, int height)
        {
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (i == 0)
                    {
                        if (j == 0)
                            console.drawSprite(x + i * console.tile_s, y + j * console.tile_s, 1, 0);
                        else if (j == height - 1)
                            console.drawSprite(x + i * console.tile_s, y + j * console.tile_s, 1, 2);
                        else
                            console.drawSprite(x + i * console.tile_s, y + j * console.tile_s, 1, 1);
                    }
                    else if (j == 0)
                    {
                        if (i == width - 1)
                            console.drawSprite(x + i * console.tile_s, y + j * console.tile_s, 3, 0);
                        else
                            console.drawSprite(x + i * console.tile_s, y + j * console.tile_s, 2, 0);
                    }
                    else if (j == height - 1)
                    {
                        if (i == width - 1)
                            console.drawSprite(x + i * console.tile_s, y + j * console.tile_s, 3, 2);
                        else
                            console.drawSprite(x + i * console.tile_s, y + j * console.tile_s, 2, 2);
                    }
                    else
                    {
                        if (i == width - 1)
                        {
                            console.drawSprite(x + i * console.tile_s, y + j * console.tile_s, 3, 1);
                        }
                        else
                        {
                            console.drawSprite(x + i * console.tile_s, y + j * console.tile_s, 2, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caps the drawn chips at 40 and splits them into stacks of 10, which alternate between
        /// row y (odd stack positions) and row y+dY (even positions). The partial stack takes
        /// position val/10 on the row matching its parity. For example, 25 gives full stacks at
        /// positions 1 (upper) and 0 (lower) and 5 chips at position 2 (lower). right chooses
        /// whether stacks step right or left. The label shows the uncapped value, so 55 draws 40
        /// chips labelled "55".
        /// </summary>
        public void drawChipPool(bool red, bool right, bool large, int oval, int x, int y)
        {
            float max = 40f;
            int val = oval;
            if (val > max) val = (int)max;

            var tile = 8;

            if (large) tile = 16;

            var dX = tile;
            if (right == false) dX = -tile;

            var dY = tile;

            for (int i = 1; i < val / 10; i += 2)
            {
                drawChips(red, large, 10, x + i * dX, y);
            }
            if ((val / 10) % 2 == 1)
                drawChips(red, large, (val % 10), x + (val / 10) * dX, y);

            for (int i = 0; i < val / 10; i += 2)
            {
                drawChips(red, large, 10, x + i * dX, y + dY);
            }
            if (val / 10 % 2 == 0)
                drawChips(red, large, (val % 10), x + (val / 10) * dX, y + dY);

            var w = measureString("" + oval);
            // The label is only drawn for large pools with at least one chip, centred on x, 28 px
            // below.
            if (large && val > 0)
                drawString(x - w / 2 + 1, y + 28, "" + oval);
        }

        /// <summary>
        /// Stacks val chips upward, 2 px apart when small and 4 px when large, offset 16 px left of
        /// x. The bottom chip (i==0) uses the next sprite column. red chooses sprite row 31,
        /// otherwise row 30.
        /// </summary>
        public void drawChips(bool red, bool large, int val, int x, int y)
        {
            var ind = 28;
            if (large) ind += 2;

            for (int i = 0; i < val; i++)
            {
                console.drawSprite(x - 16, y - i * (large ? 4 : 2), ind + (i > 0 ? 0 : 1), 31 - (red ? 0 : 1));
            }
        }

        /// <summary>
        /// First moves x right 7 px per digit, then back 13, then draws digits from the last one
        /// leftward, 7 px apart. For 42: x becomes x+14-13 = x+1, '2' lands at x+1 and '4' at x-6.
        /// Zero or a negative number draws nothing.
        /// </summary>
        public void drawNumber(int x, int y, int number)
        {
            int ox = number;

            while (ox > 0)
            {
                x += 7;
                ox /= 10;
            }
            x -= 6;
            x -= 7;

            while (number > 0)
            {
                int m = number % 10;
                console.drawSpriteSmall(x, y, 46, m);
                x -= 7;
                number /= 10;
            }
        }

        /// <summary>
        /// A newline returns to ox and moves down 14 px, and a space advances 6 px. Letters take
        /// their width from slots 0–25 and a sprite row chosen by case. Digits are drawn 6 px lower
        /// from row 46. Other characters use the punctuation slots; any character not listed falls
        /// back to slot 0, the period glyph.
        /// </summary>
        public void drawString(int ox, int y, string text)
        {
            int x = ox;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int dx = 0;

                if (c == '\n')
                {
                    x = ox;
                    y += 14;
                }
                else if (c == ' ')
                {
                    x += 6;
                }
                else
                {
                    if (char.IsLetter(c))
                    {
                        char upper = char.ToUpper(c);
                        // Subtracting 65 turns the uppercased letter into a 0–25 slot, e.g. 'c' ->
                        // 'C' -> 2.
                        int ind = upper - 65;
                        dx = charWidths[ind];
                        console.drawSpriteSmall(x, y, 36 + (char.IsUpper(c) ? 1 : 0), ind);
                    }
                    else if (char.IsNumber(c))
                    {
                        int ind = c - 48;
                        dx = charWidths[ind + 26];
                        console.drawSpriteSmall(x, y + 6, 46, ind);
                    }
                    else
                    {
                        var ind = 0;
                        if (c == '.') // Period
                        {
                            ind = 0;
                        }
                        if (c == ',') // Comma
                        {
                            ind = 1;
                        }
                        if (c == '\"') // Quotes
                        {
                            ind = 2;
                        }
                        if (c == '!') // Exclamation
                        {
                            ind = 3;
                        }
                        if (c == '?') // Question
                        {
                            ind = 4;
                        }
                        if (c == '\'') // Apostrophe
                        {
                            ind = 5;
                        }
                        if (c == '$')
                        {
                            ind = 7;
                        }
                        if (c == '[')
                        {
                            ind = 8;
                        }
                        if (c == ']')
                        {
                            ind = 9;
                        }
                        // '#' draws nothing and tabs to the next multiple of 32. At x=40 it moves
                        // to 64, and at x=64 it moves a full step to 96. The continue skips the x
                        // += dx below.
                        if (c == '#')
                        {
                            x += (32 - (x % 32));
                            continue;
                        }

                        dx = charWidths[ind + 26 + 10];
                        console.drawSpriteSmall(x, y, 36, ind + 26);
                    }
                    x += dx;
                }
            }
        }

        /// <summary>
        /// Uses the same width rules as drawString and returns the total advance in pixels. For
        /// example, "Hi 5" is 7 + 7 + 6 + 8 = 28. It has no case for '\n' or '#', so those are
        /// counted with slot 0's 8 px, and a multi-line string is measured as one line.
        /// </summary>
        public int measureString(string text)
        {
            int x = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int dx = 0;

                if (c == ' ')
                {
                    x += 6;
                }
                else
                {
                    if (char.IsLetter(c))
                    {
                        char upper = char.ToUpper(c);
                        int ind = upper - 65;
                        dx = charWidths[ind];
                    }
                    else if (char.IsNumber(c))
                    {
                        int ind = c - 48;
                        dx = charWidths[ind + 26];
                    }
                    else
                    {
                        var ind = 0;
                        if (c == '.') // Period
                        {
                            ind = 0;
                        }
                        if (c == ',') // Comma
                        {
                            ind = 1;
                        }
                        if (c == '\"') // Quotes
                        {
                            ind = 2;
                        }
                        if (c == '!') // Exclamation
                        {
                            ind = 3;
                        }
                        if (c == '?') // Question
                        {
                            ind = 4;
                        }
                        if (c == '\'') // Apostrophe
                        {
                            ind = 5;
                        }
                        if (c == '$')
                        {
                            ind = 7;
                        }
                        if (c == '[')
                        {
                            ind = 8;
                        }
                        if (c == ']')
                        {
                            ind = 9;
                        }
                        dx = charWidths[ind + 26 + 10];
                    }
                    x += dx;
                }
            }
            return x;
        }


        /// <summary>
        /// These ticker fields are static, so every World instance shares one ticker. fr counts
        /// slide frames from 0 up to frm.
        /// </summary>
        private static string tickerString = null;
        private static int fr = 0;
        private static float frm = 20;
        /// <summary>
        /// Call once per frame. While text remains, the strip slides down from y=-32 to 0 over 20
        /// frames; at fr=10, Lerp gives -16. The text is drawn from x=296, and every third frame
        /// its first character is dropped, so it scrolls left one character at a time. When the
        /// text runs out, fr counts back down and the strip slides up again.
        /// </summary>
        public void ticker()
        {
            if (tickerString != null && tickerString.Length > 0)
            {
                if (fr < frm) fr++;
                int y = (int)Math.Lerp(0 - 32, 0, fr / frm);
                plates.rawdraw(0, y, 25, console, 0, 0, 20, 4);
                drawString(296, y + 4, tickerString);
                if (frames % 3 == 0)
                {
                    if (tickerString.Length == 1) tickerString = null;
                    else
                        tickerString = tickerString.Substring(1);
                }
            }
            else
            {
                if (fr > 0)
                {
                    fr--;
                    int y = (int)Math.Lerp(0 - 32, 0, fr / frm);
                    plates.rawdraw(0, y, 25, console, 0, 0, 20, 4);
                }
            }
        }
        /// <summary>
        /// A null message clears the ticker and sets fr to 0, so the strip vanishes without sliding
        /// out. The first message is padded with leading spaces so it starts off to the right.
        /// Later messages are appended after a space and queue behind the current text.
        /// </summary>
        public void tickerSay(string message)
        {
            if (message == null)
            {
                tickerString = null;
                fr = 0;
            }
            else if (tickerString == null)
            {
                tickerString = "                  " + message;
            }
            else
            {
                tickerString = tickerString + " " + message;
            }
        }

        /// <summary>
        /// Static and shared like the ticker state; mr counts panel slide frames from 0 up to mrm.
        /// </summary>
        private static string titleString = null;
        private static string messageString = null;
        private static int mr = 0;
        private static float mrm = 10;
        /// <summary>
        /// Call once per frame. While a message is set, the panel slides from y=64 up to -16 over
        /// 10 frames; at mr=5, Lerp gives 24. The title is centred using measureString, and the
        /// body starts at x=96. After the message is cleared, the panel slides back down without
        /// text.
        /// </summary>
        public void message()
        {
            if (messageString != null)
            {
                if (mr < mrm) mr++;
                int y = (int)Math.Lerp(64, 0 - 16, mr / mrm);
                plates.rawdraw(0, y, 26, console, 0, 7, 20, 20);
                drawString((console.width - measureString(titleString)) / 2, y + console.height - 21 - 16 - 10, titleString);
                drawString(96, y + console.height - 21, messageString);
            }
            else
            {
                if (mr > 0)
                {
                    mr--;
                    int y = (int)Math.Lerp(64, 0 - 16, mr / mrm);
                    plates.rawdraw(0, y, 26, console, 0, 7, 20, 20);
                }
            }
        }
        /// <summary>
        /// Passing a null message starts the slide-out. The title should be non-null whenever the
        /// message is, because message() measures it.
        /// </summary>
        public void messageShow(string title, string message)
        {
            messageString = message;
            titleString = title;
        }

        /// <summary>
        /// Each effect factory builds one Entity, sets its sprite tile and behaviours, and appends
        /// it to the given list. Random.Next excludes its upper bound, so the ±8 jitter spans
        /// -8..7. Here xv is one of -28, -14, 0 or 14.
        /// </summary>
        public void spark(int x, int y, List<Entity> list)
        {
            var e = new Entity(16, 16);
            e.x = x + r.Next(-8, 8);
            e.y = y + r.Next(-8, 8);
            e.addRenderer(new SpriteRenderer());
            e.tilex = 0;
            e.tiley = 7;
            e.addBehaviour(new VelocityBehaviour(true));
            e.xv = r.Next(-2, 2) * 14;
            e.yv = -4;
            e.addBehaviour(new ShrinkBehaviour(-1f));
            e.addBehaviour(new TimeOutBehaviour(300));
            list.Add(e);
        }

        public void fire(int x, int y, List<Entity> list)
        {
            // Vertical speed is -(6..8), so each flame rises at a slightly different rate.
            var e = new Entity(32, 32);
            e.x = x + r.Next(-8, 8);
            e.y = y + r.Next(-8, 8);
            e.addRenderer(new SpriteRenderer());
            e.tilex = 3;
            e.tiley = 7;
            e.addBehaviour(new VelocityBehaviour(true));
            e.xv = r.Next(-4, 4);
            e.yv = -(r.Next(3) + 6);
            e.addBehaviour(new ShrinkBehaviour(-3f));
            e.addBehaviour(new TimeOutBehaviour(300));
            list.Add(e);
        }

        /// <summary>
        /// Unlike the other bursts, the explosion is placed exactly at x and y, and OnFireBehaviour
        /// is added.
        /// </summary>
        public void explosion(int x, int y, List<Entity> list)
        {
            var e = new Entity(64, 64);
            e.x = x;
            e.y = y;
            e.addRenderer(new SpriteRenderer());
            e.tilex = 3;
            e.tiley = 7;
            e.addBehaviour(new VelocityBehaviour(false));
            e.xv = 0;
            e.yv = -1;
            e.addBehaviour(new ShrinkBehaviour(-4f));
            e.addBehaviour(new TimeOutBehaviour(300));
            e.addBehaviour(new OnFireBehaviour());
            list.Add(e);
        }

        /// <summary>
        /// The puff is 10–12 px per side, drifts down at 1 and has a shorter TimeOutBehaviour of
        /// 100 instead of 300.
        /// </summary>
        public void rocketSmoke(int x, int y, List<Entity> list)
        {
            var s = 10;
            var e = new Entity(s + r.Next(3), s + r.Next(3));
            e.x = x + r.Next(-2, 2);
            e.y = y + r.Next(-2, 2);
            e.addRenderer(new SpriteRenderer());
            e.tilex = 1;
            e.tiley = 7;
            e.addBehaviour(new VelocityBehaviour(false));
            e.xv = 0;
            e.yv = 1;
            e.addBehaviour(new ShrinkBehaviour(-0.5f));
            e.addBehaviour(new TimeOutBehaviour(100));
            list.Add(e);
        }

        /// <summary>
        /// Velocity is random, with xv in -4..3 and yv in -4..1, so puffs scatter.
        /// </summary>
        public void smoke(int x, int y, List<Entity> list)
        {
            var e = new Entity(32, 32);
            e.x = x + r.Next(-8, 8);
            e.y = y + r.Next(-8, 8);
            e.addRenderer(new SpriteRenderer());
            e.tilex = 1;
            e.tiley = 7;
            e.addBehaviour(new VelocityBehaviour(false));
            e.xv = r.Next(-4, 4);
            e.yv = r.Next(-4, 2);
            e.addBehaviour(new ShrinkBehaviour(-1.5f));
            e.addBehaviour(new TimeOutBehaviour(300));
            list.Add(e);
        }

        /// <summary>
        /// Fixed velocity, so every puff drifts the same way.
        /// </summary>
        public void smokeSlow(int x, int y, List<Entity> list)
        {
            var e = new Entity(32, 32);
            e.x = x + r.Next(-8, 8);
            e.y = y + r.Next(-8, 8);
            e.addRenderer(new SpriteRenderer());
            e.tilex = 1;
            e.tiley = 7;
            e.addBehaviour(new VelocityBehaviour(false));
            e.xv = -1.5f;
            e.yv = -2;
            e.addBehaviour(new ShrinkBehaviour(-1f));
            e.addBehaviour(new TimeOutBehaviour(300));
            list.Add(e);
        }

        /// <summary>
        /// The missile starts above the target by the screen height plus delay and falls at 8 per
        /// step. A larger delay also makes it bigger: delay 50 gives 74 px and starts 50 px higher.
        /// The target y is stored in dammage and the damage amount in collectValue. No
        /// TimeOutBehaviour is added, unlike the other effects.
        /// </summary>
        public void rocket(int x, int y, List<Entity> list, int delay, Tank target, int dmg)
        {
            console.play(ConsoleCore.S_MISSILE);
            var e = new Entity(64 + delay / 5, 64 + delay / 5);
            e.x = x;
            e.y = y - console.height - delay;
            e.dammage = y;
            e.addRenderer(new SpriteRenderer());
            e.tilex = 2;
            e.tiley = 8;
            e.addBehaviour(new VelocityBehaviour(false));
            e.xv = 0;
            e.yv = 8;
            e.collectValue = dmg;
            e.addBehaviour(new ShrinkBehaviour(-1.5f));
            e.addBehaviour(new MissileBehaviour(target));
            list.Add(e);
        }

        public void dust(int x, int y, List<Entity> list)
        {
            var e = new Entity(4, 4);
            e.x = x + r.Next(-2, 2);
            e.y = y + r.Next(-6, 4);
            e.addRenderer(new SpriteRenderer());
            e.tilex = 1;
            e.tiley = 29;
            // GVBehaviour receives a y 4 px below the spawn point.
            e.addBehaviour(new GVBehaviour(true, (int)e.y + 4));
            e.xv = 0;
            e.yv = -3 - r.Next(3);
            e.addBehaviour(new ShrinkBehaviour(-0.1f));
            list.Add(e);
        }

        /// <summary>
        /// Plays a click. The chip's sprite column depends on side. r.Next(2)*2-1 is either -1 or
        /// 1, so the chip flies left or right at up to 5. No TimeOutBehaviour is added.
        /// </summary>
        public void lostChip(int x, int y, int side, List<Entity> list)
        {
            console.click();
            var e = new Entity(32, 32);
            e.x = x + 16 - 4;
            e.y = y - 8;
            e.addRenderer(new SpriteRenderer());
            e.tilex = 29 - side;
            e.tiley = 29;
            e.addBehaviour(new GVBehaviour(false, (int)e.y + 4));
            e.xv = (float)r.NextDouble() * 5 * (r.Next(2) * 2 - 1);
            e.yv = -5 - r.Next(3);
            list.Add(e);
        }

        /// <summary>
        /// A flashing CardRenderer entity placed 32 px above y; it rises at 3 with a
        /// TimeOutBehaviour of 30.
        /// </summary>
        public void card(int x, int y, List<Entity> list)
        {
            var e = new Entity(1, 1);
            e.x = x;
            e.y = y - 32;
            e.flash = true;
            e.addRenderer(new CardRenderer());
            e.tilex = -1;
            e.addBehaviour(new VelocityBehaviour(false));
            e.xv = 0;
            e.yv = -3;
            e.addBehaviour(new TimeOutBehaviour(30));
            list.Add(e);
        }

        /// <summary>
        /// Floating text that flashes, rises at 3 and has a TimeOutBehaviour of 80.
        /// </summary>
        public void words(float x, float y, string words, List<Entity> list)
        {
            var e = new Entity(1, 1);
            e.x = x;
            e.y = y;
            e.flash = true;
            e.addRenderer(new TextRenderer(words));
            e.addBehaviour(new VelocityBehaviour(false));
            e.xv = 0;
            e.yv = -3;
            e.addBehaviour(new TimeOutBehaviour(80));
            list.Add(e);
        }

    }
}
