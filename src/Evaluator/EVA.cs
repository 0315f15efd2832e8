using System;
using System.Collections.Generic;

namespace Evaluator
{
	/// <summary>
	/// Five-card poker hands. A card packs one bit 16+rank for its rank, one suit bit (0x8000
	/// clubs, 0x4000 diamonds, 0x2000 hearts, 0x1000 spades), the rank 0-12 (deuce to ace) in bits
	/// 8-11 and the rank's prime in the low byte. A hand's value is its equivalence class, 1 (royal
	/// flush) to 7462 (7-5-4-3-2 of mixed suits): lower is stronger and equal hands are equal.
	/// </summary>
	public static class EVA
	{
		public static readonly string[] value_str = { "", "Straight Flush", "Four of a Kind", "Full House", "Flush", "Straight", "Three of a Kind", "Two Pair", "One Pair", "High Card" };

		private static readonly int[] primes = { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41 };

		// The weakest class of each category, straight flush (1) to high card (9).
		private static readonly int[] rank_bounds = { 10, 166, 322, 1599, 1609, 2467, 3325, 6185, 7462 };

		// The class of every rank pattern, keyed by its primes' product, doubled and plus one for a
		// flush: the product names the ranks whatever their order.
		private static readonly Dictionary<long, int> classes = number_patterns();

		public static void init_deck(int[] deck)
		{
			int n = 0;
			for (int suit = 0x8000; suit >= 0x1000; suit >>= 1)
				for (int rank = 0; rank < 13; rank++)
					deck[n++] = (1 << (16 + rank)) | suit | (rank << 8) | primes[rank];
		}

		/// <summary>
		/// Fisher-Yates; Random.Shared may be used by the game thread and a pool thread at once.
		/// </summary>
		public static void shuffle_deck(int[] deck)
		{
			for (int i = deck.Length - 1; i > 0; i--)
			{
				int j = Random.Shared.Next(i + 1);
				int t = deck[i];
				deck[i] = deck[j];
				deck[j] = t;
			}
		}

		public static int eval_5hand(int[] hand)
		{
			long product = 1;
			int suits = 0xF000;
			for (int i = 0; i < 5; i++)
			{
				product *= hand[i] & 0xFF;
				suits &= hand[i];
			}
			return classes[product * 2 + (suits != 0 ? 1 : 0)];
		}

		public static int hand_rank(int value)
		{
			int rank = 1;
			while (value > rank_bounds[rank - 1])
				rank++;
			return rank;
		}

		/// <summary>
		/// Lists every rank pattern a hand can have (with a flush variant where the ranks differ),
		/// sorts them strongest first and numbers them from 1.
		/// </summary>
		private static Dictionary<long, int> number_patterns()
		{
			List<KeyValuePair<long, int[]>> patterns = new List<KeyValuePair<long, int[]>>();
			int[] ranks = new int[5];
			collect(patterns, ranks, 0, 12);
			patterns.Sort((a, b) => compare(b.Value, a.Value));
			Dictionary<long, int> numbered = new Dictionary<long, int>();
			for (int i = 0; i < patterns.Count; i++)
				numbered[patterns[i].Key] = i + 1;
			return numbered;
		}

		// Fills ranks[n..4] with ranks no higher than max, at most four of one rank.
		private static void collect(List<KeyValuePair<long, int[]>> patterns, int[] ranks, int n, int max)
		{
			if (n == 5)
			{
				long product = 1;
				bool distinct = true;
				for (int i = 0; i < 5; i++)
				{
					product *= primes[ranks[i]];
					if (i > 0 && ranks[i] == ranks[i - 1])
						distinct = false;
				}
				patterns.Add(new KeyValuePair<long, int[]>(product * 2, strength(ranks, false)));
				if (distinct)
					patterns.Add(new KeyValuePair<long, int[]>(product * 2 + 1, strength(ranks, true)));
				return;
			}
			for (int r = max; r >= 0; r--)
			{
				if (n >= 4 && ranks[n - 4] == r)
					continue;
				ranks[n] = r;
				collect(patterns, ranks, n + 1, r);
			}
		}

		/// <summary>
		/// Category (8 straight flush down to 0 high card), then the ranks that break ties: for a
		/// straight its top card, the five playing low as 5-4-3-2-A; else the ranks by how many of
		/// each, then by rank. ranks runs from high to low.
		/// </summary>
		private static int[] strength(int[] ranks, bool flush)
		{
			int[] count = new int[13];
			foreach (int r in ranks)
				count[r]++;
			List<int> order = new List<int>(ranks);
			order.Sort((a, b) => count[a] != count[b] ? count[b] - count[a] : b - a);
			List<int> distinct = new List<int>();
			foreach (int r in order)
				if (!distinct.Contains(r))
					distinct.Add(r);

			int top = -1;
			if (distinct.Count == 5 && ranks[0] - ranks[4] == 4)
				top = ranks[0];
			else if (distinct.Count == 5 && ranks[0] == 12 && ranks[1] == 3)
				top = 3;

			int category;
			if (top >= 0)
				category = flush ? 8 : 4;
			else if (flush)
				category = 5;
			else if (count[order[0]] == 4)
				category = 7;
			else if (count[order[0]] == 3)
				category = distinct.Count == 2 ? 6 : 3;
			else if (count[order[0]] == 2)
				category = distinct.Count == 3 ? 2 : 1;
			else
				category = 0;

			List<int> key = new List<int> { category };
			if (top >= 0)
				key.Add(top);
			else
				key.AddRange(distinct);
			return key.ToArray();
		}

		private static int compare(int[] a, int[] b)
		{
			for (int i = 0; i < a.Length && i < b.Length; i++)
				if (a[i] != b[i])
					return a[i] - b[i];
			return a.Length - b.Length;
		}
	}
}
