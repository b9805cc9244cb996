// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): a program module's presets: the settings each
// preset writes, and which preset the current settings are closest to.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace DORRAVEL.InfoPredict.Defaults
{
    /// <summary>
    /// The presets of one program module of one model. A preset is a set of settings (ids
    /// relative to the program group); the current preset is the one whose settings lie closest to
    /// the program's current values, so writing a preset and reading back gives that preset.
    /// </summary>
    public class PresetModule<TPreset>
    {
        /// <summary>
        /// Distance counted for a setting whose text differs and is not a number.
        /// </summary>
        private const decimal MismatchDistance = 1000m;

        private readonly IReadOnlyList<TPreset> presets;
        private readonly Func<ProgramCode, TPreset> defaultPreset;
        private readonly Func<TPreset, IEnumerable<KeyValuePair<string, string>>> settings;
        private readonly Func<TPreset, bool> isSupported;

        /// <param name="presets">Every preset, in the order ties are broken.</param>
        /// <param name="defaultPreset">The preset a program of a code starts with.</param>
        /// <param name="settings">The settings a preset writes.</param>
        /// <param name="isSupported">Whether the model can use a preset.</param>
        /// <param name="isModuleSupported">Whether the model has the module.</param>
        internal PresetModule(IEnumerable<TPreset> presets, Func<ProgramCode, TPreset> defaultPreset, Func<TPreset, IEnumerable<KeyValuePair<string, string>>> settings, Func<TPreset, bool> isSupported, bool isModuleSupported)
        {
            this.presets = presets.ToList();
            this.defaultPreset = defaultPreset;
            this.settings = settings;
            this.isSupported = isSupported;
            IsModuleSupported = isModuleSupported;
        }

        public bool IsModuleSupported { get; }

        /// <summary>
        /// The preset whose settings differ least from the values under <paramref name="dataRoot"/>
        /// (the live program group); numbers differ by their distance, other text by a fixed
        /// amount. Ties go to the program code's default preset, then to the earlier preset.
        /// </summary>
        public TPreset CurrentClosestPreset(PropertyGroup dataRoot, ProgramCode programCode)
        {
            var first = defaultPreset(programCode);
            var ordered = new[] { first }.Concat(presets.Where(p => !EqualityComparer<TPreset>.Default.Equals(p, first)));
            var current = new Dictionary<string, string>();

            string CurrentValue(string id)
            {
                if (!current.TryGetValue(id, out var value))
                {
                    var item = dataRoot?[id];
                    value = item == null || item is PropertyGroup ? null : item.ValueAsString();
                    current[id] = value;
                }

                return value;
            }

            var best = first;
            var bestDistance = decimal.MaxValue;
            foreach (var preset in ordered)
            {
                var distance = settings(preset).Sum(s => Distance(CurrentValue(s.Key), s.Value));
                if (distance < bestDistance)
                {
                    best = preset;
                    bestDistance = distance;
                }
            }

            return best;
        }

        /// <summary>
        /// The settings <paramref name="preset"/> writes, ids relative to the program group. They
        /// are the same for every program code.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetDefaults(ProgramCode programCode, TPreset preset)
        {
            return settings(preset).ToList();
        }

        public bool IsPresetSupported(TPreset preset)
        {
            return IsModuleSupported && isSupported(preset);
        }

        /// <summary>
        /// The settings of the program code's default preset.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, string>> DefaultsFor(ProgramCode programCode)
        {
            return settings(defaultPreset(programCode));
        }

        private static decimal Distance(string current, string wanted)
        {
            if (current == null)
            {
                return MismatchDistance;
            }

            if (TryNumber(current, out var a) && TryNumber(wanted, out var b))
            {
                return Math.Abs(a - b);
            }

            return string.Equals(current, wanted, StringComparison.OrdinalIgnoreCase) ? 0m : MismatchDistance;
        }

        private static bool TryNumber(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                || decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
