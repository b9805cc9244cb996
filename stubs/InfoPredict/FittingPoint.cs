// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): the fitting interfaces and one fitting point.
using System;
using System.Collections.Generic;
using DORRAVEL.Models.Fitting;

namespace DORRAVEL.InfoPredict
{
    /// <summary>
    /// The fitting at one frequency: targets and output limit in dB SPL at the reference channel
    /// width, gains in dB.
    /// </summary>
    public interface IFittingPoint
    {
        int Frequency { get; }

        int AudibilityTarget { get; }

        int ComfortTarget { get; }

        int MaximumOutputLimit { get; }

        int MaximumGain { get; }

        int MinimumGain { get; }
    }

    /// <summary>
    /// A fitting: one point per fitting frequency, for one program purpose.
    /// </summary>
    public interface IFitting
    {
        ProgramCode FittingPurpose { get; }

        /// <summary>
        /// A copy of this fitting for another purpose.
        /// </summary>
        IFitting AsDifferentPurpose(ProgramCode purpose);

        IReadOnlyDictionary<int, int> AudibilityTargets { get; }

        IReadOnlyDictionary<int, int> ComfortTargets { get; }

        IReadOnlyDictionary<int, int> MaxGains { get; }

        IReadOnlyDictionary<int, int> MaxOutputLimits { get; }

        IReadOnlyDictionary<int, int> MinGains { get; }

        ICollection<IFittingPoint> Values { get; }

        IFittingPoint this[int frequency] { get; }

        /// <summary>
        /// Replaces the point at the point's frequency.
        /// </summary>
        void SetPoint(IFittingPoint point);
    }

    /// <summary>
    /// An immutable fitting point with value equality.
    /// </summary>
    public class FittingPoint : IFittingPoint, IEquatable<FittingPoint>
    {
        /// <summary>
        /// The minimum gain a point gets when none is given: 0 dB, which never lies above a
        /// maximum gain the validation limits allow.
        /// </summary>
        public const int DefaultMinimumGain = 0;

        /// <summary>
        /// Note the order: maximum gain comes before the maximum output limit.
        /// </summary>
        public FittingPoint(int frequency, int audibilityTarget, int comfortTarget, int maximumGain, int maximumOutputLimit, ProgramCode purpose, int minimumGain = DefaultMinimumGain)
        {
            Frequency = frequency;
            AudibilityTarget = audibilityTarget;
            ComfortTarget = comfortTarget;
            MaximumGain = maximumGain;
            MaximumOutputLimit = maximumOutputLimit;
            MinimumGain = minimumGain;
        }

        public int Frequency { get; }

        public int AudibilityTarget { get; }

        public int ComfortTarget { get; }

        public int MaximumOutputLimit { get; }

        public int MaximumGain { get; }

        public int MinimumGain { get; }

        /// <summary>
        /// A copy of any point for another purpose.
        /// </summary>
        internal static FittingPoint From(IFittingPoint point, ProgramCode purpose)
        {
            return new FittingPoint(point.Frequency, point.AudibilityTarget, point.ComfortTarget, point.MaximumGain, point.MaximumOutputLimit, purpose, point.MinimumGain);
        }

        public bool Equals(FittingPoint other)
        {
            return other != null
                && Frequency == other.Frequency
                && AudibilityTarget == other.AudibilityTarget
                && ComfortTarget == other.ComfortTarget
                && MaximumOutputLimit == other.MaximumOutputLimit
                && MaximumGain == other.MaximumGain
                && MinimumGain == other.MinimumGain;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FittingPoint);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Frequency, AudibilityTarget, ComfortTarget, MaximumOutputLimit, MaximumGain, MinimumGain);
        }

        public override string ToString()
        {
            return $"{Frequency} Hz: AT {AudibilityTarget}, CT {ComfortTarget}, MOL {MaximumOutputLimit}, gain {MinimumGain}..{MaximumGain}";
        }
    }
}
