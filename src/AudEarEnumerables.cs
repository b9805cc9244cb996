/*
 * Supplies fixed ear sequences for methods that take an enumeration of ears: none, left then
 * right, or one given ear. BothEars and Only build a new array on each call.
 */
using System.Collections.Generic;
using System.Linq;

namespace DORRAVEL
{
    // A series of convenience enumerations of ears
    public static class AudEarEnumerables
    {
        public static IEnumerable<audEar> NoEars
        {
            get
            {
                return Enumerable.Empty<audEar>();
            }
        }

        public static IEnumerable<audEar> BothEars
        {
            get
            {
                return new [] { audEar.Left, audEar.Right };
            }
        }

        public static IEnumerable<audEar> Only(audEar ear)
        {
            return new[] { ear };
        }
    }
}
