// Stand-in for the maker's DORRAVEL.Models library (not served): a tune-up (past settings) file as loaded, and the
// data taken from it to set up an aid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace DORRAVEL.Models.Fitting
{
    /// <summary>
    /// One tune-up file: the settings of one ear's aid, in the XML form <see cref="SessionXML"/>
    /// reads.
    /// </summary>
    public class Tuneup
    {
        internal Tuneup(audEar scope, string amplifierModule, IDictionary<int, int> htl, IDictionary<int, int> icl, IEnumerable<TuneupProgramInfo> programs, IEnumerable<KeyValuePair<string, string>> globalItems)
        {
            Scope = scope;
            AmplifierModule = amplifierModule;
            Htl = new SortedDictionary<int, int>(htl);
            Icl = new SortedDictionary<int, int>(icl);
            HearingAidInfo = new TuneupHearingAidInfo(programs);
            GlobalItems = globalItems.ToList();
        }

        /// <summary>
        /// Loads a tune-up file. Throws <see cref="FormatException"/> when the file is not a
        /// tune-up file, and the usual I/O exceptions when it cannot be read.
        /// </summary>
        public static Tuneup Load(string path)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(path);
            }
            catch (XmlException e)
            {
                throw new FormatException($"{path} is not an XML file: {e.Message}", e);
            }

            try
            {
                return SessionXML.ReadTuneup(document);
            }
            catch (ArgumentException e)
            {
                throw new FormatException($"{path} holds a value twice: {e.Message}", e);
            }
        }

        /// <summary>
        /// The ear the settings are for.
        /// </summary>
        public audEar? Scope { get; }

        public TuneupHearingAidInfo HearingAidInfo { get; }

        /// <summary>
        /// The amplifier (CAS) module of the aid the settings came from.
        /// </summary>
        internal string AmplifierModule { get; }

        internal IDictionary<int, int> Htl { get; }

        internal IDictionary<int, int> Icl { get; }

        /// <summary>
        /// Device-wide settings: id relative to the device root and serialised value.
        /// </summary>
        internal IReadOnlyList<KeyValuePair<string, string>> GlobalItems { get; }
    }

    /// <summary>
    /// The programs of a tune-up file.
    /// </summary>
    public class TuneupHearingAidInfo
    {
        internal TuneupHearingAidInfo(IEnumerable<TuneupProgramInfo> programs)
        {
            Programs = programs.OrderBy(p => p.ProgramNumber).ToList();
        }

        public IEnumerable<TuneupProgramInfo> Programs { get; }
    }

    /// <summary>
    /// One program of a tune-up file.
    /// </summary>
    public class TuneupProgramInfo
    {
        internal TuneupProgramInfo(int programNumber, ProgramCode programCode, IDictionary<string, IDictionary<int, decimal>> casVectors, IEnumerable<KeyValuePair<string, string>> items)
        {
            ProgramNumber = programNumber;
            ProgramCode = programCode;
            CasVectors = casVectors.ToDictionary(kv => kv.Key, kv => (IDictionary<int, decimal>)new SortedDictionary<int, decimal>(kv.Value));
            Items = items.ToList();
        }

        public ProgramCode ProgramCode { get; }

        /// <summary>
        /// One-based program number.
        /// </summary>
        internal int ProgramNumber { get; }

        /// <summary>
        /// The CAS vectors by id: frequency to level at the reference channel width.
        /// </summary>
        internal IReadOnlyDictionary<string, IDictionary<int, decimal>> CasVectors { get; }

        /// <summary>
        /// The other settings: id relative to the program group and serialised value.
        /// </summary>
        internal IReadOnlyList<KeyValuePair<string, string>> Items { get; }
    }

    /// <summary>
    /// What a tune-up file gives one aid: thresholds, comfortable levels, programs and
    /// device-wide settings, with ids that exist on that aid.
    /// </summary>
    public class TuneupData
    {
        internal TuneupData(IDictionary<int, int> htl, IDictionary<int, int> icl, IEnumerable<TuneupProgram> programs, IEnumerable<SerialisedPropertyItem> globalEulearProperties)
        {
            Htl = htl;
            Icl = icl;
            Programs = programs.ToList();
            GlobalEulearProperties = globalEulearProperties.ToList();
        }

        public IDictionary<int, int> Htl { get; }

        public IDictionary<int, int> Icl { get; }

        public IEnumerable<TuneupProgram> Programs { get; }

        /// <summary>
        /// Settings relative to the device root.
        /// </summary>
        public IEnumerable<SerialisedPropertyItem> GlobalEulearProperties { get; }
    }

    /// <summary>
    /// One program to set up from a tune-up file.
    /// </summary>
    public class TuneupProgram
    {
        internal TuneupProgram(int programNumber, ProgramCode programCode, IEnumerable<PointsPropertyItem> casParameters, IEnumerable<PropertyItem> eulearProperties)
        {
            ProgramNumber = programNumber;
            ProgramCode = programCode;
            CasParameters = casParameters.ToList();
            EulearProperties = eulearProperties.ToList();
        }

        /// <summary>
        /// One-based program number.
        /// </summary>
        public int ProgramNumber { get; }

        public ProgramCode ProgramCode { get; }

        /// <summary>
        /// The five CAS vectors of the amplifier module, at the reference channel width.
        /// </summary>
        public IEnumerable<PointsPropertyItem> CasParameters { get; }

        /// <summary>
        /// The other settings, ids relative to the program group.
        /// </summary>
        public IEnumerable<PropertyItem> EulearProperties { get; }
    }
}
