/*
 * Runs one hand of five-card draw poker between the player and the computer as a tank battle, then
 * turns the result into damage on the battle grid. update advances a state machine held in
 * playPosition once per tick and reads gamepad presses, while draw renders whatever that same
 * state shows, with counter timing the animations of both. The computer's discard choice is worked
 * out on a thread-pool worker that reads and writes the static statHand and finishedComputerHand
 * under handLock, and the game thread waits in the computer-swap state until the flag is set. When
 * the hand ends, the tank that lost or folded, or tanks near it, are hit by the other tank's
 * weapon for the payout in chips, and the component pops itself off the UI container.
 */
using System.Threading;
using UIEngine;
using EntityEngine;
using ConsoleEngine;
using Evaluator;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Math = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math;

using System;

namespace TankGame
{
    /// <summary>
    /// Nothing rewinds deckPointer or clears called, so an instance plays a single hand, from
    /// construction to the end of PLAY_LEAVE.
    /// </summary>
    public class CardView : UIComponent
    {
        /// <summary>
        /// Supplies the two fighting tanks (selected and otherTank), the battle grid, the ticker
        /// and the hand counters; the outcome states set both tanks to null.
        /// </summary>
        private GameView gv;

        /*AI Hand Test*/
        private static volatile int[] statHand;

        /// <summary>
        /// Ticks one card-swap animation lasts. A slot is replaced once counter exceeds spd, so
        /// each discarded card takes 11 ticks; spdf is the float copy used for lerp fractions.
        /// </summary>
        private const int spd = 10;
        private const float spdf = spd;
        /// <summary>
        /// Ticks per card in the dealing and flipping animations, so dealing ten cards takes just
        /// over 10 * fspd = 50 ticks; fspdf is the float copy for lerp fractions.
        /// </summary>
        private const int fspd = 5;
        private const float fspdf = fspd;
        /// <summary>
        /// Frames for the plates to slide in or out; the lerp fraction counter / appearTime runs
        /// from 0 to 1.
        /// </summary>
        private const float appearTime = 10f;

        /// <summary>
        /// Filled and shuffled in PLAY_DEAL. deckPointer walks it, using 10 cards for the deal and
        /// at most 10 more for swaps, so no more than 20 of the 52 are ever read.
        /// </summary>
        private int[] deck = new int[52];

        /// <summary>
        /// Kept sorted after dealing and after swapping. A negative entry is a card marked for
        /// discard, made by negating it.
        /// </summary>
        private int[] playerHand = new int[5];
        /// <summary>
        /// Set to null while the worker chooses discards, then replaced by a clone of statHand in
        /// PLAY_CARD_SWAP_COMPUTER.
        /// </summary>
        private int[] computerHand = new int[5];
        private int deckPointer = 0;
        /// <summary>
        /// Chips the player has in the pot. It starts at the blind and is adjusted in PLAY_BET
        /// between playerMinBet and playerMaxBet.
        /// </summary>
        private int playerBet = 0;
        private int computerBet = 0;
        /// <summary>
        /// Bet bounds for each side; -1 holds only until the constructor runs. Each maximum is also
        /// drawn as that side's chip stack.
        /// </summary>
        private int playerMinBet = -1;
        private int computerMinBet = -1;
        private int computerMaxBet = -1;
        private int playerMaxBet = -1;
        /// <summary>
        /// Card cursor while discarding, then reused as the slot index while each side's marked
        /// cards are swapped in turn.
        /// </summary>
        private int playerCardIndex = 0;
        /// <summary>
        /// Current state, one of the PLAY_ constants. update moves it forward and draw chooses what
        /// to show from it.
        /// </summary>
        private int playPosition = 0;
        /// <summary>
        /// When true, the player acts first in PLAY_ACTION and gv.selected is drawn and damaged as
        /// the player's tank. When false, the computer acts first and gv.otherTank is the player's
        /// tank.
        /// </summary>
        private bool playerBets = true; //vs computerBets
        /// <summary>
        /// Chips turned into damage when the hand ends: the folding side's minimum bet on a fold,
        /// otherwise the winner's bet.
        /// </summary>
        private int payout = 0;

        /// <summary>
        /// Tick counter for the current state's animation or swap delay, reset when a state that
        /// animates begins.
        /// </summary>
        private int counter = 0;

        /// <summary>
        /// The numbers do not follow the order of play. The computer's swap (5) comes after the
        /// player's (4) and before PLAY_ACTION (6), and PLAY_COMPUTER_FOLDS is 15.
        /// </summary>
        private const int PLAY_LEAVE = -2;
        private const int PLAY_APPEAR = -1;
        private const int PLAY_BEGIN = 0;
        private const int PLAY_DEAL = 1;
        private const int PLAY_FLIP_CARDS = 2;
        private const int PLAY_DISCARD_CARDS = 3;
        private const int PLAY_CARD_SWAP_PLAYER = 4;       //select, swap,
        private const int PLAY_ACTION = 6;                 //bet(call raise), fold, call(cover)
        private const int PLAY_BET = 7;
        private const int PLAY_REVEAL_HANDS = 9;
        private const int PLAY_SHOW_WINNER = 10;
        private const int PLAY_COMPUTER_WIN = 11;
        private const int PLAY_PLAYER_WIN = 12;
        private const int PLAY_FOLDED = 13;
        private const int PLAY_PLAYER_FOLD_CALL = 14;
        private const int PLAY_CARD_SWAP_COMPUTER = 5;     //Lerp cards
        private const int PLAY_COMPUTER_FOLDS = 15;
        /// <summary>
        /// Set when the player calls from PLAY_ACTION, so PLAY_BET resolves on its next tick
        /// without waiting for cross.
        /// </summary>
        private bool called = false;

        /// <summary>
        /// Each side's bet starts at its minimum, the blind, and the maxima cap every later raise
        /// or call. For example, pminb 1 and pmaxb 8 show a small blind of 1 on an 8-chip stack.
        /// </summary>
        public CardView(GameView gv, int pminb, int pmaxb, int cminb, int cmaxb, bool playerBets)
        {
            this.playerBet = pminb;
            this.playerMinBet = pminb;
            this.computerBet = cminb;
            this.computerMinBet = cminb;
            this.playerMaxBet = pmaxb;
            this.computerMaxBet = cmaxb;
            this.gv = gv;
            this.playerBets = playerBets;

            beginHand();
        }

        /// <summary>
        /// Takes the next five cards from deck, so deck must already be filled, and sorts them
        /// ascending. It is called for the player and then the computer, which uses deck[0..9].
        /// </summary>
        public void deal(int[] hand)
        {
            for (int i = 0; i < 5; i++)
            {
                // deckPointer moves past each card taken, so the later swaps continue from card
                // 10.
                hand[i] = deck[deckPointer++];
            }
            Array.Sort(hand);
        }

        /// <summary>
        /// Starts the slide-in animation and clears the shared worker result. statHand and
        /// finishedComputerHand are static, so without this reset a flag left true by an earlier
        /// hand would let PLAY_CARD_SWAP_COMPUTER proceed before this hand's worker finishes.
        /// </summary>
        private void beginHand()
        {
            playPosition = PLAY_APPEAR;
            lock (handLock)
            {
                statHand = null;
                finishedComputerHand = false;
            }
        }

        /// <summary>
        /// Draws one side of the battle scene: the two level layers under the tank, a base sprite,
        /// then the tank itself. Tile ids are 1-based in a 32-column sheet, so id 70 becomes index
        /// 69, which is column 5, row 2.
        /// </summary>
        private void drawBattleHalf(Tank t, int x, int y, World w, bool player)
        {
            int tile = (w.level.getTileId(t.txp, t.typ, 0) - 1) % 32;

            int tiley = (w.level.getTileId(t.txp, t.typ, 0) - 1) / 32;
            w.console.drawSprite(x, y, 64, 64, tile, tiley, false, false);

            tile = (w.level.getTileId(t.txp, t.typ, 1) - 1) % 32;
            tiley = (w.level.getTileId(t.txp, t.typ, 1) - 1) / 32;
            w.console.drawSprite(x, y, 64, 64, tile, tiley, false, false);

            w.console.drawSprite(x + 16, y + 18, 32, 32, 0, 23, false, false);
            // frames % 20 > 10 lowers the tank one pixel for 9 of every 20 frames. t.tilex / 4 * 4
            // rounds the column down to a multiple of 4, and the player's side adds 1, so tilex 6
            // gives 4 for the computer and 5 for the player.
            w.console.drawSprite(x + 16, y + 10 + (w.frames % 20 > 10 ? 1 : 0), 32, 32, t.tilex / 4 * 4 + (player ? 1 : 0), t.tiley, false, false);
        }


        /// <summary>
        /// Draws in layers: the background, the shared battle scene outside the appear and leave
        /// states, the current state's cards and boards, then both pot chip pools, and finally the
        /// ticker.
        /// </summary>
        public override void draw(World w)
        {
            if (playPosition != PLAY_LEAVE)
                w.console.drawSprite(0, 0, w.console.width, w.console.height, 0, 29, false, false); // combat backgound

            // Button boards sit 80 pixels in from the right edge and 8 from the top.
            int boardx = w.console.width - 80;
            int boardy = 8;

            int playerBetShim = 2;
            int cardin = -10;

            // Skipped in PLAY_APPEAR and PLAY_LEAVE, which draw their own moving plates.
            // PLAY_LEAVE also runs after gv.selected and gv.otherTank are set to null, and
            // drawBattleHalf would dereference them.
            if (playPosition != PLAY_APPEAR && playPosition != PLAY_LEAVE)
            {
                w.plates.rawdraw(0, -16, 10, w.console, 0, 0, 20, 20); //combat sign
                w.plates.rawdraw(0, -16, 11, w.console, 0, 0, 20, 20); //combat computer
                w.plates.rawdraw(0, -16, 12, w.console, 0, 0, 20, 20); //combat player

                w.console.drawSprite(playerBetShim, cardin, 14, 1);
                w.console.drawSprite(playerBetShim, cardin + 32, 14, 2);

                // The chip stacks show each side's maximum bet, with the number written beneath.
                w.drawChipPool(false, false, false, playerMaxBet, 192, 192);
                w.drawChipPool(true, true, false, computerMaxBet, 304, 192);
                w.drawString(168, 229, "" + playerMaxBet);
                w.drawString(296, 229, "" + computerMaxBet);
                Tank pt, ct;
                // playerBets decides which tank is drawn on the player's left half.
                if (playerBets)
                {
                    pt = gv.selected;
                    ct = gv.otherTank;
                }
                else
                {
                    pt = gv.otherTank;
                    ct = gv.selected;
                }
                drawBattleHalf(pt, 128, 40, w, true); //player
                drawBattleHalf(ct, 288, 40, w, false); //computer

                w.plates.rawdraw(0, -16, 31, w.console, 0, 0, 20, 20); //combat
            }

            switch (playPosition)
            {
                case PLAY_APPEAR:
                    {
                        // As counter goes from 0 to 10, leftRight shrinks from half the screen
                        // width to 0 and topBottom rises from -256 to -16. At counter 5 on a
                        // screen 480 wide, leftRight is 120.
                        int leftRight = (int)Math.Lerp(w.console.width / 2, 0, counter / appearTime);
                        int topBottom = (int)Math.Lerp(-256f, -16, counter / appearTime);

                        w.plates.rawdraw(0, topBottom, 10, w.console, 0, 0, 20, 20);
                        w.plates.rawdraw(-leftRight, -16, 11, w.console, 0, 0, 20, 20);
                        w.plates.rawdraw(+leftRight, -16, 12, w.console, 0, 0, 20, 20);

                        // These sprites draw on w.r every frame, so their column and flips change
                        // from frame to frame.
                        w.console.drawSprite(128, 56 + topBottom, 64, 64, 1 + w.r.Next(3), 30, w.r.Next(2) == 0, w.r.Next(2) == 0);
                        w.console.drawSprite(288, 56 + topBottom, 64, 64, 1 + w.r.Next(3), 30, w.r.Next(2) == 0, w.r.Next(2) == 0);

                        w.plates.rawdraw(0, topBottom, 31, w.console, 0, 0, 20, 20);
                    }
                    break;
                case PLAY_BEGIN:
                    {
                        // The blind labels sit 8 pixels above the card row at height - 96.
                        int controlY = w.console.height - 96 - 8; 

                        // Bets of 0, 1 and 2 name the blind. A larger bet gets a label only when
                        // the side is all in, meaning its minimum equals its maximum.
                        switch (playerBet)
                        {
                            case 0:
                                // The player's label is right-aligned to x = 192, while the
                                // computer's starts at width - 192.
                                w.drawString(192 - w.measureString("No Blind"), controlY, "No Blind");
                                break;
                            case 1:
                                w.drawString(192 - w.measureString("Small Blind"), controlY, "Small Blind");
                                break;
                            case 2:
                                w.drawString(192 - w.measureString("Big Blind"), controlY, "Big Blind");
                                break;
                            default:
                                if (playerMinBet == playerMaxBet)
                                {
                                    w.drawString(192 - w.measureString("All In"), controlY, "All In");
                                }
                                break;
                        }

                        switch (computerBet)
                        {
                            case 0:
                                w.drawString(w.console.width - 192, controlY, "No Blind");
                                break;
                            case 1:
                                w.drawString(w.console.width - 192, controlY, "Small Blind");
                                break;
                            case 2:
                                w.drawString(w.console.width - 192, controlY, "Big Blind");
                                break;
                            default:
                                if (computerMinBet == computerMaxBet)
                                {
                                    w.drawString(w.console.width - 128 - w.measureString("All In"), controlY, "All In");
                                }
                                break;
                        }

                        //draw card back dealing anim
                        for (int i = 0; i < counter / fspd; i++)
                        {
                            // counter / fspd cards have landed so far. Cards 0 to 4 go to the left
                            // row and cards 5 to 9 to the right, shifted by width - 169, so the
                            // right row starts at width - 137, where the computer's hand is drawn
                            // later. At counter 23, four cards lie on the left.
                            drawHiddenCard(32 + (i % 5) * 19 + (i > 4 ? (w.console.width - 95 - 10 - 64) : 0), w.console.height - 96, w);
                        }

                        // While fewer than ten cards have landed, one more flies from the deck
                        // position (playerBetShim, cardin) to the next slot, covering a fifth of
                        // the way each tick. At counter 23, card 4 is three fifths of the way.
                        if (counter < 10 * fspd)
                        {
                            int cx = (int)(Math.Lerp(playerBetShim, (32 + ((counter / fspd) % 5) * 19 + ((counter / fspd) > 4 ? (w.console.width - 95 - 10 - 64) : 0)), (counter % fspd) / fspdf));
                            int cy = (int)(Math.Lerp(cardin, w.console.height - 96, (counter % fspd) / fspdf));
                            w.console.drawSprite(cx, cy, 16, 0);
                            w.console.drawSprite(cx, cy + 32, 16, 1);
                        }
                    }
                    break;
                case PLAY_DEAL:
                    // After the deal, both hands show only backs; the player's cards are turned
                    // over in PLAY_FLIP_CARDS.
                    drawHiddenHand(w.console.width - 95 - 42, w.console.height - 96, w);
                    drawHiddenHand(32, w.console.height - 96, w);
                    break;
                case PLAY_FLIP_CARDS:
                    drawHiddenHand(w.console.width - 95 - 42, w.console.height - 96, w);
                    for (int i = 0; i < 5; i++)
                    {
                        // Card i turns face up once counter / fspd reaches i, so the cards flip
                        // left to right, one every fspd ticks.
                        if (counter / fspd < i)
                            drawHiddenCard(32 + i * 19, w.console.height - 96, w);
                        else
                            drawCard(32 + i * 19, w.console.height - 96, playerHand[i], w);
                    }
                    break;
                case PLAY_DISCARD_CARDS:
                    drawHiddenHand(w.console.width - 95 - 42, w.console.height - 96, w);
                    // In interactive mode the card under the cursor is drawn 8 pixels lower, and
                    // marked cards show face down.
                    drawPlayerHand(32, w.console.height - 96, true, w);
                    drawSwapDone(boardx, boardy, w);
                    break;
                case PLAY_CARD_SWAP_PLAYER:
                    drawHiddenHand(w.console.width - 95 - 42, w.console.height - 96, w);
                    for (int i = 0; i < 5; i++)
                    {
                        // Kept and already-replaced cards are positive and show face up. Marked
                        // cards show face down, except the slot being swapped, which is animated
                        // below.
                        if (playerHand[i] > 0)
                            drawCard(32 + i * 19, w.console.height - 96, playerHand[i], w);
                        else if (i != playerCardIndex)
                            drawHiddenCard(32 + i * 19, w.console.height - 96, w);
                    }

                    // Over spd ticks the new card flies in from the deck position while the old
                    // card slides down off the bottom edge.
                    if (counter < spd)
                    {
                        int cx = (int)(Math.Lerp((playerBetShim), (32 + (playerCardIndex % 5) * 19), (counter % spd) / spdf));
                        int cy = (int)(Math.Lerp((cardin), w.console.height - 96, (counter % spd) / spdf));
                        w.console.drawSprite(cx, cy, 16, 0);
                        w.console.drawSprite(cx, cy + 32, 16, 1);

                        cx = 32 + (playerCardIndex % 5) * 19;
                        cy = (int)Math.Lerp(w.console.height - 96, w.console.height, (counter % spd) / spdf);
                        w.console.drawSprite(cx, cy, 16, 0);
                        w.console.drawSprite(cx, cy + 32, 16, 1);
                    }
                    break;
                case PLAY_CARD_SWAP_COMPUTER:
                    // This state never reads computerHand, which is still null while the worker
                    // runs.
                    drawPlayerHand(32, w.console.height - 96, false, w);
                    for (int i = 0; i < 5; i++)
                    {
                        if (i != playerCardIndex)
                            drawHiddenCard(w.console.width - 95 - 42 + i * 19, w.console.height - 96, w);
                    }

                    //draw swapping card
                    if (counter < spd)
                    {
                        int cx = (int)(Math.Lerp((playerBetShim), (w.console.width - 95 - 42 + (playerCardIndex % 5) * 19), (counter % spd) / spdf));
                        int cy = (int)(Math.Lerp((cardin), w.console.height - 96, (counter % spd) / spdf));
                        w.console.drawSprite(cx, cy, 16, 0);
                        w.console.drawSprite(cx, cy + 32, 16, 1);

                        cx = w.console.width - 95 - 42 + (playerCardIndex % 5) * 19;
                        cy = (int)Math.Lerp(w.console.height - 96, w.console.height, (counter % spd) / spdf);
                        w.console.drawSprite(cx, cy, 16, 0);
                        w.console.drawSprite(cx, cy + 32, 16, 1);
                    }

                    // The thinking label stays up until the worker, or the Rush branch in
                    // PLAY_DEAL, sets finishedComputerHand.
                    lock (handLock)
                    {
                        if (!finishedComputerHand)
                            drawThinking(w.console.width - 160, w.console.height - 80, w);
                    }


                    break;
                case PLAY_ACTION:
                    drawHiddenHand(w.console.width - 95 - 42, w.console.height - 96, w);
                    drawPlayerHand(32, w.console.height - 96, false, w);
                    drawBetFoldCall(boardx, boardy, w);
                    break;
                case PLAY_BET:
                    // Only the top row of the button board is shown while the player sets a bet.
                    w.console.drawSprite(boardx, boardy, 19, 0);
                    w.console.drawSprite(boardx + 32, boardy, 20, 0);
                    drawHiddenHand(w.console.width - 95 - 42, w.console.height - 96, w);
                    drawPlayerHand(32, w.console.height - 96, false, w);
                    break;
                case PLAY_PLAYER_FOLD_CALL:
                    drawHiddenHand(w.console.width - 95 - 42, w.console.height - 96, w);
                    drawPlayerHand(32, w.console.height - 96, false, w);
                    drawFoldCall(boardx, boardy, w);
                    break;
                case PLAY_REVEAL_HANDS:
                    drawPlayerHand(32, w.console.height - 96, false, w);
                    drawComputerHand(w.console.width - 95 - 42, w.console.height - 96, computerHand, w);
                    break;
                case PLAY_SHOW_WINNER:
                    drawPlayerHand(32, w.console.height - 96, false, w);
                    drawComputerHand(w.console.width - 95 - 42, w.console.height - 96, computerHand, w);
                    break;
                case PLAY_COMPUTER_WIN:
                    // The blinking win label goes above the winning side's hand: on the right for
                    // the computer, on the left for the player.
                    drawWin(w.console.width - 32 - 128, w.console.height - 192 + 16, w);
                    drawPlayerHand(32, w.console.height - 96, false, w);
                    drawComputerHand(w.console.width - 95 - 42, w.console.height - 96, computerHand, w);
                    break;
                case PLAY_PLAYER_WIN:
                    drawWin(64, w.console.height - 192 + 16, w);
                    drawPlayerHand(32, w.console.height - 96, false, w);
                    drawComputerHand(w.console.width - 95 - 42, w.console.height - 96, computerHand, w);
                    break;
                case PLAY_FOLDED:
                    drawHiddenHand(w.console.width - 95 - 42, w.console.height - 96, w);
                    drawHiddenHand(32, w.console.height - 96, w);
                    drawFolded(32 + 32, w.console.height - 96 + 16, w);
                    break;
                case PLAY_COMPUTER_FOLDS:
                    drawHiddenHand(w.console.width - 95 - 42, w.console.height - 96, w);
                    drawPlayerHand(32, w.console.height - 96, false, w);
                    drawFolded(w.console.width - 160, w.console.height - 80, w);
                    break;
                case PLAY_LEAVE:
                    {
                        int leftRight = (int)Math.Lerp(0, w.console.width / 2, counter / appearTime);
                        int topBottom = (int)Math.Lerp(-16, -256f, counter / appearTime);

                        w.plates.rawdraw(0, topBottom, 10, w.console, 0, 0, 20, 20);
                        w.plates.rawdraw(-leftRight, -16, 11, w.console, 0, 0, 20, 20);
                        w.plates.rawdraw(+leftRight, -16, 12, w.console, 0, 0, 20, 20);

                        w.console.drawSprite(128, 56 + topBottom, 64, 64, 1 + w.r.Next(3), 30, w.r.Next(2) == 0, w.r.Next(2) == 0);
                        w.console.drawSprite(288, 56 + topBottom, 64, 64, 1 + w.r.Next(3), 30, w.r.Next(2) == 0, w.r.Next(2) == 0);

                        w.plates.rawdraw(0, topBottom, 31, w.console, 0, 0, 20, 20);
                    }
                    break;
            }

            // Pot chips for both sides, showing the current bets, are drawn in every state except
            // PLAY_APPEAR.
            if (playPosition != PLAY_APPEAR)
            {
                w.drawChipPool(false, true, true, playerBet, 64, w.console.height - 128);
                w.drawChipPool(true, false, true, computerBet, w.console.width - 64, w.console.height - 128);
            }

            w.ticker();
        }

        /// <summary>
        /// Draws a 64 by 96 board from tile columns 19 and 20 and rows 0 to 2. drawFoldCall leaves
        /// out the top row, and drawSwapDone uses rows 3 and 4 instead.
        /// </summary>
        private void drawBetFoldCall(int xp, int yp, World w)
        {
            w.console.drawSprite(xp, yp, 19, 0);
            w.console.drawSprite(xp + 32, yp, 20, 0);
            w.console.drawSprite(xp, yp + 32, 19, 1);
            w.console.drawSprite(xp + 32, yp + 32, 20, 1);
            w.console.drawSprite(xp, yp + 64, 19, 2);
            w.console.drawSprite(xp + 32, yp + 64, 20, 2);
        }

        private void drawFoldCall(int xp, int yp, World w)
        {
            w.console.drawSprite(xp, yp + 32, 19, 1);
            w.console.drawSprite(xp + 32, yp + 32, 20, 1);
            w.console.drawSprite(xp, yp + 64, 19, 2);
            w.console.drawSprite(xp + 32, yp + 64, 20, 2);
        }

        private void drawSwapDone(int xp, int yp, World w)
        {
            w.console.drawSprite(xp, yp, 19, 3);
            w.console.drawSprite(xp + 32, yp, 20, 3);
            w.console.drawSprite(xp, yp + 32, 19, 4);
            w.console.drawSprite(xp + 32, yp + 32, 20, 4);
        }

        /// <summary>
        /// Draws three 32-wide tiles from row 9. When frames % 8 is 5, 6 or 7 the columns shift by
        /// 3, so the label shows its other frame 3 ticks out of every 8.
        /// </summary>
        private void drawFolded(int xp, int yp, World w)
        {
            int tiley = 0;
            if (w.frames % 8 > 4)
            {
                tiley = 3;
            }
            w.console.drawSprite(xp, yp, 20 + tiley, 9);
            w.console.drawSprite(xp + 32, yp, 21 + tiley, 9);
            w.console.drawSprite(xp + 64, yp, 22 + tiley, 9);
        }

        /// <summary>
        /// Uses the same blink as drawFolded, taken from row 13.
        /// </summary>
        private void drawThinking(int xp, int yp, World w)
        {
            int tiley = 0;
            if (w.frames % 8 > 4)
            {
                tiley = 3;
            }
            w.console.drawSprite(xp, yp, 20 + tiley, 13);
            w.console.drawSprite(xp + 32, yp, 21 + tiley, 13);
            w.console.drawSprite(xp + 64, yp, 22 + tiley, 13);
        }

        /// <summary>
        /// Uses the same blink as drawFolded, taken from row 10.
        /// </summary>
        private void drawWin(int xp, int yp, World w)
        {
            int tiley = 0;
            if (w.frames % 8 > 4)
            {
                tiley = 3;
            }
            w.console.drawSprite(xp, yp, 20 + tiley, 10);
            w.console.drawSprite(xp + 32, yp, 21 + tiley, 10);
            w.console.drawSprite(xp + 64, yp, 22 + tiley, 10);
        }

        /// <summary>
        /// Runs once per tick. It reads one-shot button presses, then advances playPosition. It
        /// returns false only from PLAY_LEAVE, and returns true early while waiting for the worker.
        /// </summary>
        public override bool update(World w)
        {
            bool up = Input2.GamePad0.Up.Press;
            bool down = Input2.GamePad0.Down.Press;
            bool left = Input2.GamePad0.Left.Press;
            bool right = Input2.GamePad0.Right.Press;

            bool cross = Input2.GamePad0.Cross.Press;
            bool circle = Input2.GamePad0.Circle.Press;
            bool square = Input2.GamePad0.Square.Press;

            switch (playPosition)
            {
                // Leaving takes appearTime + 1 ticks, after which the component pops itself off
                // the UI container.
                case PLAY_LEAVE:
                    counter++;
                    if (counter > appearTime)
                    {
                        UIContainer.getContainer().pop();
                    }
                    return false;
                case PLAY_APPEAR:
                    counter++;
                    // After 11 ticks counter is reset, so the deal animation in PLAY_BEGIN starts
                    // from zero.
                    if (counter > appearTime)
                    {
                        playPosition = PLAY_BEGIN;
                        counter = 0;
                    }
                    break;
                case PLAY_BEGIN:
                    counter++;
                    // The card sound plays once per card, on the tick after each multiple of fspd
                    // (counter 1, 6, 11, ...).
                    if (counter % fspd == 1)
                        w.console.card();
                    // After more than 50 ticks all ten card backs have landed. counter is left as
                    // it is here and reset in PLAY_DEAL.
                    if (counter > 10 * fspd)
                        playPosition = PLAY_DEAL;
                    break;
                case PLAY_DEAL:
                    // The real deck is built and shuffled only here, after the animation, and both
                    // hands come from its first ten cards.
                    EVA.init_deck(deck);
                    EVA.shuffle_deck(deck);
                    deal(playerHand);
                    deal(computerHand);

                    // Rush on the computer's tank skips the background search. The computer
                    // then keeps its dealt hand unchanged, because nothing marks its cards
                    // negative. In the other case the hand is given to the worker, and
                    // computerHand is set to null until the result is collected in
                    // PLAY_CARD_SWAP_COMPUTER.
                    if ((!playerBets && gv.selected.effect != Tank.EFF_RUSH) || (playerBets && gv.otherTank.effect != Tank.EFF_RUSH))
                    {
                        runHandInBG(computerHand);
                        computerHand = null;
                    }
                    else
                    {
                        lock (handLock)
                        {
                            finishedComputerHand = true;
                        }
                    }
                    // counter restarts so the flip animation begins at card 0.
                    playPosition = PLAY_FLIP_CARDS;
                    counter = 0;
                    break;
                case PLAY_FLIP_CARDS:
                    counter++;
                    // After 26 ticks all five cards are face up.
                    if (counter > 5 * fspd)
                    {
                        playPosition = PLAY_DISCARD_CARDS;
                    }
                    break;
                case PLAY_DISCARD_CARDS:
                    // The cursor stays within 0..4, and each press moves it by one card.
                    if (right && playerCardIndex < 4)
                    {
                        w.console.click();
                        playerCardIndex++;
                    }
                    if (left && playerCardIndex > 0)
                    {
                        w.console.click();
                        playerCardIndex--;
                    }
                    if (cross)
                    {
                        if (playerHand[playerCardIndex] > 0)
                            w.console.sad();
                        else
                            w.console.happy();

                        // Negating toggles the mark: a positive card becomes negative and is
                        // marked for discard, and pressing again restores it. sad plays when
                        // marking and happy when unmarking.
                        playerHand[playerCardIndex] *= -1;
                    }
                    // Rush on the player's tank ends discarding at once, on the first tick, so
                    // no cards can be marked.
                    if (circle || ((playerBets && gv.selected.effect == Tank.EFF_RUSH) || (!playerBets && gv.otherTank.effect == Tank.EFF_RUSH)))
                    {
                        // playerCardIndex goes back to 0 so the swap walks the hand from its first
                        // card.
                        counter = 0;
                        playerCardIndex = 0;
                        playPosition = PLAY_CARD_SWAP_PLAYER;
                    }
                    break;
                case PLAY_CARD_SWAP_PLAYER:
                    // A marked slot waits spd + 1 ticks for the animation, then the next deck card
                    // replaces it; an unmarked slot is passed in one tick. Marking two cards makes
                    // the walk take 2 × 11 + 3 = 25 ticks.
                    if (playerHand[playerCardIndex] < 0)
                    {
                        counter++;
                        if (counter > spd)
                        {
                            w.console.card();
                            playerHand[playerCardIndex] = deck[deckPointer++];
                            playerCardIndex++;
                            counter = 0;
                            if (playerCardIndex == 5)
                            {
                                playPosition = PLAY_CARD_SWAP_COMPUTER;
                                playerCardIndex = 0;
                                // Every marked slot has been replaced by now, so the sort puts
                                // five real cards back in ascending order, as deal left them.
                                Array.Sort(playerHand);
                            }
                        }
                    }
                    else
                    {
                        playerCardIndex++;
                        counter = 0;
                        if (playerCardIndex == 5)
                        {
                            playPosition = PLAY_CARD_SWAP_COMPUTER;
                            playerCardIndex = 0;
                            Array.Sort(playerHand);
                        }
                    }
                    break;
                case PLAY_CARD_SWAP_COMPUTER:
                    // While the worker is unfinished, the state returns early and nothing
                    // advances. Once it has finished, the first tick copies statHand, where the
                    // worker negated the cards it chose to discard; on the Rush path computerHand
                    // is not null, so no copy is made.
                    lock (handLock)
                    {
                        if (!finishedComputerHand)
                        {
                            return true;
                        }
                        if (computerHand == null)
                        {
                            computerHand = (int[])statHand.Clone();
                        }
                    }
                    // Same walk as the player's swap, with the computer's marked cards replaced
                    // from the same deckPointer. playerCardIndex is left at 5 afterwards, so
                    // drawComputerHand lifts no card.
                    if (computerHand[playerCardIndex] < 0)
                    {
                        counter++;
                        if (counter > spd)
                        {
                            w.console.card();
                            computerHand[playerCardIndex] = deck[deckPointer++];
                            playerCardIndex++;
                            counter = 0;
                            if (playerCardIndex == 5)
                            {
                                playPosition = PLAY_ACTION;
                                Array.Sort(computerHand);
                            }
                        }
                    }
                    else
                    {
                        playerCardIndex++;
                        counter = 0;
                        if (playerCardIndex == 5)
                        {
                            playPosition = PLAY_ACTION;
                            Array.Sort(computerHand);
                        }
                    }

                    break;
                case PLAY_ACTION:
                    // When the player acts first, cross opens PLAY_BET, circle folds and square
                    // calls. Otherwise the computer decides on the same tick, without input.
                    if (playerBets)
                    {
                        if (cross)
                        {
                            w.console.play(ConsoleCore.S_TONE_GOOD);
                            playPosition = PLAY_BET;
                            // If the player's whole stack is below the computer's minimum, the
                            // player is all in and the hand goes straight to the reveal. Otherwise
                            // the player's minimum rises to the computer's, so pmin 1 and cmin 2
                            // make both playerMinBet and playerBet 2.
                            if (playerMaxBet < computerMinBet)
                            {
                                playerBet = playerMaxBet;
                                playPosition = PLAY_REVEAL_HANDS;
                            }
                            else if (playerMinBet < computerMinBet)
                            {
                                playerMinBet = computerMinBet;
                                playerBet = playerMinBet;
                            }
                        }
                        else if (circle)
                        {
                            w.console.play(ConsoleCore.S_TONE_BAD);
                            // A fold costs the player's minimum bet as damage.
                            payout = playerMinBet;
                            playPosition = PLAY_FOLDED;

                        }
                        else if (square)
                        {
                            w.console.play(ConsoleCore.S_TONE_GOOD);
                            // A call matches the larger minimum, capped by the player's stack:
                            // pmin 1, cmin 3 and pmax 2 call for 2. called lets PLAY_BET resolve
                            // on the next tick.
                            payout = System.Math.Max(playerMinBet, computerMinBet);
                            payout = System.Math.Min(playerMaxBet, payout);
                            playerBet = payout;
                            playPosition = PLAY_BET;
                            called = true;
                        }
                    }
                    else
                    {
                        //Computer ActionDoSomething
                        int eva = EVA.eval_5hand(computerHand);
                        // The computer's action comes from the active profile, based on its hand
                        // rank.
                        int rank = EVA.hand_rank(eva);
                        switch (PlayerProfile.getActiveProfile().getAction(rank))
                        {
                            case PlayerProfile.ACTION_FOLD:
                                payout = computerMinBet;
                                playPosition = PLAY_COMPUTER_FOLDS;
                                gv.tickerQueue(PlayerProfile.getActiveProfile().getName() + " folds.", w);
                                break;
                            case PlayerProfile.ACTION_CALL:
                                // A call matches the larger minimum, capped by the computer's
                                // stack, and the player must then fold or call in
                                // PLAY_PLAYER_FOLD_CALL.
                                computerBet = System.Math.Max(playerMinBet, computerMinBet);
                                computerBet = System.Math.Min(computerMaxBet, computerBet);
                                playPosition = PLAY_PLAYER_FOLD_CALL;
                                gv.tickerQueue(PlayerProfile.getActiveProfile().getName() + " calls.", w);
                                break;
                            case PlayerProfile.ACTION_BET:
                                computerBet = System.Math.Max(playerMinBet, computerMinBet);
                                computerBet = System.Math.Min(computerMaxBet, computerBet);
                                // A bet adds the profile's amount, given the player's betting
                                // range, on top of the call, again capped by the stack. With pmin
                                // 1, cmin 2, cmax 6 and a profile bet of 3, computerBet is 5,
                                // announced as "bets 3".
                                int cbet = PlayerProfile.getActiveProfile().getBet(rank, (playerMaxBet - playerMinBet));
                                computerBet = System.Math.Min(computerBet + cbet, computerMaxBet);
                                playPosition = PLAY_PLAYER_FOLD_CALL;
                                gv.tickerQueue(PlayerProfile.getActiveProfile().getName() + " bets " + (computerBet - computerMinBet) + ".", w);
                                break;
                        }
                    }
                    break;
                case PLAY_PLAYER_FOLD_CALL:
                    // Folding costs playerMinBet. Calling raises the player's bet to the
                    // computer's, capped by the player's stack, and that becomes the payout.
                    if (circle)
                    {
                        w.console.play(ConsoleCore.S_TONE_BAD);
                        payout = playerMinBet;
                        playPosition = PLAY_FOLDED;
                    }
                    if (square)
                    {
                        //call
                        w.console.play(ConsoleCore.S_TONE_GOOD);
                        playerBet = System.Math.Min(playerMaxBet, System.Math.Max(computerBet, playerBet));
                        payout = playerBet;
                        playPosition = PLAY_REVEAL_HANDS;
                    }
                    break;
                case PLAY_BET:
                    // cross confirms the chosen bet, and called skips the wait after a square call
                    // in PLAY_ACTION.
                    if (cross || called)
                    {
                        w.console.playOnce(ConsoleCore.S_TONE_GOOD);

                        //Computer ActionDoSomething
                        int eva = EVA.eval_5hand(computerHand);
                        int rank = EVA.hand_rank(eva);
                        switch (PlayerProfile.getActiveProfile().getAction(rank))
                        {
                            case PlayerProfile.ACTION_FOLD:
                                payout = computerMinBet;
                                playPosition = PLAY_COMPUTER_FOLDS;
                                gv.tickerQueue(PlayerProfile.getActiveProfile().getName() + " folds.", w);
                                break;
                            case PlayerProfile.ACTION_CALL:
                            case PlayerProfile.ACTION_BET:
                                // The computer matches playerBet, capped by its stack, only when
                                // the player's minimum already covers its own. Otherwise
                                // computerBet and payout keep their earlier values.
                                if (playerMinBet >= computerMinBet)
                                {
                                    computerBet = System.Math.Min(playerBet, computerMaxBet);
                                    payout = computerBet;
                                }
                                playPosition = PLAY_REVEAL_HANDS;
                                gv.tickerQueue(PlayerProfile.getActiveProfile().getName() + " calls.", w);
                                break;
                        }
                    }
                    else if (up && playerBet < playerMaxBet)
                    {
                        playerBet++;
                        w.console.happy();
                    }
                    else if (down && playerBet > playerMinBet)
                    {
                        w.console.sad();
                        playerBet--;
                    }
                    break;
                case PLAY_REVEAL_HANDS:
                    // The reveal state lasts one tick, so both hands are on screen before the
                    // winner is computed.
                    playPosition = PLAY_SHOW_WINNER;
                    break;
                case PLAY_SHOW_WINNER:
                    int playerEval = EVA.eval_5hand(playerHand);
                    int computerEval = EVA.eval_5hand(computerHand);

                    // A lower evaluation counts as the better hand here, and ties go to the
                    // computer. The winner's bet becomes the payout.
                    if (playerEval < computerEval)
                    {
                        Console.WriteLine("player wins " + EVA.value_str[EVA.hand_rank(playerEval)] + " over " + EVA.value_str[EVA.hand_rank(computerEval)]);
                        playPosition = PLAY_PLAYER_WIN;
                        payout = playerBet;
                    }
                    else
                    {
                        Console.WriteLine("computer wins " + EVA.value_str[EVA.hand_rank(computerEval)] + " over " + EVA.value_str[EVA.hand_rank(playerEval)]);
                        playPosition = PLAY_COMPUTER_WIN;
                        payout = computerBet;
                    }

                    break;
                case PLAY_COMPUTER_FOLDS:
                    // In each outcome state, cross applies the damage, clears both tanks on gv and
                    // starts the leave animation.
                    if (cross)
                    {
                        // The computer folded, so its tank takes the payout from the player's
                        // tank; a fold never triggers the special effect.
                        if (playerBets)
                            dammage(gv.otherTank, gv.selected, payout, false, w);
                        else
                            dammage(gv.selected, gv.otherTank, payout, false, w);

                        gv.selected = null;
                        gv.otherTank = null;
                        counter = 0;
                        playPosition = PLAY_LEAVE;
                    }
                    break;
                case PLAY_FOLDED:
                    if (cross)
                    {
                        // The player folded, so the player's tank is hit by the computer's.
                        if (playerBets)
                            dammage(gv.selected, gv.otherTank, payout, false, w);
                        else
                            dammage(gv.otherTank, gv.selected, payout, false, w);

                        gv.selected = null;
                        gv.otherTank = null;
                        counter = 0;
                        playPosition = PLAY_LEAVE;
                    }
                    break;
                case PLAY_COMPUTER_WIN:
                    if (cross)
                    {
                        // The special effect triggers when the winning hand's rank equals the
                        // mission's specialRank.
                        int rank = EVA.hand_rank(EVA.eval_5hand(computerHand));
                        if (playerBets)
                            dammage(gv.selected, gv.otherTank, payout, (rank == MapView.missions[w.levelNumber].specialRank), w);
                        else
                            dammage(gv.otherTank, gv.selected, payout, (rank == MapView.missions[w.levelNumber].specialRank), w);
                        gv.selected = null;
                        gv.otherTank = null;
                        counter = 0;
                        playPosition = PLAY_LEAVE;
                    }
                    break;

                case PLAY_PLAYER_WIN:
                    if (cross)
                    {
                        int rank = EVA.hand_rank(EVA.eval_5hand(playerHand));
                        if (playerBets)
                            dammage(gv.otherTank, gv.selected, payout, (rank == MapView.missions[w.levelNumber].specialRank), w);
                        else
                            dammage(gv.selected, gv.otherTank, payout, (rank == MapView.missions[w.levelNumber].specialRank), w);
                        gv.selected = null;
                        gv.otherTank = null;
                        counter = 0;
                        playPosition = PLAY_LEAVE;
                    }
                    break;
            }
            
            return true;
        }

        /// <summary>
        /// t is the tank hit and ot the one firing; ot.type picks the weapon pattern, and types not
        /// listed fire nothing. A zero payout skips everything, including the hand counters.
        /// Otherwise a hit on a side-0 tank counts as a lost hand and any other side as a won hand,
        /// and the view focuses on t before firing.
        /// </summary>
        private void dammage(Tank t, Tank ot, int chips, bool special, World w)
        {
            if (chips == 0)
                return;

            if (t.side == 0)
                gv.handsLost++;
            else
                gv.handsWon++;

            gv.focus(t.txp, t.typ, w);

            switch (ot.type)
            {
                case Tank.TANK_TYPE_LIGHT:
                case Tank.TANK_TYPE_APC:
                    cannonTank(t.txp, t.typ, chips, special, w);
                    break;

                case Tank.TANK_TYPE_MCV:
                    // The MCV always applies a random effect, whatever the hand.
                    cannonTank(t.txp, t.typ, chips, true, w);
                    break;

                // The heavy tank hits the target and its four orthogonal neighbours, each for the
                // full chip count.
                case Tank.TANK_TYPE_HEAVY:
                    cannonTank(t.txp, t.typ, chips, special, w);
                    // Neighbours outside the 20 by 20 grid, or cells without a tank, are skipped
                    // inside cannonTank.
                    cannonTank(t.txp - 1, t.typ, chips, special, w);
                    cannonTank(t.txp + 1, t.typ, chips, special, w);
                    cannonTank(t.txp, t.typ - 1, chips, special, w);
                    cannonTank(t.txp, t.typ + 1, chips, special, w);
                    break;
                case Tank.TANK_TYPE_ROCKET:
                    // The rocket tank fires five rockets: one at the target and one at each point two
                    // tiles away. They are staggered by delay values from 0 to 400.
                    missileTank(t.txp, t.typ, chips, 0, special, w);
                    missileTank(t.txp + 2, t.typ, chips, 100, special, w);
                    missileTank(t.txp, t.typ - 2, chips, 200, special, w);
                    missileTank(t.txp - 2, t.typ, chips, 300, special, w);
                    missileTank(t.txp, t.typ + 2, chips, 400, special, w);
                    break;
            }
        }

        /// <summary>
        /// Hits the tank at grid cell (x, y) at once. Cells outside 0..19, a zero payout or an
        /// empty cell do nothing. Effects are placed at the tile centre, tile * 32 + 16, so cell
        /// (3, 4) explodes at pixel (112, 144).
        /// </summary>
        public void cannonTank(int x, int y, int chips, bool special, World w)
        {
            if (x < 0 || y < 0 || x > 19 || y > 19)
                return;

            if (chips == 0)
                return;
            Tank tankToShoot = gv.battleGrid[x, y];
            if (tankToShoot != null)
            {
                if (special)
                {
                    // Next(7) picks an effect index from 0 to 6, which includes Rush,
                    // checked in the swap states.
                    tankToShoot.effect = w.r.Next(7);
                    w.words(tankToShoot.x, tankToShoot.y, Tank.effects[tankToShoot.effect, 0], w.toBeAddedToInert);
                    gv.tickerQueue(Tank.effects[tankToShoot.effect, 1], w);
                }
                // The damage itself is a behaviour added to the tank, given the chip count.
                tankToShoot.addBehaviour(new HurtBehaviour(chips, w));
                w.explosion(tankToShoot.txp * 32 + 16, tankToShoot.typ * 32 + 16, w.inert);
                for (int i = 0; i < 13; i++)
                    w.smoke(tankToShoot.txp * 32 + 16, tankToShoot.typ * 32 + 16, w.inert);
                w.console.playOnce(ConsoleCore.S_EXPLODE);
            }
        }
        /// <summary>
        /// Works like cannonTank, but instead of hurting the tank now it launches a rocket at the
        /// cell with the given delay, passing the tank and chips along. The rocket is launched even
        /// at an empty cell, with a null target, while the special effect applies only when a tank
        /// is there, and at launch time.
        /// </summary>
        public void missileTank(int x, int y, int chips, int delay, bool special, World w)
        {
            if (x < 0 || y < 0 || x > 19 || y > 19)
                return;

            if (chips == 0)
                return;
            Tank tankToShoot = gv.battleGrid[x, y];
            if (tankToShoot != null)
            {
                if (special)
                {
                    tankToShoot.effect = w.r.Next(7);
                    w.words(tankToShoot.x, tankToShoot.y, Tank.effects[tankToShoot.effect, 0], w.toBeAddedToInert);
                    gv.tickerQueue(Tank.effects[tankToShoot.effect, 1], w);
                }
            }
            w.rocket(x * 32 + 16, y * 32 + 16, w.inert, delay, tankToShoot, chips);
        }

        /// <summary>
        /// Guards statHand and finishedComputerHand between the game thread and the worker. Like
        /// them it is static, so all instances share a single worker slot.
        /// </summary>
        private static volatile object handLock = new object();
        /// <summary>
        /// Set by the worker once its discards are marked, or directly in PLAY_DEAL when Rush skips
        /// the worker; cleared by beginHand.
        /// </summary>
        private static volatile bool finishedComputerHand = false;
        /// <summary>
        /// Publishes a copy of the computer's hand, so the worker and the game thread share no
        /// array, then queues the search while still holding the lock.
        /// </summary>
        private static void runHandInBG(int[] hand)
        {
            lock (handLock)
            {
                statHand = (int[])hand.Clone(); //we lock to stop cheating compare and go.
                ThreadPool.QueueUserWorkItem(computerCardTest);
            }
        }

        /// <summary>
        /// Runs a Monte Carlo search over all 32 discard masks, where bit i of a mask means swap
        /// card i, so mask 5 (binary 00101) swaps cards 0 and 2. Each mask is tried
        /// getStatisticsAbility times with a freshly shuffled deck and the scores are summed. The
        /// best mask's cards are then negated in statHand before the finished flag is set.
        /// </summary>
        private static void computerCardTest(Object obj)
        {
            Console.WriteLine("Begin test hand");
            int[] hand;
            lock (handLock)
            {
                hand = (int[])statHand.Clone(); //now we are can read the data in unlocked
            }

            int[] origHand = (int[])statHand.Clone(); //copy for card tests
            int[] testDeck = new int[52];
            // Read position in testDeck, reset for each trial.
            int p = 0;

            /* 2 ^ 5 combos */
            int[] score = new int[32];
            for (int cardSwaps = 0; cardSwaps < 32; cardSwaps++)
            {
                for (int tests = 0; tests < PlayerProfile.getActiveProfile().getStatisticsAbility(); tests++)
                {
                    EVA.init_deck(testDeck);
                    EVA.shuffle_deck(testDeck);
                    hand = (int[])origHand.Clone();
                    p = 0;
                    //swap out unwanted cards of the non duplicate type which haven't been selected
                    for (int i = 0; i < 5; i++)
                    {
                        if ((cardSwaps & (1 << i)) > 0)
                        {
                            // Replacement draws skip any card already in the trial hand, so each
                            // draw is a card the hand does not hold.
                            while (Array.Exists(hand, element => element == testDeck[p]))
                            {
                                p++;
                            }

                            hand[i] = testDeck[p++];
                        }
                    }
                    // Lower ranks score more: the score is (10 - rank) squared, so a rank of 2
                    // adds 64 and a rank of 8 adds 4. Squaring makes a few strong results outweigh
                    // many weak ones.
                    int result = 10 - EVA.hand_rank(EVA.eval_5hand(hand));
                    result *= result; //square it to give real hands high weightings
                    score[cardSwaps] += result;
                }
            }
            int selectedSolution = 0;
            // The strict > keeps the lowest mask on ties. Mask 0, which keeps every card, wins
            // when all scores are equal, as when getStatisticsAbility is 0.
            for (int cardSwaps = 0; cardSwaps < 32; cardSwaps++)
            {
                if (score[cardSwaps] > score[selectedSolution])
                {
                    selectedSolution = cardSwaps;
                }
            }
            for (int i = 0; i < 5; i++)
            {
                if ((selectedSolution & (1 << i)) > 0) //we want to swap this card
                {
                    lock (handLock)
                    {
                        // Negating marks a card for discard, as the player's cross does, and
                        // PLAY_CARD_SWAP_COMPUTER replaces every negative entry.
                        statHand[i] *= -1;
                    }
                }
            }
            lock (handLock)
            {
                // Set last, after all the marks, so the game thread copies statHand only once it
                // is complete.
                finishedComputerHand = true;
            }
            Console.WriteLine("Test hand complete.");
        }

        /// <summary>
        /// A card is two stacked 32-pixel tiles; hidden cards use column 16, rows 0 and 1.
        /// </summary>
        public static void drawHiddenCard(int x, int y, World w)
        {
            w.console.drawSprite(x, y, 16, 0);
            w.console.drawSprite(x, y + 32, 16, 1);
        }

        /// <summary>
        /// Draws the card face from column 15 plus a small tile whose row comes from (card &gt;&gt;
        /// 8) &amp; 15. Flag bits 8192 and 16384 pick the other small-tile column and, together
        /// with 32768, which lower tile is drawn; a card of -1 gets its own fixed tiles.
        /// </summary>
        public static void drawCard(int x, int y, int card, World w)
        {
            w.console.drawSprite(x, y, 15, 0);
            w.console.drawSprite(x, y + 32, 15, 1);

            if (card == -1)
            {
                w.console.drawSprite(x, y + 32, 15, 2);
                w.console.drawSpriteSmall(x + 6, y + 20, 34, 15);

            }
            else
            {
                int tiley = (card >> 8) & 15;
                if ((card & 16384) != 0 || (card & 8192) != 0)
                    w.console.drawSpriteSmall(x + 6, y + 20, 35, 2 + tiley);
                else
                    w.console.drawSpriteSmall(x + 6, y + 20, 34, 2 + tiley);
                if ((card & 32768) != 0)
                    w.console.drawSprite(x, y + 32, 15, 3);
                else if ((card & 16384) != 0)
                    w.console.drawSprite(x, y + 32, 16, 3);
                else if ((card & 8192) != 0)
                    w.console.drawSprite(x, y + 32, 16, 2);
                else
                    w.console.drawSprite(x, y + 32, 15, 2);
            }
        }

        /// <summary>
        /// Draws five card backs 19 pixels apart, so they overlap.
        /// </summary>
        public static void drawHiddenHand(int x, int y, World w)
        {
            for (int i = 0; i < 5; i++)
            {
                drawHiddenCard(x + (i % 5) * 19, y, w);
            }
        }

        /// <summary>
        /// Draws each card face up, lifting the one at playerCardIndex by 16 pixels, and shows the
        /// hand's rank name in the reveal and result states.
        /// </summary>
        public void drawComputerHand(int x, int y, int[] hand, World w)
        {
            for (int i = 0; i < hand.Length; i++)
            {
                drawCard(x + (i % 5) * 19, y + (i == playerCardIndex ? -16 : 0), hand[i], w);
            }

            if (playPosition == PLAY_REVEAL_HANDS || playPosition == PLAY_SHOW_WINNER || playPosition == PLAY_COMPUTER_WIN || playPosition == PLAY_PLAYER_WIN)
            {
                drawComputerHandRank(computerHand, w);
            }
        }

        /// <summary>
        /// Marked, negative cards are drawn face down, and the rank name appears beneath the hand
        /// once no card is marked.
        /// </summary>
        public void drawPlayerHand(int x, int y, bool interactive, World w)
        {
            int[] hand = playerHand;
            for (int i = 0; i < hand.Length; i++)
            {
                if (hand[i] < 0)
                    drawHiddenCard(x + (i % 5) * 19, y + ((interactive && i == playerCardIndex) ? 8 : 0), w);
                else
                    drawCard(x + (i % 5) * 19, y + ((interactive && i == playerCardIndex) ? 8 : 0), hand[i], w);
            }
            drawPlayerHandRank(hand, w);
        }

        /// <summary>
        /// The rank name is shown only when no entry is negative, since a marked entry is not a
        /// real card. It is centred on x = 128, while the computer's is centred on x = 352.
        /// </summary>
        public void drawPlayerHandRank(int[] hand, World w)
        {
            if (hand[0] < 0 || hand[1] < 0 || hand[2] < 0 || hand[3] < 0 || hand[4] < 0)
                return;
            string result = EVA.value_str[EVA.hand_rank(EVA.eval_5hand(hand))];
            w.drawString(128 - w.measureString(result) / 2, w.console.height - 32 + 10, result);
        }

        public void drawComputerHandRank(int[] hand, World w)
        {
            if (hand[0] < 0 || hand[1] < 0 || hand[2] < 0 || hand[3] < 0 || hand[4] < 0)
                return;
            string result = EVA.value_str[EVA.hand_rank(EVA.eval_5hand(hand))];
            w.drawString(352 - w.measureString(result) / 2, w.console.height - 32 + 10, result);
        }
    }
}
