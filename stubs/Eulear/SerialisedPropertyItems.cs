// Stand-in for the maker's DORRAVEL.Eulear extension (not served): property values carried as text or as stored
// numbers, and the write actions that send changed values to a hearing aid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;

namespace DORRAVEL.Eulear.PropertyItems
{
    /// <summary>
    /// A property value in its text form (see <see cref="PropertyItem.ValueAsString"/>), addressed by a dotted path.
    /// Its <see cref="PropertyItem.Identifier"/> is the last segment of that path.
    /// </summary>
    public class SerialisedPropertyItem : PropertyItem
    {
        public SerialisedPropertyItem(string qualifiedIdentifier, string serialisedValue)
            : base(LastSegment(qualifiedIdentifier))
        {
            QualifiedIdentifier = qualifiedIdentifier;
            SerialisedValue = serialisedValue;
        }

        public string QualifiedIdentifier { get; }

        public string SerialisedValue { get; }

        /// <summary>
        /// Parses this value into <paramref name="target"/> according to the target's kind.
        /// </summary>
        public void WriteValueToTarget(PropertyItem target) => WriteValueToTarget(target, SerialisedValue);

        /// <summary>
        /// Parses <paramref name="value"/> into <paramref name="target"/> according to the target's kind. Bad text throws
        /// FormatException or ArgumentException and leaves the target unchanged; a serialised target is left as it is.
        /// </summary>
        public static void WriteValueToTarget(PropertyItem target, string value)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            target.ParseValue(value);
        }

        public override string ValueAsString() => SerialisedValue;

        public override PropertyItem Clone() => new SerialisedPropertyItem(QualifiedIdentifier, SerialisedValue);

        internal override void ParseValue(string text)
        {
            // Its text is fixed; the caller replaces the item instead (EulearPropertyViewModel).
        }

        internal override void CopyValueFrom(PropertyItem source) =>
            throw new InvalidOperationException("A serialised property item holds no device value");

        internal static string LastSegment(string qualifiedIdentifier)
        {
            if (string.IsNullOrEmpty(qualifiedIdentifier))
                throw new ArgumentException("A qualified identifier is required", nameof(qualifiedIdentifier));
            return qualifiedIdentifier.Substring(qualifiedIdentifier.LastIndexOf('.') + 1);
        }
    }

    /// <summary>
    /// A property value as a tune-up database stores it: a number, read as a bool (non-zero) or as the choice whose
    /// identifier is that number's text (e.g. 2 is the choice "2").
    /// </summary>
    public class DatabaseSerialisedPropertyItem : PropertyItem
    {
        public DatabaseSerialisedPropertyItem(string qualifiedIdentifier, decimal serialisedValue)
            : base(SerialisedPropertyItem.LastSegment(qualifiedIdentifier))
        {
            QualifiedIdentifier = qualifiedIdentifier;
            SerialisedValue = serialisedValue;
        }

        public string QualifiedIdentifier { get; }

        public decimal SerialisedValue { get; }

        public bool GetValueAsBool() => SerialisedValue != 0m;

        public Choice GetValueAsChoice()
        {
            // "G29" drops trailing zeros, so that 2.0 names the choice "2".
            return new Choice(SerialisedValue.ToString("G29", CultureInfo.InvariantCulture));
        }

        public override string ValueAsString() => SerialisedValue.ToString(CultureInfo.CurrentCulture);

        public override PropertyItem Clone() => new DatabaseSerialisedPropertyItem(QualifiedIdentifier, SerialisedValue);

        internal override void ParseValue(string text) =>
            throw new ArgumentException("A stored database value cannot be changed");

        internal override void CopyValueFrom(PropertyItem source) =>
            throw new InvalidOperationException("A stored database value holds no device value");
    }

    /// <summary>
    /// A device action to run, with the parameter values to stage in <c>Device.Actions[Identifier]</c> first.
    /// Two actions are equal when their identifiers and parameter values are equal.
    /// </summary>
    public class SerialisedAction : IEquatable<SerialisedAction>
    {
        public SerialisedAction(string identifier, IEnumerable<SerialisedPropertyItem> properties)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
            Properties = (properties ?? Enumerable.Empty<SerialisedPropertyItem>()).ToList().AsReadOnly();
        }

        public string Identifier { get; }

        /// <summary>
        /// Parameter values; each <see cref="SerialisedPropertyItem.QualifiedIdentifier"/> is relative to the action.
        /// </summary>
        public IEnumerable<SerialisedPropertyItem> Properties { get; }

        /// <summary>
        /// The action that stores the property at this root-relative path on the aid; null when none does.
        /// Program-wide properties (<c>Programs.StartupDelay_s</c>) are stored with the live program, whose index
        /// <see cref="OptimiseActionOrder"/> fills in.
        /// </summary>
        public static SerialisedAction GetWriteActionForIdentifier(string qualifiedIdentifier)
        {
            if (string.IsNullOrEmpty(qualifiedIdentifier))
                return null;
            var path = qualifiedIdentifier.Split('.');
            switch (path[0])
            {
                case StandardPropertyItemIds.Programs when path.Length > 2 && int.TryParse(path[1], NumberStyles.None, CultureInfo.InvariantCulture, out var index):
                    return WithParameter(WriteProgramAndStartupDelayActionIds.Action, WriteProgramAndStartupDelayActionIds.ProgramIndexToWrite,
                        index.ToString(CultureInfo.InvariantCulture));
                case StandardPropertyItemIds.Programs when path.Length == 2:
                    return new SerialisedAction(WriteProgramAndStartupDelayActionIds.Action, null);
                case StandardPropertyItemIds.GlobalModules when path.Length > 2 && path[1] == TuneAlertsPropertyItemIds.TuneAlertsModule:
                    return WithParameter(TuneAlertsWriteActionIds.Action, TuneAlertsWriteActionIds.EventNameToWrite, path[2]);
                case StandardPropertyItemIds.GlobalModules when path.Length > 1 && path[1] == MfiPropertyItemIds.MfiModule:
                    return new SerialisedAction(MfiWriteActionIds.Action, null);
                case StandardPropertyItemIds.GlobalModules:
                    return new SerialisedAction(WriteGlobalModuleDataActionIds.Action, null);
                case VoicePromptsPropertyItemIds.VoicePromptsModule when path.Length == 3 && path[2] == VoicePromptsPropertyItemIds.Volume_dB:
                    return WithParameter(VoicePromptsSetVolumeActionIds.Action, VoicePromptsSetVolumeActionIds.EventNameToSetVolume, path[1]);
                case VoicePromptsPropertyItemIds.VoicePromptsModule when path.Length == 3 && path[2] == VoicePromptsPropertyItemIds.Enabled:
                    return WithParameter(VoicePromptsSetEnabledStateActionIds.Action, VoicePromptsSetEnabledStateActionIds.EventNameToSetEnabledState, path[1]);
                case StandardPropertyItemIds.LoggingModules:
                    return new SerialisedAction(UsageLoggingWriteActionIds.Action, null);
                case StandardPropertyItemIds.CalibrationModule:
                    return new SerialisedAction(WriteCalibrationActionIds.Action, null);
                case MdaPropertyItemIds.MdaModule:
                    return new SerialisedAction(MdaWriteActionIds.Action, null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The actions that must follow the given ones for the aid to keep their data: a usage-logging write is
        /// followed by the combined logging and global write.
        /// </summary>
        public static IEnumerable<SerialisedAction> GetRequiredSubsequentActions(IEnumerable<SerialisedAction> actions)
        {
            if (actions == null)
                throw new ArgumentNullException(nameof(actions));
            if (actions.Any(a => a.Identifier == UsageLoggingWriteActionIds.Action))
                yield return new SerialisedAction(WriteLoggingAndGlobalModuleDataActionIds.Action, null);
        }

        /// <summary>
        /// The actions without duplicates: program writes of other programs first, then the other writes, then the
        /// write of the live program (one-based <paramref name="liveProgramNumber"/>), so the aid ends on the live
        /// program. A program-wide write without an index is given the live program's index.
        /// </summary>
        public static IEnumerable<SerialisedAction> OptimiseActionOrder(IEnumerable<SerialisedAction> actions, int liveProgramNumber)
        {
            if (actions == null)
                throw new ArgumentNullException(nameof(actions));
            var liveIndex = (liveProgramNumber - 1).ToString(CultureInfo.InvariantCulture);
            var distinct = actions
                .Select(a => a.Identifier == WriteProgramAndStartupDelayActionIds.Action && !a.Properties.Any()
                    ? WithParameter(a.Identifier, WriteProgramAndStartupDelayActionIds.ProgramIndexToWrite, liveIndex)
                    : a)
                .Distinct()
                .ToList();
            bool IsProgramWrite(SerialisedAction a) => a.Identifier == WriteProgramAndStartupDelayActionIds.Action;
            bool IsLive(SerialisedAction a) => a.Properties.Any(p => p.SerialisedValue == liveIndex);
            return distinct.Where(a => IsProgramWrite(a) && !IsLive(a))
                .Concat(distinct.Where(a => !IsProgramWrite(a)))
                .Concat(distinct.Where(a => IsProgramWrite(a) && IsLive(a)))
                .ToList();
        }

        public bool Equals(SerialisedAction other) =>
            !(other is null) && Identifier == other.Identifier &&
            Properties.Select(Pair).SequenceEqual(other.Properties.Select(Pair));

        public override bool Equals(object obj) => Equals(obj as SerialisedAction);

        public override int GetHashCode() =>
            Properties.Aggregate(Identifier.GetHashCode(), (hash, p) => hash * 31 + Pair(p).GetHashCode());

        public override string ToString() => Identifier + "(" + string.Join(", ", Properties.Select(Pair)) + ")";

        private static string Pair(SerialisedPropertyItem p) => p.QualifiedIdentifier + "=" + p.SerialisedValue;

        private static SerialisedAction WithParameter(string action, string parameter, string value) =>
            new SerialisedAction(action, new[] { new SerialisedPropertyItem(parameter, value) });
    }
}
