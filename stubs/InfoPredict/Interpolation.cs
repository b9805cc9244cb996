// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): interpolation of levels across frequency,
// used by the fitting calculations.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORRAVEL.InfoPredict
{
    /// <summary>
    /// Reads a level at any frequency from levels given at some frequencies: linear in the
    /// logarithm of frequency between the given points, flat beyond the lowest and highest.
    /// </summary>
    internal static class Interpolation
    {
        /// <summary>
        /// Null when no levels are given.
        /// </summary>
        internal static int? At(IEnumerable<KeyValuePair<int, int>> levels, int frequency)
        {
            var points = levels?.Where(p => p.Key > 0).OrderBy(p => p.Key).ToList();
            if (points == null || points.Count == 0)
            {
                return null;
            }

            if (frequency <= points[0].Key)
            {
                return points[0].Value;
            }

            if (frequency >= points[points.Count - 1].Key)
            {
                return points[points.Count - 1].Value;
            }

            var upper = points.First(p => p.Key >= frequency);
            if (upper.Key == frequency)
            {
                return upper.Value;
            }

            var lower = points.Last(p => p.Key < frequency);
            var position = Math.Log((double)frequency / lower.Key) / Math.Log((double)upper.Key / lower.Key);
            return (int)Math.Round(lower.Value + position * (upper.Value - lower.Value), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The levels at each of <paramref name="frequencies"/>, or an empty dictionary when no
        /// levels are given.
        /// </summary>
        internal static Dictionary<int, int> AtEach(IEnumerable<KeyValuePair<int, int>> levels, IEnumerable<int> frequencies)
        {
            var list = levels?.ToList();
            var result = new Dictionary<int, int>();
            foreach (var frequency in frequencies)
            {
                var level = At(list, frequency);
                if (level.HasValue)
                {
                    result[frequency] = level.Value;
                }
            }

            return result;
        }
    }
}
