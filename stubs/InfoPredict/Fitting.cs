// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): a fitting (one point per fitting frequency),
// the fitting frequencies and reference levels, and the prediction of a fitting and of comfortable levels from
// hearing thresholds, a speech test or measured in-situ levels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DORRAVEL.InfoPredict.Adjustment;
using DORRAVEL.Models.Audiology;
using DORRAVEL.Models.Fitting;

namespace DORRAVEL.InfoPredict
{
    /// <summary>
    /// A fitting held in memory: a snapshot of points keyed by frequency, for one purpose.
    /// </summary>
    public class Fitting : IFitting, IDictionary<int, IFittingPoint>
    {
        /// <summary>
        /// Level above the hearing threshold (dB) that the audibility target asks for.
        /// </summary>
        internal const int AudibilityMargin = 10;

        /// <summary>
        /// Distance (dB) from the comfort target up to the maximum output limit of a new fitting.
        /// </summary>
        internal const int MolAboveComfort = 15;

        /// <summary>
        /// Level (dB) by which speech peaks exceed the long-term speech level in a band.
        /// </summary>
        internal const int SpeechPeakAboveAverage = 12;

        /// <summary>
        /// The frequencies at which a comfortable level is balanced (the loudness sliders).
        /// </summary>
        internal static readonly int[] InsituFrequencies = { 500, 1000, 1500, 2000, 3000, 4000 };

        private static readonly ReadOnlyCollection<int> fittingFrequencies =
            new ReadOnlyCollection<int>(new[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 });

        private static readonly ReadOnlyCollection<int> audiologyFrequencies =
            new ReadOnlyCollection<int>(fittingFrequencies.Concat(new[] { 8000 }).ToList());

        /// <summary>
        /// Reference equivalent threshold levels (dB SPL at 0 dB HL) per frequency.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, double> ReferenceThresholds = new Dictionary<int, double>
        {
            [125] = 45.0, [250] = 25.5, [500] = 11.5, [750] = 8.0, [1000] = 7.0, [1500] = 6.5,
            [2000] = 9.0, [3000] = 10.0, [4000] = 9.5, [6000] = 15.5, [8000] = 13.0
        };

        /// <summary>
        /// Long-term level (dB SPL) of average speech in one reference-width channel per frequency.
        /// </summary>
        internal static readonly IReadOnlyDictionary<int, int> SpeechLevels = new Dictionary<int, int>
        {
            [125] = 52, [250] = 55, [500] = 55, [750] = 51, [1000] = 48, [1500] = 45,
            [2000] = 43, [3000] = 40, [4000] = 39, [6000] = 36, [8000] = 34
        };

        private readonly SortedDictionary<int, IFittingPoint> points;

        /// <summary>
        /// Takes a copy of the points (the sequence is read once), keyed by frequency.
        /// </summary>
        public Fitting(IEnumerable<IFittingPoint> points, ProgramCode purpose)
        {
            this.points = new SortedDictionary<int, IFittingPoint>();
            foreach (var p in points)
            {
                this.points[p.Frequency] = p;
            }

            FittingPurpose = purpose;
        }

        /// <summary>
        /// The ten frequencies a fitting has points at, ascending.
        /// </summary>
        public static IList<int> FittingFrequencies => fittingFrequencies;

        /// <summary>
        /// The fitting frequencies and 8000 Hz.
        /// </summary>
        public static IEnumerable<int> AudiologyFrequencies => audiologyFrequencies;

        /// <summary>
        /// dB to add to a hearing level (dB HL) to get dB SPL, per audiology frequency. A new copy
        /// each time.
        /// </summary>
        public static Dictionary<int, double> HearingLevelToSplOffsets => ReferenceThresholds.ToDictionary(kv => kv.Key, kv => kv.Value);

        /// <summary>
        /// A mild sloping hearing loss (dB HL), used when nothing is known about the client.
        /// </summary>
        public static IReadOnlyDictionary<int, int> DefaultAudiogram { get; } = new ReadOnlyDictionary<int, int>(new Dictionary<int, int>
        {
            [250] = 20, [500] = 25, [1000] = 30, [1500] = 35, [2000] = 40, [3000] = 45, [4000] = 50, [6000] = 55
        });

        /// <summary>
        /// Predicts a fitting for the context's purpose. The comfort targets come from the given
        /// in-situ comfortable levels when there are any, else from the speech test, else from the
        /// context's thresholds (or <see cref="DefaultAudiogram"/> when it has none). The
        /// audibility targets lie <see cref="AudibilityMargin"/> dB above the thresholds, the
        /// output limits <see cref="MolAboveComfort"/> dB above comfort, and the gains lift
        /// speech peaks to the comfort target. Every point is kept within the context's limits.
        /// </summary>
        public static IFitting PredictNewFitting(FittingValidationContext context, SpeechPerceptionTest spt, IDictionary<int, int> insituComfortLevels)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            IEnumerable<KeyValuePair<int, int>> comfortSource;
            if (CanFormatInsituDictionary(insituComfortLevels))
            {
                comfortSource = insituComfortLevels;
            }
            else if (spt != null)
            {
                comfortSource = PredictInsituFromSpt(spt);
            }
            else if (CanPredictInsituFromAudiogram(context.HearingThresholds.ToDictionary(kv => kv.Key, kv => kv.Value)))
            {
                comfortSource = PredictInsituFromAudiogram(context.HearingThresholds);
            }
            else
            {
                comfortSource = PredictInsituFromAudiogram(DefaultAudiogram);
            }

            var comfort = Interpolation.AtEach(comfortSource, FittingFrequencies);
            var newPoints = new List<IFittingPoint>();
            foreach (var f in FittingFrequencies)
            {
                var limits = context[f];
                var hearingLevel = context.HearingThresholds.TryGetValue(f, out var h) ? h : 0;
                var threshold = (int)Math.Round(hearingLevel + ReferenceThresholds[f]);

                var comfortTarget = limits.ComfortTarget.Clamp(comfort[f]);
                var audibilityTarget = limits.AudibilityTarget.Clamp(Math.Min(threshold + AudibilityMargin, comfortTarget));
                var mol = limits.AllowableMol.Clamp(comfortTarget + MolAboveComfort);
                var gain = limits.MaximumGain.Clamp(comfortTarget - (SpeechLevels[f] + SpeechPeakAboveAverage));

                newPoints.Add(new FittingPoint(f, audibilityTarget, comfortTarget, gain, mol, context.Purpose));
            }

            return new Fitting(newPoints, context.Purpose);
        }

        /// <summary>
        /// True when the levels hold at least one level to balance from.
        /// </summary>
        public static bool CanFormatInsituDictionary(IDictionary<int, int> icls)
        {
            return icls != null && icls.Any(kv => kv.Key > 0);
        }

        /// <summary>
        /// The levels at the six balance frequencies (interpolated where missing), clamped to the
        /// slider range: 70-120 dB for a power aid, 60-110 dB otherwise.
        /// </summary>
        public static IReadOnlyDictionary<int, int> FormatInsituLevels(IEnumerable<KeyValuePair<int, int>> levels, bool isHighPowerAid)
        {
            var minimum = isHighPowerAid ? 70 : 60;
            var maximum = isHighPowerAid ? 120 : 110;
            var list = levels?.ToList();
            var result = new Dictionary<int, int>();
            foreach (var f in InsituFrequencies)
            {
                var level = Interpolation.At(list, f) ?? (minimum + maximum) / 2;
                result[f] = Math.Max(minimum, Math.Min(maximum, level));
            }

            return new ReadOnlyDictionary<int, int>(result);
        }

        /// <summary>
        /// Comfortable levels from the thresholds the speech test estimated.
        /// </summary>
        public static Dictionary<int, int> PredictInsituFromSpt(SpeechPerceptionTest spt)
        {
            if (spt == null)
            {
                throw new ArgumentNullException(nameof(spt));
            }

            return PredictInsituFromAudiogram(spt.EstimatedThresholds);
        }

        /// <summary>
        /// Comfortable levels at the six balance frequencies: 60 dB plus half the hearing level.
        /// </summary>
        public static Dictionary<int, int> PredictInsituFromAudiogram(IReadOnlyDictionary<int, int> audiogram)
        {
            var thresholds = Interpolation.AtEach(audiogram, InsituFrequencies);
            return InsituFrequencies.ToDictionary(f => f, f => 60 + (thresholds.TryGetValue(f, out var h) ? h : 0) / 2);
        }

        /// <summary>
        /// True when the audiogram holds at least one threshold.
        /// </summary>
        public static bool CanPredictInsituFromAudiogram(IDictionary<int, int> htl)
        {
            return htl != null && htl.Any(kv => kv.Key > 0);
        }

        public ProgramCode FittingPurpose { get; }

        /// <summary>
        /// A copy of the points with another purpose.
        /// </summary>
        public IFitting AsDifferentPurpose(ProgramCode purpose)
        {
            return new Fitting(points.Values.Select(p => FittingPoint.From(p, purpose)), purpose);
        }

        public IReadOnlyDictionary<int, int> AudibilityTargets => points.ToDictionary(kv => kv.Key, kv => kv.Value.AudibilityTarget);

        public IReadOnlyDictionary<int, int> ComfortTargets => points.ToDictionary(kv => kv.Key, kv => kv.Value.ComfortTarget);

        public IReadOnlyDictionary<int, int> MaxGains => points.ToDictionary(kv => kv.Key, kv => kv.Value.MaximumGain);

        public IReadOnlyDictionary<int, int> MaxOutputLimits => points.ToDictionary(kv => kv.Key, kv => kv.Value.MaximumOutputLimit);

        public IReadOnlyDictionary<int, int> MinGains => points.ToDictionary(kv => kv.Key, kv => kv.Value.MinimumGain);

        public ICollection<IFittingPoint> Values => points.Values.ToList();

        public ICollection<int> Keys => points.Keys.ToList();

        public int Count => points.Count;

        public bool IsReadOnly => false;

        public IFittingPoint this[int frequency]
        {
            get => points[frequency];
            set
            {
                if (value == null || value.Frequency != frequency)
                {
                    throw new ArgumentException("The point's frequency must equal the key");
                }

                points[frequency] = value;
            }
        }

        public void SetPoint(IFittingPoint point)
        {
            this[point.Frequency] = point;
        }

        public void Add(int key, IFittingPoint value)
        {
            if (points.ContainsKey(key))
            {
                throw new ArgumentException("A point at this frequency exists");
            }

            this[key] = value;
        }

        public void Add(KeyValuePair<int, IFittingPoint> item)
        {
            Add(item.Key, item.Value);
        }

        public bool ContainsKey(int key)
        {
            return points.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<int, IFittingPoint> item)
        {
            return points.TryGetValue(item.Key, out var p) && Equals(p, item.Value);
        }

        public bool Remove(int key)
        {
            return points.Remove(key);
        }

        public bool Remove(KeyValuePair<int, IFittingPoint> item)
        {
            return Contains(item) && points.Remove(item.Key);
        }

        public void Clear()
        {
            points.Clear();
        }

        public bool TryGetValue(int key, out IFittingPoint value)
        {
            return points.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<int, IFittingPoint>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<int, IFittingPoint>>)points).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<int, IFittingPoint>> GetEnumerator()
        {
            return points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The two-argument form of <see cref="IFitting.AsDifferentPurpose"/>.
    /// </summary>
    public static class FittingExtensions
    {
        /// <summary>
        /// Builds a new <see cref="Fitting"/> with <paramref name="purpose"/> from the fitting's
        /// points (without calling the fitting's own AsDifferentPurpose). The telecoil sensitivity
        /// does not change the points: the telecoil program's own settings come from its defaults.
        /// </summary>
        public static IFitting AsDifferentPurpose(this IFitting fitting, ProgramCode purpose, decimal telecoilSensitivity)
        {
            return new Fitting(fitting.Values.Select(p => FittingPoint.From(p, purpose)), purpose);
        }
    }

    /// <summary>
    /// Levels of a fitting point as the fitting chart draws them.
    /// </summary>
    public static class FittingPointExtensions
    {
        /// <summary>
        /// The comfort target, at the reference (third-octave) channel width.
        /// </summary>
        public static double GetThirdOctaveComfortTarget(this IFittingPoint p)
        {
            return p.ComfortTarget;
        }

        /// <summary>
        /// The output level of amplified speech peaks: the band's speech level plus peaks plus the
        /// maximum gain, never above the output limit.
        /// </summary>
        public static double GetSpeechPeakEstimate(this IFittingPoint p)
        {
            var speech = Interpolation.At(Fitting.SpeechLevels, p.Frequency) ?? 0;
            return Math.Min(speech + Fitting.SpeechPeakAboveAverage + p.MaximumGain, p.MaximumOutputLimit);
        }

        /// <summary>
        /// The maximum output limit, at the reference channel width.
        /// </summary>
        public static double GetThirdOctaveMaximumOutputLimit(this IFittingPoint p)
        {
            return p.MaximumOutputLimit;
        }
    }
}
