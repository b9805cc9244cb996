/*
 * Holds a list of per-frequency offsets that are added to a fitting, and can produce the matching
 * negated set. The constructor copies the offsets and records the method that produced them.
 * GetInverse negates every CasOffset through its unary minus operator. Each CasOffset's Apply
 * reads the basis fitting's point at its own frequency and returns a new point with the offsets
 * added. Adding two CasOffsets is only defined when they share a frequency.
 */
namespace DORRAVEL.IHearYou.Core.DataModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using DORRAVEL.InfoPredict;

    /// <summary>
    /// Holds a set of per-frequency offsets to apply to a fitting. They are computed once, when
    /// the enhancement is made, so its inverse undoes exactly what was applied.
    /// </summary>
    public class ProgramEnhancement : IEnumerable<ProgramEnhancement.CasOffset>
    {
        /// <summary>
        /// Filled only by the constructor with a list copy, so later changes to the caller's
        /// sequence don't reach this instance and every enumeration yields the same items.
        /// </summary>
        private IEnumerable<CasOffset> Offsets;

        public ProgramEnhancement(ProgramEnhancementMethod method, IEnumerable<CasOffset> offsets)
        {
            this.Method = method;
            this.Offsets = offsets.ToList();
        }

        public IEnumerator<CasOffset> GetEnumerator()
        {
            return this.Offsets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public ProgramEnhancementMethod Method { get; set; }

        public ProgramEnhancement GetInverse()
        {
            // The inverse keeps each frequency and flips the sign of every offset, for example a
            // GainOffset of -3 becomes +3. Its Method is always Undefined, not the method of this
            // instance.
            return new ProgramEnhancement(ProgramEnhancementMethod.Undefined, Offsets.Select(o => -o));
        }

        /// <summary>
        /// One frequency's set of whole-number deltas. Frequency is the key that identifies the
        /// fitting point, and it is never itself offset.
        /// </summary>
        public struct CasOffset
        {
            public int GainOffset { get; set; }

            public int AudibilityTargetOffset { get; set; }

            public int ComfortTargetOffset { get; set; }

            public int MaximumOutputLimitOffset { get; set; }

            public int Frequency { get; set; }

            public static CasOffset operator -(CasOffset value)
            {
                return new CasOffset
                {
                    GainOffset = -value.GainOffset,
                    AudibilityTargetOffset = -value.AudibilityTargetOffset,
                    ComfortTargetOffset = -value.ComfortTargetOffset,
                    MaximumOutputLimitOffset = -value.MaximumOutputLimitOffset,
                    Frequency = value.Frequency
                };
            }

            public static CasOffset operator +(CasOffset first, CasOffset second)
            {
                // Offsets for different frequencies can't be combined, so a mismatch throws
                // instead of silently taking one operand's frequency.
                if (first.Frequency != second.Frequency)
                {
                    throw new ArgumentException("Both operands must have the same frequency");
                }

                return new CasOffset
                {
                    GainOffset = first.GainOffset + second.GainOffset,
                    AudibilityTargetOffset = first.AudibilityTargetOffset + second.AudibilityTargetOffset,
                    ComfortTargetOffset = first.ComfortTargetOffset + second.ComfortTargetOffset,
                    MaximumOutputLimitOffset = first.MaximumOutputLimitOffset + second.MaximumOutputLimitOffset,
                    Frequency = first.Frequency
                };
            }

            public IFittingPoint Apply(IFitting basis)
            {
                // The basis point is taken by the offset's Frequency. GainOffset is added to
                // MaximumGain and MinimumGain is passed through unchanged; for example MaximumGain
                // 20 with GainOffset -3 gives 17, and applying the inverse to that result gives 20
                // again.
                var point = basis[this.Frequency];
                return new FittingPoint(
                    point.Frequency,
                    point.AudibilityTarget + this.AudibilityTargetOffset,
                    point.ComfortTarget + this.ComfortTargetOffset,
                    point.MaximumGain + this.GainOffset,
                    point.MaximumOutputLimit + this.MaximumOutputLimitOffset,
                    basis.FittingPurpose,
                    point.MinimumGain);
            }
        }
    }
}
