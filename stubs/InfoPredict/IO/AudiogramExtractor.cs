// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): the audiogram import. It reads one plain text
// format (the same for every audiometer source) and hands the audiograms to the provider to normalise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DORRAVEL.Logger;
using DORRAVEL.Models.Audiology;

namespace DORRAVEL.InfoPredict.IO
{
    /// <summary>
    /// An A/B test record of an audiogram file (the text format carries none).
    /// </summary>
    public class ABTestRecord
    {
    }

    /// <summary>
    /// What a file says about itself.
    /// </summary>
    public class AudiogramFileMetadata
    {
    }

    /// <summary>
    /// Metadata a provider derives for a file.
    /// </summary>
    public class AudiogramMetadata
    {
    }

    /// <summary>
    /// Supplies the normalisation of what an audiogram file holds.
    /// </summary>
    public interface IAudiogramDatasetProvider
    {
        Task<IReadOnlyCollection<Audiogram>> GetAudiogramsNormalized(IEnumerable<Audiogram> audiograms);
    }

    /// <summary>
    /// The audiograms of one file.
    /// </summary>
    public class AudiogramDataset
    {
        public AudiogramDataset(IEnumerable<Audiogram> audiograms)
        {
            Audiograms = audiograms.ToList();
        }

        public IEnumerable<Audiogram> Audiograms { get; }
    }

    /// <summary>
    /// Reads audiogram files. The format is plain text, one measurement per line:
    /// <code>
    /// AUDIOGRAM 1
    /// # ear transducer frequency(Hz) level(dB HL) [masked level]
    /// Left Headphones 500 30
    /// Left Bone 500 20 25
    /// </code>
    /// The first line that is not blank or a comment (#) must be <c>AUDIOGRAM 1</c>. Ears are
    /// Left or Right; transducers are Headphones, Inserts (air conduction) or Bone. Frequencies
    /// lie in 125-8000 Hz, levels in -10-120 dB HL. Each ear has at most one air and one bone
    /// audiogram, and each frequency at most one line in it.
    /// </summary>
    public class AudiogramExtractor
    {
        internal const string Header = "AUDIOGRAM 1";

        private readonly IAudiogramDatasetProvider provider;

        public AudiogramExtractor(IAudiogramDatasetProvider provider)
        {
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// The audiograms of the file, as the provider normalises them. A file that cannot be read
        /// or is not in the format is rejected with a logged warning and yields null, which the
        /// setup screen treats as "nothing imported".
        /// </summary>
        public async Task<AudiogramDataset> GetAudiogramDatasetAsync(string filePath)
        {
            IReadOnlyList<Audiogram> parsed;
            try
            {
                parsed = Parse(File.ReadAllLines(filePath));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is ArgumentException || e is NotSupportedException)
            {
                DORRAVELLogger.Log($"Audiogram file {filePath} rejected: {e.Message}", LogLevel.Warn);
                return null;
            }

            var normalised = await provider.GetAudiogramsNormalized(parsed).ConfigureAwait(false);
            return new AudiogramDataset(normalised);
        }

        /// <summary>
        /// Reads the lines of a file; throws <see cref="FormatException"/> when they are not in the format.
        /// </summary>
        internal static IReadOnlyList<Audiogram> Parse(IEnumerable<string> lines)
        {
            var headerSeen = false;
            var points = new Dictionary<(audEar ear, Transducer transducer), SortedDictionary<int, AudiogramPoint>>();
            var lineNumber = 0;
            foreach (var raw in lines)
            {
                lineNumber++;
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                if (!headerSeen)
                {
                    if (line != Header)
                    {
                        throw new FormatException($"Line {lineNumber}: expected \"{Header}\"");
                    }

                    headerSeen = true;
                    continue;
                }

                var fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length != 4 && fields.Length != 5)
                {
                    throw new FormatException($"Line {lineNumber}: expected ear, transducer, frequency, level and an optional masked level");
                }

                var ear = ParseName<audEar>(fields[0], lineNumber);
                var transducer = ParseName<Transducer>(fields[1], lineNumber);
                var frequency = ParseNumber(fields[2], 125, 8000, lineNumber);
                var thresholds = new List<AudiogramThreshold> { new AudiogramThreshold(ParseNumber(fields[3], -10, 120, lineNumber), false) };
                if (fields.Length == 5)
                {
                    thresholds.Add(new AudiogramThreshold(ParseNumber(fields[4], -10, 120, lineNumber), true));
                }

                if (!points.TryGetValue((ear, transducer), out var audiogram))
                {
                    audiogram = new SortedDictionary<int, AudiogramPoint>();
                    points[(ear, transducer)] = audiogram;
                }

                if (audiogram.ContainsKey(frequency))
                {
                    throw new FormatException($"Line {lineNumber}: a second {ear} {transducer} level at {frequency} Hz");
                }

                audiogram[frequency] = new AudiogramPoint(frequency, thresholds);
            }

            if (!headerSeen)
            {
                throw new FormatException($"The file has no \"{Header}\" line");
            }

            foreach (var ear in points.Keys.Select(k => k.ear).Distinct())
            {
                if (points.Keys.Count(k => k.ear == ear && k.transducer.IsAirConduction()) > 1)
                {
                    throw new FormatException($"The {ear} ear has more than one air-conduction audiogram");
                }
            }

            return points.Select(kv => new Audiogram(kv.Key.ear, kv.Key.transducer, kv.Value.Values)).ToList();
        }

        private static T ParseName<T>(string text, int lineNumber) where T : struct, Enum
        {
            if (!Enum.GetNames(typeof(T)).Contains(text))
            {
                throw new FormatException($"Line {lineNumber}: \"{text}\" is not one of {string.Join(", ", Enum.GetNames(typeof(T)))}");
            }

            return (T)Enum.Parse(typeof(T), text);
        }

        private static int ParseNumber(string text, int minimum, int maximum, int lineNumber)
        {
            if (!int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value) || value < minimum || value > maximum)
            {
                throw new FormatException($"Line {lineNumber}: \"{text}\" is not a whole number in {minimum}..{maximum}");
            }

            return value;
        }
    }
}
