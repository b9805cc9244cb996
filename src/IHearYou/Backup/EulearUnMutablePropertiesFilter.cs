using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;

namespace DORRAVEL.IHearYou.Backup
{
    /// <summary>
    /// Splits a backup's properties into the parts that may be written onto an aid of the same model: the
    /// per-program settings, the global settings without what belongs to the physical aid (its MDA, calibration
    /// and usage logging), and the tune alerts.
    /// </summary>
    public class EulearUnMutablePropertiesFilter
    {
        public EulearUnMutablePropertiesFilter(SessionBackup backup)
        {
            var properties = backup.EulearProperties.ToList();
            FilteredProgramProperties = properties.Where(p => IsProgramProperty(p.Key)).ToList();
            TuneAlertProperties = properties.Where(p => Segments(p.Key).Contains(TuneAlertsPropertyItemIds.TuneAlertsModule)).ToList();
            FilteredGlobalProperties = properties
                .Where(p => !IsProgramProperty(p.Key) && !TuneAlertProperties.Contains(p))
                .Where(p => !BelongsToTheAid(p.Key))
                .ToList();
        }

        public IEnumerable<KeyValuePair<string, string>> FilteredProgramProperties { get; }

        public IEnumerable<KeyValuePair<string, string>> FilteredGlobalProperties { get; }

        public IEnumerable<KeyValuePair<string, string>> TuneAlertProperties { get; }

        private static string[] Segments(string key) => key.Split('.');

        /// <summary>Programs.&lt;index&gt;.…; program-wide items directly under Programs are global.</summary>
        private static bool IsProgramProperty(string key)
        {
            var segments = Segments(key);
            return segments.Length > 2 && segments[0] == StandardPropertyItemIds.Programs && int.TryParse(segments[1], out _);
        }

        private static bool BelongsToTheAid(string key)
        {
            var first = Segments(key)[0];
            return first == MdaPropertyItemIds.MdaModule
                || first == StandardPropertyItemIds.CalibrationModule
                || first == StandardPropertyItemIds.LoggingModules;
        }
    }
}
