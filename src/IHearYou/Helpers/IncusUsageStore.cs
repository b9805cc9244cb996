/*
 * Records when each device address was last used and which models were connected, and saves them
 * as lines of text in the form "address -- timestamp -- models". A record can be turned into such
 * a line and parsed back from one. The abstract store sees its storage only as an indexed list of
 * strings that subclasses provide. It lists the records it can parse, newest first. It keeps one
 * line per address on update, deletes lines it cannot parse, and saves after each change.
 */
using DORRAVEL.Models.Device;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DORRAVEL.IHearYou.Helpers
{
    public class IncusUsageRecord
    {
        public IncusUsageRecord(string address, DateTime lastUse, IEnumerable<MarketingModel> modelsConnected)
        {
            // Validate params.
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            // IsMatch is not anchored, so the value only has to contain six hex pairs with
            // optional colons; both "AA:BB:CC:DD:EE:FF" and "AABBCCDDEEFF" pass.
            if (Regex.IsMatch(address, AddressRegex))
                Address = address;
            else
                throw new ArgumentException("Address was an invalid format", nameof(address));
            if (modelsConnected == null)
                throw new ArgumentNullException(nameof(modelsConnected));
            if (!modelsConnected.Any())
                throw new ArgumentException("No models were connected", nameof(modelsConnected));
            // Set params.
            LastUse = lastUse;
            ModelsConnected = modelsConnected;
        }

        private const string AddressRegex = @"(?:[A-Fa-f0-9]{2}\:?){5}[A-Fa-f0-9]{2}";
        /// <summary>
        /// Group 1 is the address, group 2 a 12-hour timestamp ending in AM or PM, and group 3
        /// comma-separated model names, matching what ToString writes.
        /// </summary>
        private const string RecordRegex = "(" + AddressRegex + @") -- (\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} [A-Z]{2}) -- ([A-Za-z\d,_]+)";
        public string Address { get; }
        public DateTime LastUse { get; }
        public IEnumerable<MarketingModel> ModelsConnected { get; }

        /// <summary>
        /// Uses invariant culture and the same 12-hour "tt" pattern that RecordRegex expects, and
        /// writes each model only once.
        /// </summary>
        public override string ToString()
            => FormattableString.Invariant($"{Address} -- {LastUse:yyyy-MM-dd hh:mm:ss tt} -- {String.Join(",", ModelsConnected.Distinct())}");

        public static bool TryParse(string serialisedRecord, out IncusUsageRecord record)
        {
            record = null;
            var matches = Regex.Match(serialisedRecord, RecordRegex);
            if (!matches.Success) return false;
            var address = matches.Groups[1].Value;
            var date = matches.Groups[2].Value;
            var models = matches.Groups[3].Value.Split(',');
            if (!DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime)) return false;
            // An unknown model name becomes the -1 sentinel, and the next line then rejects the
            // whole line rather than dropping just that model.
            var modelList = models.Select(s => Enum.TryParse<MarketingModel>(s, out var m) ? m : (MarketingModel)(-1)).Distinct().ToList();
            if (modelList.Contains((MarketingModel)(-1))) return false;
            record = new IncusUsageRecord(address, dateTime, modelList);
            return true;
        }

        public static bool IsSerialisedRecordForAddress(string serialisedRecord, string address)
            => serialisedRecord.StartsWith(address + " -- ");
    }

    public abstract class IncusUsageStore
    {
        protected abstract int SerialisedRecordCount { get; }
        protected abstract string GetSerialisedRecordAtIndex(int index);
        protected abstract void SetSerialisedRecordAtIndex(int index, string value);
        protected abstract void RemoveSerialisedRecordAtIndex(int index);
        protected abstract void AddSerialisedRecord(string record);
        protected abstract void SaveSerialisedRecords();

        private IEnumerable<IncusUsageRecord> GetUnorderedUsageRecords()
        {
            // Lines that fail to parse are skipped without notice; storage is read again on each
            // enumeration.
            for (int i = 0; i < SerialisedRecordCount; i++)
                if (IncusUsageRecord.TryParse(GetSerialisedRecordAtIndex(i), out var record))
                    yield return record;
        }

        /// <summary>
        /// The ordering is lazy, so every enumeration reads and parses all lines again.
        /// </summary>
        public IOrderedEnumerable<IncusUsageRecord> IncusUsageRecords =>
            GetUnorderedUsageRecords().OrderByDescending(r => r.LastUse);

        public void UpdateUsageRecord(IncusUsageRecord newRecord)
        {
            var recordFound = false;
            // Walks backwards so that removing index i does not shift indices still to be visited.
            // The highest-index line for the address is overwritten in place. Any earlier lines
            // for the same address, and any line that fails to parse, are deleted.
            for (int i = SerialisedRecordCount - 1; i >= 0; i--)
            {
                if (IncusUsageRecord.TryParse(GetSerialisedRecordAtIndex(i), out var currentRecord))
                {
                    // Addresses are compared as exact strings, so "aa:bb:…" and "AA:BB:…" count as
                    // different devices.
                    if (currentRecord.Address == newRecord.Address)
                    {
                        if (!recordFound)
                        {
                            recordFound = true;
                            SetSerialisedRecordAtIndex(i, newRecord.ToString());
                        }
                        else
                            RemoveSerialisedRecordAtIndex(i);
                    }
                }
                else
                {
                    RemoveSerialisedRecordAtIndex(i);
                }
            }
            // With no existing line, the record is appended; the store is saved once after all
            // edits.
            if (!recordFound)
                AddSerialisedRecord(newRecord.ToString());
            SaveSerialisedRecords();
        }

        public void RemoveUsageRecord(string address)
        {
            // Matches on a text prefix instead of parsing, so lines for the address are removed
            // even if the rest of the line cannot be parsed.
            for (int i = SerialisedRecordCount-1; i >= 0; i--)
                if (IncusUsageRecord.IsSerialisedRecordForAddress(GetSerialisedRecordAtIndex(i), address))
                    RemoveSerialisedRecordAtIndex(i);
            SaveSerialisedRecords();
        }
    }
}
