// Stand-in for the maker's DORRAVEL.Models library (not served): the key of a program slot.
using System;

namespace DORRAVEL.Models.Fitting
{
    /// <summary>
    /// A program slot of a hearing aid, by zero-based index (number = index + 1).
    /// </summary>
    public struct ProgramSlotKey : IEquatable<ProgramSlotKey>
    {
        private ProgramSlotKey(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            Index = index;
        }

        public static ProgramSlotKey FromIndex(int zeroBasedIndex)
        {
            return new ProgramSlotKey(zeroBasedIndex);
        }

        public static ProgramSlotKey FromNumber(int oneBasedNumber)
        {
            return new ProgramSlotKey(oneBasedNumber - 1);
        }

        public int Index { get; }

        public int Number => Index + 1;

        public bool Equals(ProgramSlotKey other)
        {
            return Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            return obj is ProgramSlotKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Index;
        }

        public override string ToString()
        {
            return "Program " + Number;
        }
    }
}
