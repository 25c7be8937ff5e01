/*
 * Counts how often each integer value occurs, keeping value-to-count pairs in a Hashtable and
 * reporting the value with the highest total.
 */
using System;
using System.Collections;

namespace Barcodes
{
    /// <summary>
    /// Summary description for Histogram.
    /// </summary>
    internal class Histogram
    {
        #region Member Variables

        private Hashtable counts;

        #endregion

        /// <summary>
        /// Constructor;
        /// </summary>
        public Histogram()
        {
            counts = new Hashtable();
        }

        internal bool IsEmpty()
        {
            return counts == null || counts.Count == 0;
        }

        internal void Increment(int value)
        {
            if (!counts.Contains(value))
            {
                counts.Add(value, 1);
                return;
            }
            // Counts are stored boxed as int, so the existing entry is unboxed before adding;
            // AddCount follows the same pattern with an arbitrary amount.
            counts[value] = (int)counts[value] + 1;
        }

        internal void AddCount(int value, int amount)
        {
            if (!counts.Contains(value))
            {
                counts.Add(value, amount);
                return;
            }
            counts[value] = (int)counts[value] + amount;
        }

        internal int GetMostFrequent()
        {
            if (counts.Count == 0)
            {
                return -1;
            }
            int maxCount = -1;
            int mostFrequent = 0;
            foreach (int key in counts.Keys)
            {
                int count = (int)counts[key];
                // The strict greater-than keeps the first key seen among equal counts, so ties
                // depend on Hashtable enumeration order, not insertion order; after Increment(3)
                // twice and Increment(7) once, it returns 3.
                if (count > maxCount)
                {
                    maxCount = count;
                    mostFrequent = key;
                }
            }
            return mostFrequent;
        }
    }
}
