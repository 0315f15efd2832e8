/*
 * Opponent personality for the card hands, held as one static active profile. loadPlayerProfile
 * builds a fresh profile, and for each known name it overwrites every tuning field; an unknown
 * name keeps the field initialisers. getAction and getBet turn a hand rank into a decision,
 * treating lower rank numbers as stronger hands. Several getters draw from one shared Random, so
 * the same profile can give different results on each call.
 */
using System;
using System.Linq;
using System.Timers;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace TankGame
{
    public class PlayerProfile
    {
        /// <summary>
        /// Return codes of getAction.
        /// </summary>
        public const int ACTION_FOLD = 0;
        public const int ACTION_CALL = 1;
        public const int ACTION_BET = 2;

        /// <summary>
        /// Shared by all callers and replaced on each loadPlayerProfile.
        /// </summary>
        private static PlayerProfile active;        

        /// <summary>
        /// willOverbet succeeds with a chance of 1/overbet.
        /// </summary>
        private int overbet = 3;

        /// <summary>
        /// willBluff succeeds with a chance of 1/bluff, so 5 gives 20%.
        /// </summary>
        private int bluff = 5;

        /// <summary>
        /// Returned unchanged by getStatisticsAbility.
        /// </summary>
        private int stats = 1000;

        // This value is relative over a range from 0 to 10
        private int placement = 2;

        // Name of profile
        private string name = "Enemy";

        // Minimum hand value to play back
        private int minhand = 8;

        // Good hand value to play on
        private int nomhand = 6;

        // Confident to bet high on this hand
        private int goodhand = 5;

        /// <summary>
        /// Base bet fractions of the chip count; each call adds a random amount from 0 up to
        /// betvariance on top.
        /// </summary>
        private float nombet = 0.2f;
        private float goodbet = 0.6f;
        private float betvariance = 0.3f;

        private static System.Random r = new System.Random();

        /// <summary>
        /// Private, so instances come only from loadPlayerProfile.
        /// </summary>
        private PlayerProfile()
        {
        }

        /// <summary>
        /// Each call rolls willBluff afresh, independently of the roll inside getBet.
        /// </summary>
        public int getAction(int rank)
        {
            if (willBluff())
            {
                return ACTION_BET;
            }
            else
            {
                // Lowest-hand definitions
                if (rank == getMinimumHand())
                {
                    // Just meets the hand - CALL
                    return ACTION_CALL;
                }
                else if (rank > getMinimumHand())
                {
                    // Worse than acceptable hand - FOLD
                    return ACTION_FOLD;
                }
                else
                {
                    // Ranks below minhand count as better than the minimum, so they are bet on.
                    return ACTION_BET;
                }
            }
            
        }

        /// <summary>
        /// Bands for the Enemy profile with 10 chips: at or above minhand 8 the bet is 1. From
        /// nomhand 7 up to 8 it is 10*(0.4 + up to 0.3), which truncates to 4 to 6. Below 7 it is
        /// 10*(0.8 + up to 0.3), which truncates to 8 to 10.
        /// </summary>
        public int getBet(int rank, int chips)
        {
            if (willBluff())
            {
                // Random.Next(chips) gives 0 to chips-1, so a bluff bets between 1 and chips.
                return r.Next(chips)+1;
            }
            else if (rank >= getMinimumHand())
            {
                return 1;
            }
            else if (rank <= getMinimumHand() && rank >= getNominalHand())
            {
                return (int)(chips * getNominalBet());
            }
            else
            {
                return (int)(chips * getGoodBet());
            }
        }

        public static PlayerProfile getActiveProfile()
        {
            // Loads the default Enemy profile on first use if no profile has been loaded yet.
            if (active == null)
            {
                Console.WriteLine("WARNING NO PLAYER PROFILE LOADED - LOADING DEFAULT");
                loadPlayerProfile("Enemy");
                
            }
            return active;
        }

        public static void loadPlayerProfile(String name)
        {
            // A new instance each time, so fields from a previous profile never carry over.
            active = new PlayerProfile();
            active.name = name;

            // Names are matched exactly, case-sensitively, with String.Equals.
            if (name.Equals("Baz"))
            {
                active.overbet = 3;
                active.bluff = 5;
                active.stats = 1000;
                active.placement = 2;
                // With minhand 9, getAction calls on rank 9, folds above it and bets below it.
                active.minhand = 9;
                active.nomhand = 8;
                active.goodhand = 7;
                active.nombet = 0.2f;
                active.goodbet = 0.6f;
                active.betvariance = 0.3f;
            }
            else if (name.Equals("Wolfgang"))
            {
                active.overbet = 3;
                active.bluff = 10;
                active.stats = 800;
                active.placement = 1;
                active.minhand = 9;
                active.nomhand = 8;
                active.goodhand = 7;
                active.nombet = 0.2f;
                active.goodbet = 0.6f;
                active.betvariance = 0.1f;
            }
            else if (name.Equals("Thomas"))
            {
                active.overbet = 2;
                active.bluff = 5;
                active.stats = 1500;
                active.placement = 4;
                active.minhand = 8;
                active.nomhand = 6;
                active.goodhand = 4;
                active.nombet = 0.5f;
                active.goodbet = 1.0f;
                active.betvariance = 0.2f;
            }
            else if (name.Equals("Charles"))
            {
                active.overbet = 5;
                active.bluff = 20;
                active.stats = 2000;
                active.placement = 1;
                active.minhand = 8;
                active.nomhand = 7;
                active.goodhand = 6;
                active.nombet = 0.2f;
                active.goodbet = 0.4f;
                active.betvariance = 0.1f;
            }
            else if (name.Equals("Len"))
            {
                active.overbet = 2;
                active.bluff = 2;
                active.stats = 300;
                active.placement = 10;
                active.minhand = 9;
                active.nomhand = 7;
                active.goodhand = 6;
                active.nombet = 0.8f;
                active.goodbet = 1.0f;
                active.betvariance = 0.2f;
            }
            else if (name.Equals("Vincent"))
            {
                active.overbet = 10;
                active.bluff = 10;
                active.stats = 3000;
                active.placement = 3;
                active.minhand = 7;
                active.nomhand = 6;
                active.goodhand = 5;
                active.nombet = 0.8f;
                active.goodbet = 1.0f;
                active.betvariance = 0.2f;
            }
            else if (name.Equals("Amanda"))
            {
                active.overbet = 3;
                active.bluff = 2;
                active.stats = 300;
                active.placement = 1;
                active.minhand = 8;
                active.nomhand = 6;
                active.goodhand = 5;
                // Small base bets with a variance of 0.8 make this profile's bet size vary the
                // most relative to its base.
                active.nombet = 0.1f;
                active.goodbet = 0.2f;
                active.betvariance = 0.8f;
            }
            else if (name.Equals("Kate"))
            {
                // An overbet of 30 makes willOverbet succeed about 1 time in 30, and a bluff of 20
                // gives a 5% bluff chance.
                active.overbet = 30;
                active.bluff = 20;
                active.stats = 3000;
                active.placement = 1;
                active.minhand = 8;
                active.nomhand = 6;
                active.goodhand = 5;
                active.nombet = 0.4f;
                active.goodbet = 0.6f;
                active.betvariance = 0.2f;
            }
            else if (name.Equals("Fiona"))
            {
                active.overbet = 2;
                active.bluff = 2;
                active.stats = 300;
                active.placement = 10;
                active.minhand = 9;
                active.nomhand = 7;
                active.goodhand = 6;
                active.nombet = 0.8f;
                active.goodbet = 1.0f;
                active.betvariance = 0.2f;
            }
            else if (name.Equals("Sally"))
            {
                active.overbet = 8;
                active.bluff = 8;
                active.stats = 3000;
                active.placement = 8;
                active.minhand = 8;
                active.nomhand = 6;
                active.goodhand = 5;
                active.nombet = 0.2f;
                active.goodbet = 0.8f;
                active.betvariance = 0.1f;
            }
            else if (name.Equals("Enemy"))
            {
                active.overbet = 5;
                active.bluff = 5;
                active.stats = 3000;
                active.placement = 1;
                active.minhand = 8;
                active.nomhand = 7;
                active.goodhand = 6;
                active.nombet = 0.4f;
                active.goodbet = 0.8f;
                active.betvariance = 0.3f;
            }
        }

        public String getName()
        {
            return name;
        }

        public int getMinimumHand()
        {
            return minhand;
        }

        public int getNominalHand()
        {
            return nomhand;
        }

        public int getGoodHand()
        {
            return goodhand;
        }

        public float getNominalBet()
        {
            // The result lies in [nombet, nombet + betvariance).
            return nombet + (float)r.NextDouble() * betvariance;
        }

        public float getGoodBet()
        {
            return goodbet + (float)r.NextDouble() * betvariance;
        }

        public int getStatisticsAbility()
        {
            return stats;
        }

        public int getPlacementAbility()
        {
            // Returns a random value from 0 to placement-1, so a placement of 1 always gives 0.
            return r.Next(placement);
        }

        public bool willBluff()
        {
            return r.Next(bluff) == 0;
        }

        public bool willOverbet()
        {
            return r.Next(overbet) == 0;
        }
    }
}
