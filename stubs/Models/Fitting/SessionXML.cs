// Stand-in for the maker's DORRAVEL.Models library (not served): the session serialiser. It turns an aid's settings
// into data points for the control server, and reads tune-up files in its own XML form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.Models.Audiology;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.Utilities;

namespace DORRAVEL.Models.Fitting
{
    /// <summary>
    /// Serialises sessions for one amplifier (CAS) module.
    /// </summary>
    /// <remarks>
    /// Tune-up file form:
    /// <code>
    /// &lt;Tuneup Version="1" Ear="Left" AmplifierModule="AdroModule"&gt;
    ///   &lt;Htl&gt;&lt;Level Frequency="500" Value="30" /&gt;…&lt;/Htl&gt;
    ///   &lt;Icl&gt;&lt;Level Frequency="500" Value="75" /&gt;…&lt;/Icl&gt;
    ///   &lt;Program Number="1" Code="QuietProgram"&gt;
    ///     &lt;Cas Id="ComfortTargets_dBSPL"&gt;&lt;Point Frequency="125" Value="60" /&gt;…&lt;/Cas&gt;  (the five CAS vectors)
    ///     &lt;Item Id="ProgramConfigModule.VolumeMax_dB" Value="6" /&gt;                     (ids relative to the program group)
    ///   &lt;/Program&gt;
    ///   &lt;Global&gt;&lt;Item Id="Programs.StartupDelay_s" Value="2" /&gt;&lt;/Global&gt;            (ids relative to the device root)
    /// &lt;/Tuneup&gt;
    /// </code>
    /// CAS levels are at the reference channel width, one point per fitting frequency.
    /// </remarks>
    public class SessionXML
    {
        internal const int TuneupVersion = 1;

        /// <summary>
        /// The ids of the five CAS vectors of an amplifier module.
        /// </summary>
        internal static readonly string[] CasVectorIds =
        {
            CasPropertyItemIds.AudibilityTargets_dBSPL,
            CasPropertyItemIds.ComfortTargets_dBSPL,
            CasPropertyItemIds.MaximumOutputLimits_dBSPL,
            CasPropertyItemIds.MaximumGains_dB,
            CasPropertyItemIds.MinGains_dB
        };

        private readonly string amplifierModuleName;

        public SessionXML(string amplifierModuleName)
        {
            this.amplifierModuleName = amplifierModuleName;
        }

        /// <summary>
        /// True when the file was taken from an aid with this amplifier module and each of its
        /// programs holds the five CAS vectors at the fitting frequencies.
        /// </summary>
        public bool CanTuneupBeDeserialised(Tuneup doc)
        {
            if (doc == null || doc.AmplifierModule != amplifierModuleName)
            {
                return false;
            }

            var frequencies = DORRAVEL.InfoPredict.Fitting.FittingFrequencies;
            return doc.HearingAidInfo.Programs.All(p =>
                CasVectorIds.All(id => p.CasVectors.TryGetValue(id, out var v) && v.Keys.SequenceEqual(frequencies)));
        }

        /// <summary>
        /// The data of a tune-up file for one aid: only programs in slots the model has, and only
        /// device-wide settings the device has.
        /// </summary>
        public TuneupData DeserialiseTuneup(Tuneup file, DORRAVEL.InfoPredict.Platform.Model platformModel, TorreVik.Eulear.EulearApi.Device eulearDevice)
        {
            if (!CanTuneupBeDeserialised(file))
            {
                throw new InvalidOperationException($"The tune-up file cannot be applied to an aid with the amplifier module {amplifierModuleName}");
            }

            var programs = file.HearingAidInfo.Programs
                .Where(p => p.ProgramNumber >= 1 && p.ProgramNumber <= platformModel.ProgramSlotCount)
                .Select(p => new TuneupProgram(
                    p.ProgramNumber,
                    p.ProgramCode,
                    CasVectorIds.Select(id => new PointsPropertyItem(id, ToPoints(p.CasVectors[id]))),
                    p.Items.Select(i => new SerialisedPropertyItem(i.Key, i.Value))));

            var globals = file.GlobalItems
                .Where(i => IsLeaf(eulearDevice.Properties[i.Key]))
                .Select(i => new SerialisedPropertyItem(i.Key, i.Value));

            return new TuneupData(new Dictionary<int, int>(file.Htl), new Dictionary<int, int>(file.Icl), programs, globals);
        }

        /// <summary>
        /// Every setting of a program group except the amplifier module's CAS vectors (which
        /// <see cref="SerialiseCasPropertyAsProfileDataPoint"/> gives): id relative to the group
        /// and serialised value.
        /// </summary>
        public IEnumerable<ProfileDataPoint> SerialiseProgramProperties(PropertyGroup programGroup)
        {
            return programGroup.Flatten()
                .Where(kv => !(kv.Value is PointsPropertyItem && kv.Key.StartsWith(amplifierModuleName + ".", StringComparison.Ordinal)))
                .Select(kv => new ProfileDataPoint { Identifier = kv.Key, Value = kv.Value.ValueAsString() })
                .ToList();
        }

        /// <summary>
        /// One data point per point of the vector: the vector's id, the frequency and the level.
        /// </summary>
        public static IEnumerable<ProfileDataPoint> SerialiseCasPropertyAsProfileDataPoint(PointsPropertyItem casVector)
        {
            return casVector.Value
                .Select(p => new ProfileDataPoint { Identifier = casVector.Identifier, Frequency = (int)p.X, Value = p.Y.ToString(CultureInfo.InvariantCulture) })
                .ToList();
        }

        /// <summary>
        /// The device-wide settings: every setting outside the program groups, id relative to the
        /// device root.
        /// </summary>
        public static IEnumerable<ProfileDataPoint> SerialiseGlobalProperties(TorreVik.Eulear.EulearApi.Device device)
        {
            return GlobalLeaves(device)
                .Select(kv => new ProfileDataPoint { Identifier = kv.Key, Value = kv.Value.ValueAsString() })
                .ToList();
        }

        /// <summary>
        /// Thresholds (HTL), bone-conduction levels (BCL) and comfortable levels (ICL) as one data
        /// point per frequency, and the speech test's result key when there is one.
        /// </summary>
        public static IEnumerable<HearingDataPoint> SerialiseHearingData(IDictionary<int, int> htl, IDictionary<int, int> bcl, IDictionary<int, int> icl, SpeechPerceptionTest spt)
        {
            IEnumerable<HearingDataPoint> Levels(string kind, IDictionary<int, int> levels) =>
                (levels ?? new Dictionary<int, int>()).OrderBy(kv => kv.Key).Select(kv => new HearingDataPoint { Kind = kind, Frequency = kv.Key, Level = kv.Value });

            var points = Levels("HTL", htl).Concat(Levels("BCL", bcl)).Concat(Levels("ICL", icl)).ToList();
            if (spt != null)
            {
                points.Add(new HearingDataPoint { Kind = "SPT", Text = spt.ToString() });
            }

            return points;
        }

        /// <summary>
        /// Reads the XML form of a tune-up file; throws <see cref="FormatException"/> when it is not one.
        /// </summary>
        internal static Tuneup ReadTuneup(XDocument document)
        {
            var root = document.Root;
            if (root == null || root.Name != "Tuneup")
            {
                throw new FormatException("The file is not a tune-up file");
            }

            if (Number(root, "Version") != TuneupVersion)
            {
                throw new FormatException($"Only version {TuneupVersion} tune-up files can be read");
            }

            var ear = Text(root, "Ear");
            if (!Enum.GetNames(typeof(audEar)).Contains(ear))
            {
                throw new FormatException($"\"{ear}\" is not an ear");
            }

            var programs = root.Elements("Program").Select(p =>
            {
                var code = Text(p, "Code");
                if (!Enum.GetNames(typeof(ProgramCode)).Contains(code))
                {
                    throw new FormatException($"\"{code}\" is not a program code");
                }

                var cas = p.Elements("Cas").ToDictionary(
                    c => Text(c, "Id"),
                    c => (IDictionary<int, decimal>)c.Elements("Point").ToDictionary(pt => Number(pt, "Frequency"), pt => Decimal(pt, "Value")));
                return new TuneupProgramInfo(Number(p, "Number"), (ProgramCode)Enum.Parse(typeof(ProgramCode), code), cas, Items(p));
            }).ToList();

            if (programs.Select(p => p.ProgramNumber).Distinct().Count() != programs.Count)
            {
                throw new FormatException("A program number appears twice");
            }

            return new Tuneup(
                (audEar)Enum.Parse(typeof(audEar), ear),
                Text(root, "AmplifierModule"),
                Levels(root.Element("Htl")),
                Levels(root.Element("Icl")),
                programs,
                Items(root.Element("Global")));
        }

        private static IEnumerable<KeyValuePair<string, PropertyItem>> GlobalLeaves(TorreVik.Eulear.EulearApi.Device device)
        {
            var top = device.Properties.Where(g => g.Identifier != StandardPropertyItemIds.Programs).OfType<PropertyGroup>()
                .SelectMany(g => g.Flatten(g.Identifier));
            var programsGroup = (PropertyGroup)device.Properties[StandardPropertyItemIds.Programs];
            var programWide = programsGroup.Where(i => !(i is PropertyGroup)).Select(i => new KeyValuePair<string, PropertyItem>(programsGroup.Identifier + "." + i.Identifier, i));
            return top.Concat(programWide);
        }

        private static bool IsLeaf(PropertyItem item)
        {
            return item != null && !(item is PropertyGroup);
        }

        private static PointCollection ToPoints(IDictionary<int, decimal> vector)
        {
            var points = new PointCollection();
            points.AddRange(vector.OrderBy(kv => kv.Key).Select(kv => new Point2D(kv.Key, kv.Value)));
            return points;
        }

        private static IDictionary<int, int> Levels(XElement element)
        {
            return element == null
                ? new Dictionary<int, int>()
                : element.Elements("Level").ToDictionary(l => Number(l, "Frequency"), l => Number(l, "Value"));
        }

        private static IEnumerable<KeyValuePair<string, string>> Items(XElement element)
        {
            return element == null
                ? Enumerable.Empty<KeyValuePair<string, string>>()
                : element.Elements("Item").Select(i => new KeyValuePair<string, string>(Text(i, "Id"), Text(i, "Value"))).ToList();
        }

        private static string Text(XElement element, string attribute)
        {
            return element.Attribute(attribute)?.Value ?? throw new FormatException($"<{element.Name}> has no {attribute}");
        }

        private static int Number(XElement element, string attribute)
        {
            return int.TryParse(Text(element, attribute), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value)
                ? value
                : throw new FormatException($"{attribute} of <{element.Name}> is not a whole number");
        }

        private static decimal Decimal(XElement element, string attribute)
        {
            return decimal.TryParse(Text(element, attribute), NumberStyles.Number, CultureInfo.InvariantCulture, out var value)
                ? value
                : throw new FormatException($"{attribute} of <{element.Name}> is not a number");
        }
    }
}
