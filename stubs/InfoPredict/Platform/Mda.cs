// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): the MDA record kept in the hearing aid's
// memory (client, serial, side, tube, model code, audiograms, comfortable levels, speech test, program codes) and
// its byte form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using DORRAVEL.Models.Audiology;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;

namespace DORRAVEL.InfoPredict.Platform
{
    /// <summary>
    /// The MDA record. An instance is a live view of one byte collection: every read decodes the
    /// bytes and every change re-encodes them into the same collection. So an <see cref="Mda"/>
    /// made by <see cref="FromBytes"/> over the device's MDA bytes sees whatever is later written
    /// into those bytes, and <see cref="Data"/> is that same collection.
    /// </summary>
    /// <remarks>
    /// Byte form (little-endian; strings are length-prefixed UTF-8 as <see cref="BinaryWriter"/>
    /// writes them): "MDA" and version 1; client name, given name, serial, manufacturer name,
    /// model name; side, tube id, model code and loudness-balancing count as 32-bit integers; the
    /// hearing thresholds, bone-conduction levels and in-situ comfortable levels, each as a count
    /// and (frequency, level) pairs; the speech test's result key ("" for none); the program code
    /// of each slot, as a count and codes. An empty collection reads as a blank record.
    /// </remarks>
    public class Mda
    {
        /// <summary>
        /// The serial of a record that was never given one.
        /// </summary>
        internal const string DefaultSerial = "00000000";

        /// <summary>
        /// The client name of a record that was never given one.
        /// </summary>
        internal const string DefaultClientName = "Demo Client";

        private static readonly byte[] Magic = { (byte)'M', (byte)'D', (byte)'A', 1 };

        private readonly Collection<byte> storage;

        private Mda(Collection<byte> storage)
        {
            this.storage = storage;
            // Fails early on bytes that are not an MDA record.
            Read();
        }

        /// <summary>
        /// Reads a record from bytes. A <see cref="Collection{T}"/> of bytes (the device's MDA
        /// property) is used in place; any other sequence is copied.
        /// </summary>
        public static Mda FromBytes(IEnumerable<byte> bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            return new Mda(bytes as Collection<byte> ?? new Collection<byte>(bytes.ToList()));
        }

        /// <summary>
        /// A new record for an aid of <paramref name="model"/>: its model code and tube, the default
        /// serial and client name, and program 1 (quiet) and 2 (telecoil, or everyday) in its slots.
        /// </summary>
        public static Mda GetDefault(Model model)
        {
            var mda = new Mda(new Collection<byte>());
            mda.Update(r =>
            {
                r.Model = model.ModelCode;
                r.Tube = model.DefaultTube;
                r.Serial = DefaultSerial;
                r.ClientName = DefaultClientName;
                r.ProgramCodes = new List<ProgramCode> { ProgramCode.QuietProgram, model.HasTelecoil ? ProgramCode.Telecoil : ProgramCode.Everyday };
            });
            return mda;
        }

        /// <summary>
        /// False for a blank name or the default client name.
        /// </summary>
        public static bool IsRealName(string clientName)
        {
            return !string.IsNullOrWhiteSpace(clientName) && clientName.Trim() != DefaultClientName;
        }

        /// <summary>
        /// The record's bytes: the collection this record reads and writes.
        /// </summary>
        public Collection<byte> Data => storage;

        public string ClientName
        {
            get => Read().ClientName;
            set => Update(r => r.ClientName = value ?? string.Empty);
        }

        public bool IsRealClientName => IsRealName(ClientName);

        public string UserGivenName
        {
            get => Read().UserGivenName;
            set => Update(r => r.UserGivenName = value ?? string.Empty);
        }

        public string Serial
        {
            get => Read().Serial;
            set => Update(r => r.Serial = value ?? string.Empty);
        }

        /// <summary>
        /// The ear the aid is set up for, as <c>(int)audEar</c>.
        /// </summary>
        public int Side
        {
            get => Read().Side;
            set => Update(r => r.Side = value);
        }

        public Tube Tube
        {
            get => Read().Tube;
            set => Update(r => r.Tube = value);
        }

        public HltModelCode Model
        {
            get => Read().Model;
            set => Update(r => r.Model = value);
        }

        public string ManufacturerName
        {
            get => Read().ManufacturerName;
            set => Update(r => r.ManufacturerName = value ?? string.Empty);
        }

        public string ModelName
        {
            get => Read().ModelName;
            set => Update(r => r.ModelName = value ?? string.Empty);
        }

        /// <summary>
        /// Hearing thresholds (Hz to dB HL). Changes made through the dictionary are stored.
        /// </summary>
        public IDictionary<int, int> HearingThresholdLevels => new LevelsView(this, r => r.Htl);

        /// <summary>
        /// Bone-conduction thresholds (Hz to dB HL). Changes made through the dictionary are stored.
        /// </summary>
        public IDictionary<int, int> BoneConductionLevels => new LevelsView(this, r => r.Bcl);

        /// <summary>
        /// Comfortable levels measured in the ear (Hz to dB). Setting stores a copy of the given levels.
        /// </summary>
        public IDictionary<int, int> InsituComfortLevels
        {
            get => new LevelsView(this, r => r.Icl);
            set => Update(r => r.Icl = value == null ? new SortedDictionary<int, int>() : new SortedDictionary<int, int>(value));
        }

        public int LoudnessBalancingCount
        {
            get => Read().LoudnessBalancingCount;
            set => Update(r => r.LoudnessBalancingCount = value);
        }

        /// <summary>
        /// The speech test, stored as its result key; null when there is none.
        /// </summary>
        public SpeechPerceptionTest SpeechPerceptionTest
        {
            get => SpeechPerceptionTest.TryParse(Read().SpeechTest, out var spt) ? spt : null;
            set => Update(r => r.SpeechTest = value?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// The program code stored for a slot; <see cref="ProgramCode.NA"/> when none is.
        /// </summary>
        internal ProgramCode GetProgramCode(int slotIndex)
        {
            var codes = Read().ProgramCodes;
            return slotIndex < codes.Count ? codes[slotIndex] : ProgramCode.NA;
        }

        internal void SetProgramCode(int slotIndex, ProgramCode code)
        {
            Update(r =>
            {
                while (r.ProgramCodes.Count <= slotIndex)
                {
                    r.ProgramCodes.Add(ProgramCode.NA);
                }

                r.ProgramCodes[slotIndex] = code;
            });
        }

        private Record Read()
        {
            return Record.Decode(storage);
        }

        private void Update(Action<Record> change)
        {
            var record = Read();
            change(record);
            var bytes = record.Encode();
            storage.Clear();
            foreach (var b in bytes)
            {
                storage.Add(b);
            }
        }

        /// <summary>
        /// The decoded fields of a record.
        /// </summary>
        private sealed class Record
        {
            internal string ClientName = string.Empty;
            internal string UserGivenName = string.Empty;
            internal string Serial = string.Empty;
            internal string ManufacturerName = string.Empty;
            internal string ModelName = string.Empty;
            internal int Side;
            internal Tube Tube;
            internal HltModelCode Model;
            internal int LoudnessBalancingCount;
            internal SortedDictionary<int, int> Htl = new SortedDictionary<int, int>();
            internal SortedDictionary<int, int> Bcl = new SortedDictionary<int, int>();
            internal SortedDictionary<int, int> Icl = new SortedDictionary<int, int>();
            internal string SpeechTest = string.Empty;
            internal List<ProgramCode> ProgramCodes = new List<ProgramCode>();

            internal static Record Decode(IList<byte> bytes)
            {
                var record = new Record();
                if (bytes.Count == 0)
                {
                    return record;
                }

                try
                {
                    using (var reader = new BinaryReader(new MemoryStream(bytes.ToArray()), Encoding.UTF8))
                    {
                        if (!reader.ReadBytes(Magic.Length).SequenceEqual(Magic))
                        {
                            throw new InvalidDataException("The bytes are not an MDA record");
                        }

                        record.ClientName = reader.ReadString();
                        record.UserGivenName = reader.ReadString();
                        record.Serial = reader.ReadString();
                        record.ManufacturerName = reader.ReadString();
                        record.ModelName = reader.ReadString();
                        record.Side = reader.ReadInt32();
                        record.Tube = Tube.FromTubeId(reader.ReadInt32());
                        record.Model = (HltModelCode)reader.ReadInt32();
                        record.LoudnessBalancingCount = reader.ReadInt32();
                        record.Htl = ReadLevels(reader);
                        record.Bcl = ReadLevels(reader);
                        record.Icl = ReadLevels(reader);
                        record.SpeechTest = reader.ReadString();
                        var slots = reader.ReadInt32();
                        for (var i = 0; i < slots; i++)
                        {
                            record.ProgramCodes.Add((ProgramCode)reader.ReadInt32());
                        }

                        if (reader.BaseStream.Position != reader.BaseStream.Length)
                        {
                            throw new InvalidDataException("The MDA record has trailing bytes");
                        }
                    }
                }
                catch (EndOfStreamException e)
                {
                    throw new InvalidDataException("The MDA record is truncated", e);
                }

                return record;
            }

            internal byte[] Encode()
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                    {
                        writer.Write(Magic);
                        writer.Write(ClientName);
                        writer.Write(UserGivenName);
                        writer.Write(Serial);
                        writer.Write(ManufacturerName);
                        writer.Write(ModelName);
                        writer.Write(Side);
                        writer.Write(Tube.TubeId);
                        writer.Write((int)Model);
                        writer.Write(LoudnessBalancingCount);
                        WriteLevels(writer, Htl);
                        WriteLevels(writer, Bcl);
                        WriteLevels(writer, Icl);
                        writer.Write(SpeechTest);
                        writer.Write(ProgramCodes.Count);
                        foreach (var code in ProgramCodes)
                        {
                            writer.Write((int)code);
                        }
                    }

                    return stream.ToArray();
                }
            }

            private static SortedDictionary<int, int> ReadLevels(BinaryReader reader)
            {
                var levels = new SortedDictionary<int, int>();
                var count = reader.ReadInt32();
                if (count < 0 || count > 1000)
                {
                    throw new InvalidDataException("The MDA record has a bad level count");
                }

                for (var i = 0; i < count; i++)
                {
                    var frequency = reader.ReadInt32();
                    levels[frequency] = reader.ReadInt32();
                }

                return levels;
            }

            private static void WriteLevels(BinaryWriter writer, IDictionary<int, int> levels)
            {
                writer.Write(levels.Count);
                foreach (var kv in levels)
                {
                    writer.Write(kv.Key);
                    writer.Write(kv.Value);
                }
            }
        }

        /// <summary>
        /// A dictionary of levels that reads from and writes to the record.
        /// </summary>
        private sealed class LevelsView : IDictionary<int, int>
        {
            private readonly Mda owner;
            private readonly Func<Record, SortedDictionary<int, int>> select;

            internal LevelsView(Mda owner, Func<Record, SortedDictionary<int, int>> select)
            {
                this.owner = owner;
                this.select = select;
            }

            private SortedDictionary<int, int> Current => select(owner.Read());

            private T Change<T>(Func<SortedDictionary<int, int>, T> change)
            {
                var result = default(T);
                owner.Update(r => result = change(select(r)));
                return result;
            }

            public int this[int key]
            {
                get => Current[key];
                set => Change(d => d[key] = value);
            }

            public ICollection<int> Keys => Current.Keys.ToList();

            public ICollection<int> Values => Current.Values.ToList();

            public int Count => Current.Count;

            public bool IsReadOnly => false;

            public void Add(int key, int value)
            {
                Change(d =>
                {
                    d.Add(key, value);
                    return true;
                });
            }

            public void Add(KeyValuePair<int, int> item)
            {
                Add(item.Key, item.Value);
            }

            public void Clear()
            {
                Change(d =>
                {
                    d.Clear();
                    return true;
                });
            }

            public bool Contains(KeyValuePair<int, int> item)
            {
                return Current.TryGetValue(item.Key, out var v) && v == item.Value;
            }

            public bool ContainsKey(int key)
            {
                return Current.ContainsKey(key);
            }

            public void CopyTo(KeyValuePair<int, int>[] array, int arrayIndex)
            {
                ((ICollection<KeyValuePair<int, int>>)Current).CopyTo(array, arrayIndex);
            }

            public IEnumerator<KeyValuePair<int, int>> GetEnumerator()
            {
                return Current.ToList().GetEnumerator();
            }

            public bool Remove(int key)
            {
                return Change(d => d.Remove(key));
            }

            public bool Remove(KeyValuePair<int, int> item)
            {
                return Contains(item) && Remove(item.Key);
            }

            public bool TryGetValue(int key, out int value)
            {
                return Current.TryGetValue(key, out value);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
