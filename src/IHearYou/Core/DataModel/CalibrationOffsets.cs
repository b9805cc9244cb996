/*
 * Looks up fixed per-bin calibration offset tables by tube family, tube size and FFT bin count,
 * and combines two such tables into a per-bin difference. GetOffsets calls CalData once for the
 * source tube and once for the target tube, then pairs the two sequences by index and subtracts
 * the source entry from the target entry. The tables are static readonly fields built once by
 * their initializers and returned directly by CalData without copying, so every caller shares the
 * same instances. A bin count of 32 selects the 32-entry tables, while 64 and 128 both select
 * 64-entry tables. Any other count, or a tube with no table for the chosen count, makes CalData
 * throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Models.Fitting;

namespace DORRAVEL.IHearYou.Core.DataModel
{
    /// <summary>
    /// Holds only static fields and methods, so there is no per-instance state. Each field is
    /// readonly and assigned only by its initializer, so the table a field names is fixed for the
    /// program's lifetime.
    /// </summary>
    public static class CalibrationOffsets
    {
        /// <summary>
        /// Sixty-four entries, one per bin, returned only when fftBinCount is 64 or 128, by the
        /// first of the three cases under the existing comment in CalData. Its first entry is
        /// CalOffset(0, 0) while the next three are CalOffset(-3, 2), so bin 0 does not follow its
        /// neighbours.
        /// </summary>
        private static readonly IEnumerable<CalOffset> KnowlesN64Calibrations = new[]
        {
            new CalOffset(0, 0), new CalOffset(-3, 2), new CalOffset(-3, 2), new CalOffset(-3, 2),
            new CalOffset(-2, 2), new CalOffset(-2, 1), new CalOffset(-3, 3), new CalOffset(-2, 1),
            new CalOffset(-3, 2), new CalOffset(-2, 1), new CalOffset(-2, 2), new CalOffset(-3, 2),
            new CalOffset(-2, 2), new CalOffset(-2, 2), new CalOffset(-2, 1), new CalOffset(-1, 2),
            new CalOffset(-2, 2), new CalOffset(-2, 2), new CalOffset(-1, 2), new CalOffset(-1, 2),
            new CalOffset(-2, 2), new CalOffset(-2, 2), new CalOffset(-2, 1), new CalOffset(-1, 1),
            new CalOffset(-1, 1), new CalOffset(-1, 0), new CalOffset(0, 1), new CalOffset(1, 0),
            new CalOffset(0, 0), new CalOffset(0, 1), new CalOffset(0, 1), new CalOffset(0, 2),
            new CalOffset(-1, 2), new CalOffset(-2, 4), new CalOffset(-2, 3), new CalOffset(-3, 5),
            new CalOffset(-3, 5), new CalOffset(-3, 4), new CalOffset(-2, 4), new CalOffset(-4, 5),
            new CalOffset(-4, 3), new CalOffset(-2, 2), new CalOffset(-1, 2), new CalOffset(0, 2),
            new CalOffset(0, 1), new CalOffset(0, 1), new CalOffset(0, 2), new CalOffset(0, 1),
            new CalOffset(0, 1), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
            new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
            new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(-1, 0),
            new CalOffset(-3, 0), new CalOffset(-3, 0), new CalOffset(-3, 0), new CalOffset(-3, 0)
        };

        /// <summary>
        /// Sixty-four entries in which the two fields are equal in every entry. It is returned by
        /// the second case under the existing comment in CalData, and only for 64 or 128 bins.
        /// Paired in GetOffsets with a zero-filled table, element 0 becomes CalOffset(21, 21) with
        /// CalOffset(0, 0) subtracted from it, or the reverse, depending on which tube is the from
        /// side.
        /// </summary>
        private static readonly IEnumerable<CalOffset> KnowlesPowerReceiverOffsets = new[]
        {
            new CalOffset(21, 21), new CalOffset(21, 21), new CalOffset(21, 21), new CalOffset(21, 21),
            new CalOffset(20, 20), new CalOffset(20, 20), new CalOffset(20, 20), new CalOffset(19, 19),
            new CalOffset(20, 20), new CalOffset(19, 19), new CalOffset(19, 19), new CalOffset(19, 19),
            new CalOffset(19, 19), new CalOffset(20, 20), new CalOffset(20, 20), new CalOffset(21, 21),
            new CalOffset(22, 22), new CalOffset(22, 22), new CalOffset(23, 23), new CalOffset(22, 22),
            new CalOffset(21, 21), new CalOffset(19, 19), new CalOffset(17, 17), new CalOffset(14, 14),
            new CalOffset(12, 12), new CalOffset(10, 10), new CalOffset(8, 8), new CalOffset(7, 7),
            new CalOffset(5, 5), new CalOffset(4, 4), new CalOffset(3, 3), new CalOffset(2, 2),
            new CalOffset(2, 2), new CalOffset(3, 3), new CalOffset(4, 4), new CalOffset(5, 5),
            new CalOffset(6, 6), new CalOffset(6, 6), new CalOffset(7, 7), new CalOffset(9, 9),
            new CalOffset(10, 10), new CalOffset(11, 11), new CalOffset(12, 12), new CalOffset(13, 13),
            new CalOffset(14, 14), new CalOffset(15, 15), new CalOffset(17, 17), new CalOffset(19, 19),
            new CalOffset(20, 20), new CalOffset(20, 20), new CalOffset(19, 19), new CalOffset(19, 19),
            new CalOffset(17, 17), new CalOffset(16, 16), new CalOffset(14, 14), new CalOffset(13, 13),
            new CalOffset(12, 12), new CalOffset(11, 11), new CalOffset(10, 10), new CalOffset(10, 10),
            new CalOffset(10, 10), new CalOffset(10, 10), new CalOffset(10, 10), new CalOffset(10, 10)
        };
        
        /// <summary>
        /// Thirty-two entries, used only when fftBinCount is 32 and the tube is BiggsBored with
        /// size L. The 0 in the name pairs with L in CalData, not with the smallest size. The last
        /// six entries are all CalOffset(0, 0).
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyBSize0Offsets = new[]
        {
        new CalOffset(0, 0), new CalOffset(2, 0), new CalOffset(2, 1), new CalOffset(-2, -2),
        new CalOffset(-2, -2), new CalOffset(0, 0), new CalOffset(-1, 0), new CalOffset(2, 2),
        new CalOffset(4, 2), new CalOffset(-2, -2), new CalOffset(-4, -3), new CalOffset(-2, -2),
        new CalOffset(0, 0), new CalOffset(0, -1), new CalOffset(-3, -2), new CalOffset(-5, 0),
        new CalOffset(-2, 2), new CalOffset(0, 4), new CalOffset(3, 0), new CalOffset(5, 0),
        new CalOffset(-3, 0), new CalOffset(-3, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(5, 0), new CalOffset(-4, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0)
        };

        /// <summary>
        /// Thirty-two entries, used only for 32 bins with BiggsBored size XS. The final seven
        /// entries are CalOffset(0, 0).
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyBSize1Offsets = new[]
        {
        new CalOffset(0, 0), new CalOffset(3, 0), new CalOffset(1, 1), new CalOffset(-2, -1),
        new CalOffset(-1, -1), new CalOffset(0, 0), new CalOffset(-1, 0), new CalOffset(2, 1),
        new CalOffset(3, 1), new CalOffset(-2, -1), new CalOffset(-3, -2), new CalOffset(-1, -1),
        new CalOffset(1, 1), new CalOffset(-1, -1), new CalOffset(-3, -2), new CalOffset(-3, -2),
        new CalOffset(-2, -2), new CalOffset(0, 0), new CalOffset(1, 1), new CalOffset(2, 4),
        new CalOffset(-5, -4), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(1, 0),
        new CalOffset(-5, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0)
        };

        /// <summary>
        /// All 32 entries are CalOffset(0, 0). For 32 bins, a BiggsBored size M tube therefore
        /// matches an EarHook50 tube: either one on the from side leaves each GetOffsets element as
        /// toOffset - CalOffset(0, 0).
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyBSize2Offsets = new[]
        {
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0)
        };

        /// <summary>
        /// Thirty-two entries for BiggsBored size S at 32 bins. Every entry from index 19 to 31 is
        /// CalOffset(0, 0).
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyBSize3Offsets = new[]
        {
        new CalOffset(0, 0), new CalOffset(0, -1), new CalOffset(0, 0), new CalOffset(1, 1),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(-1, -1), new CalOffset(-2, -1),
        new CalOffset(-1, -1), new CalOffset(2, 2), new CalOffset(1, 1), new CalOffset(0, 0),
        new CalOffset(-2, 0), new CalOffset(1, 1), new CalOffset(1, 1), new CalOffset(-1, -1),
        new CalOffset(-3, -3), new CalOffset(-5, -4), new CalOffset(5, 4), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0),
        new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0), new CalOffset(0, 0)
        };

        /// <summary>
        /// Thirty-two entries, returned for EarHook at 32 bins. Literals such as 03, 08 and -09 are
        /// ordinary decimal integers, because C# has no octal literal syntax. Entries 21 to 31 are
        /// all CalOffset(-8, -8), so the tail is flat but not zero.
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyEarHookBin32 = new[]
        {
            new CalOffset(00,00), new CalOffset(03,08), new CalOffset(05,08), new CalOffset(-1,04),
            new CalOffset(-13,-8), new CalOffset(-20,-16), new CalOffset(-14,-12), new CalOffset(-12,-6),
            new CalOffset(-09,-07), new CalOffset(-12,-11), new CalOffset(-12,-11), new CalOffset(-10,-9),
            new CalOffset(-08,-6), new CalOffset(-6,-3), new CalOffset(-13,-09), new CalOffset(-19,-16),
            new CalOffset(-19,-16), new CalOffset(-18,-16), new CalOffset(-18,-17), new CalOffset(-16,-15),
            new CalOffset(-13,-9), new CalOffset(-8,-8), new CalOffset(-8,-8), new CalOffset(-8,-8),
            new CalOffset(-8,-8), new CalOffset(-8,-8), new CalOffset(-8,-8), new CalOffset(-8,-8),
            new CalOffset(-8,-8), new CalOffset(-8,-8), new CalOffset(-8,-8), new CalOffset(-8,-8)
        };
        
        /// <summary>
        /// Sixty-four entries, returned for FinalPhaseV6 only at 64 or 128 bins, because the 32-bin
        /// branch has no case for that family. Both fields in every entry are 1 or more, unlike the
        /// BiggsBored tables, which mix signs.
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyFPOffsets = new[]
        {
        new CalOffset(4, 3), new CalOffset(4, 3), new CalOffset(4, 3), new CalOffset(4, 3),
        new CalOffset(3, 3), new CalOffset(3, 3), new CalOffset(3, 3), new CalOffset(3, 3),
        new CalOffset(3, 3), new CalOffset(3, 3), new CalOffset(3, 4), new CalOffset(4, 3),
        new CalOffset(4, 3), new CalOffset(4, 3), new CalOffset(5, 3), new CalOffset(5, 4),
        new CalOffset(6, 4), new CalOffset(6, 5), new CalOffset(6, 6), new CalOffset(6, 6),
        new CalOffset(5, 5), new CalOffset(5, 5), new CalOffset(4, 4), new CalOffset(3, 3),
        new CalOffset(3, 3), new CalOffset(3, 2), new CalOffset(3, 2), new CalOffset(2, 2),
        new CalOffset(2, 2), new CalOffset(2, 1), new CalOffset(2, 1), new CalOffset(2, 1),
        new CalOffset(2, 1), new CalOffset(2, 1), new CalOffset(2, 1), new CalOffset(2, 1),
        new CalOffset(2, 2), new CalOffset(2, 2), new CalOffset(2, 1), new CalOffset(2, 2),
        new CalOffset(3, 2), new CalOffset(3, 2), new CalOffset(2, 1), new CalOffset(2, 1),
        new CalOffset(2, 1), new CalOffset(2, 1), new CalOffset(3, 2), new CalOffset(3, 2),
        new CalOffset(3, 2), new CalOffset(3, 2), new CalOffset(3, 2), new CalOffset(3, 2),
        new CalOffset(4, 2), new CalOffset(4, 3), new CalOffset(4, 3), new CalOffset(5, 4),
        new CalOffset(5, 4), new CalOffset(6, 5), new CalOffset(6, 5), new CalOffset(7, 5),
        new CalOffset(7, 6), new CalOffset(7, 7), new CalOffset(7, 7), new CalOffset(7, 8)
        };
        
        /// <summary>
        /// The 64-entry table chosen for BiggsBored size L when fftBinCount is 64 or 128. It is a
        /// separate literal from FamilyBSize0Offsets, so editing one leaves the other unchanged.
        /// Every entry from index 48 on is CalOffset(00, -1).
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyBSize0_64Bin = new[]
        {
        new CalOffset(00, 01), new CalOffset(00, 01), new CalOffset(00, 01), new CalOffset(-1, 00),
        new CalOffset(-1, 00), new CalOffset(-2, -1), new CalOffset(-3, -2), new CalOffset(-2, -1),
        new CalOffset(02, 02), new CalOffset(04, 04), new CalOffset(03, 04), new CalOffset(03, 04),
        new CalOffset(02, 03), new CalOffset(02, 02), new CalOffset(01, 03), new CalOffset(00, 01),
        new CalOffset(00, 02), new CalOffset(00, 01), new CalOffset(-1, 00), new CalOffset(-1, -1),
        new CalOffset(-2, -1), new CalOffset(-2, -2), new CalOffset(-3, -2), new CalOffset(-2, -1),
        new CalOffset(00, 01), new CalOffset(02, 04), new CalOffset(03, 06), new CalOffset(04, 07),
        new CalOffset(04, 07), new CalOffset(04, 06), new CalOffset(03, 05), new CalOffset(02, 04),
        new CalOffset(02, 03), new CalOffset(01, 02), new CalOffset(01, 02), new CalOffset(-1, 00),
        new CalOffset(-1, 00), new CalOffset(-2, -1), new CalOffset(-3, -2), new CalOffset(-4, -4),
        new CalOffset(-6, -5), new CalOffset(-7, -6), new CalOffset(-5, -6), new CalOffset(-4, -5),
        new CalOffset(-4, -5), new CalOffset(-2, -3), new CalOffset(-1, -2), new CalOffset(00, -2),
        new CalOffset(00, -1), new CalOffset(00, -1), new CalOffset(00, -1), new CalOffset(00, -1),
        new CalOffset(00, -1), new CalOffset(00, -1), new CalOffset(00, -1), new CalOffset(00, -1),
        new CalOffset(00, -1), new CalOffset(00, -1), new CalOffset(00, -1), new CalOffset(00, -1),
        new CalOffset(00, -1), new CalOffset(00, -1), new CalOffset(00, -1), new CalOffset(00, -1)
        };
        
        /// <summary>
        /// Used for BiggsBored size XS at 64 or 128 bins. Every entry from index 44 on is
        /// CalOffset(00, 00).
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyBSize1_64Bin = new[]
        {
        new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(-1, 00),
        new CalOffset(00, 00), new CalOffset(-1, -1), new CalOffset(-1, -1), new CalOffset(00, 00),
        new CalOffset(01, 01), new CalOffset(02, 02), new CalOffset(01, 01), new CalOffset(01, 02),
        new CalOffset(01, 01), new CalOffset(01, 01), new CalOffset(00, 02), new CalOffset(00, 01),
        new CalOffset(00, 01), new CalOffset(00, 01), new CalOffset(-1, 00), new CalOffset(-1, 00),
        new CalOffset(-2, -1), new CalOffset(-2, -1), new CalOffset(-2, -1), new CalOffset(-1, 00),
        new CalOffset(01, 00), new CalOffset(02, 02), new CalOffset(02, 03), new CalOffset(02, 02),
        new CalOffset(02, 02), new CalOffset(02, 02), new CalOffset(01, 01), new CalOffset(01, 01),
        new CalOffset(00, 01), new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(-1, -1),
        new CalOffset(-1, -1), new CalOffset(-2, -1), new CalOffset(-2, -2), new CalOffset(-3, -3),
        new CalOffset(-4, -3), new CalOffset(-4, -4), new CalOffset(-3, -2), new CalOffset(-1, -1),
        new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00),
        new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00),
        new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00),
        new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00),
        new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00)
        };
        
        /// <summary>
        /// Unlike the other tables, this one comes from Enumerable.Repeat rather than an array
        /// literal. It yields the single CalOffset built here 64 times. Because Repeat is lazy,
        /// each enumeration produces the elements again rather than reading a stored array.
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyBSize2_64Bin =
            Enumerable.Repeat(new CalOffset(00,00), 64);
        
        /// <summary>
        /// Used for BiggsBored size S at 64 or 128 bins. Every entry from index 42 on is
        /// CalOffset(00, -2), so its tail is not zero.
        /// </summary>
        private static readonly IEnumerable<CalOffset> FamilyBSize3_64Bin = new[]
        {
        new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00), new CalOffset(00, 00),
        new CalOffset(01, 01), new CalOffset(01, 01), new CalOffset(01, 01), new CalOffset(-1, -1),
        new CalOffset(-3, -3), new CalOffset(-2, -2), new CalOffset(-2, -3), new CalOffset(-1, -2),
        new CalOffset(-1, -2), new CalOffset(-1, -1), new CalOffset(-1, -1), new CalOffset(00, -1),
        new CalOffset(00, -1), new CalOffset(01, 00), new CalOffset(01, 00), new CalOffset(02, 01),
        new CalOffset(02, 01), new CalOffset(01, 01), new CalOffset(00, 00), new CalOffset(-1, -2),
        new CalOffset(-2, -3), new CalOffset(-2, -3), new CalOffset(-2, -1), new CalOffset(-2, -1),
        new CalOffset(-1, 00), new CalOffset(-1, 01), new CalOffset(-1, 01), new CalOffset(00, 02),
        new CalOffset(00, 02), new CalOffset(01, 02), new CalOffset(01, 01), new CalOffset(01, 01),
        new CalOffset(03, 03), new CalOffset(03, 04), new CalOffset(03, 04), new CalOffset(03, 03),
        new CalOffset(01, 01), new CalOffset(00, -1), new CalOffset(00, -2), new CalOffset(00, -2),
        new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2),
        new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2),
        new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2),
        new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2),
        new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2), new CalOffset(00, -2)
        };

        /// <summary>
        /// Returned for EarHook at 64 or 128 bins. It is independent of FamilyEarHookBin32, whose
        /// entries are mostly negative, whereas every field here is at least 5. All entries from
        /// index 44 on are CalOffset(28, 29).
        /// </summary>
        private static readonly IEnumerable<CalOffset> Earhook_64Bin = new[]
        {
            new CalOffset(12, 12), new CalOffset(12, 12), new CalOffset(12, 12), new CalOffset(11, 11),
            new CalOffset(09, 08), new CalOffset(07, 07), new CalOffset(05, 05), new CalOffset(05, 06),
            new CalOffset(11, 11), new CalOffset(16, 17), new CalOffset(23, 24), new CalOffset(25, 26),
            new CalOffset(26, 26), new CalOffset(27, 27), new CalOffset(28, 29), new CalOffset(25, 26),
            new CalOffset(23, 24), new CalOffset(21, 22), new CalOffset(19, 20), new CalOffset(18, 19),
            new CalOffset(16, 17), new CalOffset(16, 16), new CalOffset(17, 17), new CalOffset(20, 20),
            new CalOffset(22, 23), new CalOffset(25, 26), new CalOffset(26, 27), new CalOffset(27, 27),
            new CalOffset(27, 28), new CalOffset(28, 29), new CalOffset(28, 28), new CalOffset(28, 28),
            new CalOffset(28, 28), new CalOffset(26, 26), new CalOffset(25, 25), new CalOffset(24, 23),
            new CalOffset(22, 21), new CalOffset(20, 20), new CalOffset(20, 19), new CalOffset(20, 19),
            new CalOffset(21, 20), new CalOffset(22, 22), new CalOffset(24, 25), new CalOffset(26, 27),
            new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29),
            new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29),
            new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29),
            new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29),
            new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29), new CalOffset(28, 29)
        };

        // Rough sum of expected curves corresponding to each tube. This does not
        // account for ear canal transfer function variation or variation among
        // different Knowles receivers, so don't expect this to be miraculously accurate.
        public static IEnumerable<CalOffset> GetOffsets(Tube from, Tube to, int fftBinCount)
        {
            // Both lookups use the same fftBinCount, so both sequences come from the same group
            // and have the same length. If either tube has no table for that count, CalData throws
            // here, before any subtraction, so no partial result is returned.
            IEnumerable<CalOffset> fromOffsets = CalData(fftBinCount, from);
            // Passing the same tube as from and to is allowed; each entry is then paired with
            // itself.
            IEnumerable<CalOffset> toOffsets = CalData(fftBinCount, to);
            // Zip pairs entries by index and stops at the end of the shorter sequence. Since both
            // tables for one bin count are the same length, the result has 32 entries for 32 bins
            // and 64 entries for both 64 and 128 bins. The direction is to minus from, using
            // CalOffset's subtraction operator. For example, with 32 bins, from = BiggsBored L and
            // to = BiggsBored XS, element 1 is CalOffset(3, 0) - CalOffset(2, 0). Zip is deferred,
            // so the subtractions run only when the caller enumerates the result, and again on
            // each enumeration.
            return fromOffsets.Zip(toOffsets, (fromOffset, toOffset) => toOffset - fromOffset);
        }


        /// <summary>
        /// Chooses a table by fftBinCount first, then by tube.Family, then by tube.Size for
        /// BiggsBored. Every path that finds no table ends at the throw at the bottom: each break
        /// leaves the family switch and falls out of the if/else. The method is internal, so code
        /// in the same assembly can fetch a raw table without the subtraction that GetOffsets
        /// applies.
        /// </summary>
        internal static IEnumerable<CalOffset> CalData(int fftBinCount, Tube tube)
        {
            // Exactly 32 selects the 32-entry tables. Only BiggsBored, EarHook and EarHook50 have
            // cases here, so any other family at 32 bins, Unknown included, reaches the throw.
            if (fftBinCount == 32)
            {
                switch (tube.Family)
                {
                    case TubeFamily.BiggsBored:
                        // Size L maps to the Size0 table, XS to Size1, M to Size2 and S to Size3,
                        // so the numeric suffixes do not follow size order.
                        switch (tube.Size)
                        {
                            case TubeSize.L:
                                return FamilyBSize0Offsets;
                            case TubeSize.XS:
                                return FamilyBSize1Offsets;
                            case TubeSize.M:
                                return FamilyBSize2Offsets;
                            case TubeSize.S:
                                return FamilyBSize3Offsets;
                        }
                        // Reached only for a BiggsBored size other than L, XS, M or S. The break
                        // leaves the family switch and control falls through to the throw.
                        break;
                    case TubeFamily.EarHook:
                        return FamilyEarHookBin32;
                    case TubeFamily.EarHook50:
                        // EarHook50 has no stored table. Each call builds a new sequence of 32
                        // CalOffset(0, 0) values, so as the from tube it leaves each GetOffsets
                        // element as the to table's entry minus zero.
                        return Enumerable.Repeat(new CalOffset(0,0), 32);
                }
            }
            else if (fftBinCount == 64 || fftBinCount == 128)
            {
                // Both 64 and 128 take this branch and get the same 64-entry tables; no table here
                // has 128 entries.
                switch (tube.Family)
                {
                    // Unknown, EarHook50 and BiggsDispBored share one case that returns a freshly
                    // built sequence of 64 zero offsets on each call. Unknown is accepted only in
                    // this branch, so an Unknown tube at 32 bins throws.
                    case TubeFamily.Unknown:
                    case TubeFamily.EarHook50:
                    case TubeFamily.BiggsDispBored:
                        return Enumerable.Repeat(new CalOffset(0,0), 64);
                    case TubeFamily.BiggsBored:
                    {
                        // Uses the same size-to-table mapping as the 32-bin branch, with the
                        // _64Bin variants.
                        switch (tube.Size)
                        {
                            case TubeSize.L:
                                return FamilyBSize0_64Bin;
                            case TubeSize.XS:
                                return FamilyBSize1_64Bin;
                            case TubeSize.M:
                                return FamilyBSize2_64Bin;
                            case TubeSize.S:
                                return FamilyBSize3_64Bin;
                        }
                        // As at 32 bins, an unlisted size breaks out to the throw.
                        break;
                    }
                    // EarHook uses Earhook_64Bin here and FamilyEarHookBin32 at 32 bins; the two
                    // are independent literals.
                    case TubeFamily.EarHook:
                        return Earhook_64Bin;
                    // The feature is to generate tube retention calibration curve.
                    // Calculate the offsets directly from the curve will cause issue. 
                    // For example, new tube = FamilyBSize2, old tube =FamilyBSize3.
                    // Using offset directectly will case hearing high frequencies to 0, that is not what we want. 
                    // Adding these delta to convert to EarHook-50, do not apply unknown tube mapping for it here.
                    case TubeFamily.BoschBacklessCircular:
                        // The three cases from here down exist only in the 64/128 branch, so these
                        // families throw when fftBinCount is 32.
                        return KnowlesN64Calibrations;
                    case TubeFamily.VSTTBacklessCircular:
                        return KnowlesPowerReceiverOffsets;
                    case TubeFamily.FinalPhaseV6:
                        return FamilyFPOffsets;
                }
            }
            // Reached for any fftBinCount other than 32, 64 or 128, including 0 and negative
            // values. It is also reached for a family with no case in the selected branch, and for
            // an unlisted BiggsBored size. The message includes both the tube's ToString() text
            // and the bin count, so a caller can tell which of the two inputs had no table.
            throw new ArgumentException($"No calibration offsets are defined for tube {tube.ToString()} " +
                $"with {fftBinCount} FFT bins");
        }
    }
}
