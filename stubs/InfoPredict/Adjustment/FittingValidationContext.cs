// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): fitting adjustments and the per-frequency
// limits a fitting is kept within.
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Models.Fitting;

namespace DORRAVEL.InfoPredict.Adjustment
{
    /// <summary>
    /// A step applied to a fitting point: the gain step moves the maximum gain, the target step
    /// moves both targets.
    /// </summary>
    public struct FittingAdjustment
    {
        public FittingAdjustment(int gainAdjustment, int targetAdjustment)
        {
            GainAdjustment = gainAdjustment;
            TargetAdjustment = targetAdjustment;
        }

        public int GainAdjustment { get; }

        public int TargetAdjustment { get; }
    }

    /// <summary>
    /// An inclusive range of whole decibels.
    /// </summary>
    public struct LevelRange
    {
        public LevelRange(int minimum, int maximum)
        {
            if (maximum < minimum)
            {
                throw new ArgumentException("The maximum lies below the minimum");
            }

            Minimum = minimum;
            Maximum = maximum;
        }

        public int Minimum { get; }

        public int Maximum { get; }

        internal int Clamp(int value)
        {
            return Math.Max(Minimum, Math.Min(Maximum, value));
        }
    }

    /// <summary>
    /// The allowed ranges at one frequency.
    /// </summary>
    public class FittingLimits
    {
        internal FittingLimits(LevelRange audibilityTarget, LevelRange comfortTarget, LevelRange allowableMol, LevelRange maximumGain)
        {
            AudibilityTarget = audibilityTarget;
            ComfortTarget = comfortTarget;
            AllowableMol = allowableMol;
            MaximumGain = maximumGain;
        }

        public LevelRange AudibilityTarget { get; }

        public LevelRange ComfortTarget { get; }

        public LevelRange AllowableMol { get; }

        public LevelRange MaximumGain { get; }
    }

    /// <summary>
    /// The limits of a fitting for one client (hearing thresholds), program purpose and tube:
    /// made by <c>Model.GetValidationContext</c>.
    /// </summary>
    public class FittingValidationContext
    {
        /// <summary>
        /// Maximum output limit of an open fit, in dB SPL.
        /// </summary>
        internal const int OpenFitMaximumMol = 110;

        /// <summary>
        /// Extra output and gain a power (closed) fit allows.
        /// </summary>
        internal const int PowerFitExtra = 15;

        private readonly IReadOnlyDictionary<int, FittingLimits> limits;

        /// <param name="thresholds">Hearing thresholds in dB HL at some frequencies; may be empty.</param>
        /// <param name="purpose">The program the fitting is for.</param>
        /// <param name="isHighPowerFit">True for a closed, power fit.</param>
        internal FittingValidationContext(IDictionary<int, int> thresholds, ProgramCode purpose, bool isHighPowerFit)
        {
            Purpose = purpose;
            IsHighPowerFit = isHighPowerFit;
            HearingThresholds = Interpolation.AtEach(thresholds, Fitting.FittingFrequencies);
            limits = Fitting.FittingFrequencies.ToDictionary(f => f, f => LimitsAt(f, HearingThresholds.TryGetValue(f, out var h) ? h : 0));
        }

        /// <summary>
        /// The program purpose the limits were made for; a predicted fitting gets this purpose.
        /// </summary>
        internal ProgramCode Purpose { get; }

        internal bool IsHighPowerFit { get; }

        /// <summary>
        /// The client's thresholds (dB HL) at the fitting frequencies; empty when none were given.
        /// </summary>
        internal IReadOnlyDictionary<int, int> HearingThresholds { get; }

        public FittingLimits this[int frequency] => limits[frequency];

        /// <summary>
        /// Applies the step and clamps every value into this context's limits. Returns a new point.
        /// </summary>
        public IFittingPoint PerformAdjustment(IFittingPoint point, FittingAdjustment adjustment)
        {
            var l = this[point.Frequency];
            return new FittingPoint(
                point.Frequency,
                l.AudibilityTarget.Clamp(point.AudibilityTarget + adjustment.TargetAdjustment),
                l.ComfortTarget.Clamp(point.ComfortTarget + adjustment.TargetAdjustment),
                l.MaximumGain.Clamp(point.MaximumGain + adjustment.GainAdjustment),
                l.AllowableMol.Clamp(point.MaximumOutputLimit),
                Purpose,
                point.MinimumGain);
        }

        /// <summary>
        /// The extra output limit a program purpose allows: music gets more headroom, the
        /// coupled inputs (phone, telecoil, streaming) less.
        /// </summary>
        internal static int MolOffsetFor(ProgramCode purpose)
        {
            switch (purpose)
            {
                case ProgramCode.Music:
                    return 5;
                case ProgramCode.Phone:
                case ProgramCode.Telecoil:
                case ProgramCode.StreamingProgram:
                    return -5;
                default:
                    return 0;
            }
        }

        private FittingLimits LimitsAt(int frequency, int hearingLevel)
        {
            // The threshold in dB SPL at the reference width.
            var threshold = (int)Math.Round(hearingLevel + Fitting.HearingLevelToSplOffsets[frequency]);
            var extra = IsHighPowerFit ? PowerFitExtra : 0;

            var molMaximum = OpenFitMaximumMol + extra + MolOffsetFor(Purpose);
            var molMinimum = Math.Min(Math.Max(70, threshold + 15), molMaximum - 10);
            var comfortMaximum = molMaximum - 5;
            var comfortMinimum = Math.Min(Math.Max(35, threshold), comfortMaximum - 10);
            var audibilityMinimum = Math.Min(Math.Max(0, threshold - 10), comfortMaximum);
            var gainMaximum = Math.Min(80, 30 + hearingLevel * 2 / 3 + extra);

            return new FittingLimits(
                new LevelRange(audibilityMinimum, comfortMaximum),
                new LevelRange(comfortMinimum, comfortMaximum),
                new LevelRange(molMinimum, molMaximum),
                new LevelRange(0, Math.Max(0, gainMaximum)));
        }
    }
}
