using System;

namespace Mars.Core
{
    /// <summary>
    /// Seeded, repeatable random numbers (xorshift64*): the same seed gives the same sequence on
    /// every run and platform, so a level rebuilds from its saved seed.
    /// </summary>
    public class RandomEx
    {
        public static RandomEx Instance = new RandomEx(DateTime.Now.Ticks);

        ulong state;

        public RandomEx(long seed)
        {
            // splitmix64 of the seed, so that near seeds give unrelated sequences; never 0.
            ulong z = (ulong)seed + 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            state = z ^ (z >> 31);
            if (state == 0)
                state = 0x9E3779B97F4A7C15UL;
        }

        ulong NextULong()
        {
            state ^= state >> 12;
            state ^= state << 25;
            state ^= state >> 27;
            return state * 0x2545F4914F6CDD1DUL;
        }

        /// <summary>[0, max); 0 when max is 0 or less.</summary>
        public int Next(int max)
        {
            if (max <= 0)
                return 0;
            return (int)(NextULong() % (ulong)max);
        }

        /// <summary>[min, max); min when max is not above min.</summary>
        public int Next(int min, int max)
        {
            if (max <= min)
                return min;
            return (int)(min + (long)(NextULong() % (ulong)((long)max - min)));
        }

        /// <summary>
        /// A weighted pick: the index of the chosen weight. Weights of 0 or less are never
        /// chosen; -1 when no weight is positive. total is the sum of the weights, or -1 to have
        /// it summed here.
        /// </summary>
        public int Select(int[] weights, int total = -1)
        {
            if (total < 0)
            {
                total = 0;
                foreach (var w in weights)
                    if (w > 0)
                        total += w;
            }
            int last = -1;
            int roll = Next(total);
            for (int i = 0; i < weights.Length; i++)
            {
                if (weights[i] <= 0)
                    continue;
                last = i;
                roll -= weights[i];
                if (roll < 0)
                    return i;
            }
            return last;
        }

        /// <summary>A weighted pick over rows by each row's "weight"; returns the row's index.</summary>
        public int Select(Dbase[] rows, int total)
        {
            var weights = new int[rows.Length];
            for (int i = 0; i < rows.Length; i++)
                weights[i] = rows[i].QueryInt("weight");
            return Select(weights, total);
        }

        /// <summary>n distinct indices of [0, m) in random order (n is capped at m).</summary>
        public int[] SelectNFromM(int m, int n)
        {
            if (n > m)
                n = m;
            var all = new int[m];
            for (int i = 0; i < m; i++)
                all[i] = i;
            var result = new int[n];
            for (int i = 0; i < n; i++)
            {
                int j = i + Next(m - i);
                int t = all[i];
                all[i] = all[j];
                all[j] = t;
                result[i] = all[i];
            }
            return result;
        }
    }
}
