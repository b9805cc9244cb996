// Stand-in for the maker's DORRAVEL.Models library (not served): audiograms (one ear, one transducer, points with
// thresholds) as the audiogram import yields them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORRAVEL.Models.Audiology
{
    /// <summary>
    /// How the test sound reached the ear.
    /// </summary>
    public enum Transducer
    {
        /// <summary>Headphones over the ear (air conduction).</summary>
        Headphones,
        /// <summary>Insert earphones (air conduction).</summary>
        Inserts,
        /// <summary>Bone vibrator (bone conduction).</summary>
        Bone
    }

    /// <summary>
    /// Classifies transducers as air or bone conduction.
    /// </summary>
    public static class TransducerExtensions
    {
        public static bool IsAirConduction(this Transducer transducer)
        {
            return transducer == Transducer.Headphones || transducer == Transducer.Inserts;
        }

        public static bool IsBoneConduction(this Transducer transducer)
        {
            return transducer == Transducer.Bone;
        }
    }

    /// <summary>
    /// One measured threshold.
    /// </summary>
    public class AudiogramThreshold
    {
        public AudiogramThreshold(int level, bool isMasked)
        {
            Level = level;
            IsMasked = isMasked;
        }

        /// <summary>
        /// Threshold in dB HL.
        /// </summary>
        public int Level { get; }

        /// <summary>
        /// True when the other ear was masked while measuring.
        /// </summary>
        public bool IsMasked { get; }
    }

    /// <summary>
    /// The thresholds measured at one frequency.
    /// </summary>
    public class AudiogramPoint
    {
        public AudiogramPoint(int frequency, IEnumerable<AudiogramThreshold> thresholds)
        {
            Frequency = frequency;
            Thresholds = thresholds.ToList();
            if (Thresholds.Count == 0)
            {
                throw new ArgumentException("A point needs at least one threshold", nameof(thresholds));
            }
        }

        public int Frequency { get; }

        public IReadOnlyList<AudiogramThreshold> Thresholds { get; }

        /// <summary>
        /// The masked threshold when there is one, else the first.
        /// </summary>
        public AudiogramThreshold GetPreferredThreshold()
        {
            return Thresholds.FirstOrDefault(t => t.IsMasked) ?? Thresholds[0];
        }
    }

    /// <summary>
    /// The thresholds of one ear measured with one transducer.
    /// </summary>
    public class Audiogram
    {
        public Audiogram(audEar ear, Transducer transducerUsed, IEnumerable<AudiogramPoint> points)
        {
            Ear = ear;
            TransducerUsed = transducerUsed;
            Points = points.OrderBy(p => p.Frequency).ToList();
        }

        public Transducer TransducerUsed { get; }

        public audEar Ear { get; }

        public IEnumerable<AudiogramPoint> Points { get; }
    }
}
