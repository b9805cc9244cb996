/*
 * Restores a saved session onto a connected device. UpdateDevice first writes the backup's MDA
 * record, keeping the device's own identity fields in it. It then writes the filtered program,
 * global and tune properties, skipping any the device lacks, and returns the follow-up write
 * actions that the global and tune properties need. SetupPrograms separately yields one
 * ProgramData per backed-up program.
 */
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.InfoPredict;
using DORRAVEL.InfoPredict.Defaults;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.Logger;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.EulearApi.Wrapper;
using System.Collections.Generic;
using System.Linq;

namespace DORRAVEL.IHearYou4.Core.Models
{
    public static class BackupModel
    {
        internal static void UpdateCurrentDeviceWithBackedMDA(DORRAVEL.Models.Device.IModel currentModel, Device currentDevice, Mda backedUpMDA)
        {
            // The device's current MDA is read first so its identity fields can be copied onto the
            // backup before the backup is written.
            var currentMDA = Mda.FromBytes(currentDevice.Properties[MdaPropertyItemIds.MdaModule][MdaPropertyItemIds.MdaData].AsBytes().Values);

            backedUpMDA.ClientName = currentMDA.ClientName;
            backedUpMDA.Model = currentMDA.Model;
            backedUpMDA.Serial = currentMDA.Serial;
            backedUpMDA.Side = currentMDA.Side;
            backedUpMDA.Tube = currentMDA.Tube;

            // Only MFI devices also keep their own names, and their Bluetooth side is set from the
            // device's current side.
            if (MFIModel.TryGetMFIModel(currentDevice, out MFIModel mfiModel))
            {
                backedUpMDA.UserGivenName = currentMDA.UserGivenName;
                backedUpMDA.ManufacturerName = currentMDA.ManufacturerName;
                backedUpMDA.ModelName = currentMDA.ModelName;
                mfiModel.CurrentBluetoothSide = (audEar)currentMDA.Side;
            }

            currentDevice.SetBytesForMDA(backedUpMDA.Data);

        }

        public static void UpdateDevice(
            DORRAVEL.InfoPredict.Platform.Model haModel,
            Device currentDevice,
            SessionBackup sessionBackup,
            out IEnumerable<SerialisedAction> optimisedGlobalActions)
        {

            EulearUnMutablePropertiesFilter propertiesFilter =
                new EulearUnMutablePropertiesFilter(sessionBackup);

            // First throws if no key ends with the MDA module and data ids, so a backup without an
            // MDA record stops before anything is written.
            var mdaProperty = sessionBackup.EulearProperties
                    .First(arg => arg.Key.EndsWith($"{MdaPropertyItemIds.MdaModule}.{MdaPropertyItemIds.MdaData}"));

            // The value is a comma-separated list of byte values such as "1,2,255"; byte.Parse
            // throws on any entry that is not a number from 0 to 255.
            var backedMDA = Mda.FromBytes(mdaProperty.Value.Split(',').Select(byte.Parse).ToList());

            UpdateCurrentDeviceWithBackedMDA(haModel, currentDevice, backedMDA);

            foreach (KeyValuePair<string, string> item in propertiesFilter.FilteredProgramProperties.Concat(propertiesFilter.FilteredGlobalProperties))
            {
                if (currentDevice.Properties[item.Key].IsNull())
                {
                    // Don't stop the loading process because one property is missing

                    DORRAVELLogger.Log($"{item.Key} not found in target model {haModel}"
                        , LogLevel.Warn);

                    continue;
                }

                SerialisedPropertyItem.WriteValueToTarget(currentDevice.Properties[item.Key], item.Value);
            }

            foreach (KeyValuePair<string, string> item in propertiesFilter.TuneAlertProperties)
            {
                var prop = currentDevice.Properties[item.Key];

                if (prop.IsNull())
                {
                    DORRAVELLogger.Log($"{item.Key} not found in target model {haModel}"
                        , LogLevel.Warn);

                    continue;
                }

                // A CustomId that differs from the device's current one selects a tune level; that
                // level's defaults are written first, and the backed-up value itself is written
                // afterwards at the end of the loop body.
                if (item.Key.EndsWith("CustomId")
                    && !prop.ValueAsString().Equals(item.Value)
                    )
                {
                    if (decimal.TryParse(item.Value, out decimal customId))
                    {
                        int tuneToMatch = EulearDefaults.GetTuneLevelFromCustomId(customId);

                        foreach (KeyValuePair<string, string> propWithDefaults in EulearDefaults.GetDefaults(haModel).GetDefaultTunesAtLevel(tuneToMatch))
                        {
                            SerialisedPropertyItem.WriteValueToTarget(currentDevice.Properties[propWithDefaults.Key], propWithDefaults.Value);
                        }
                    }
                    else
                    {
                        string errorMessage = $"Tune Custom ID: {item.Key} value:{item.Value} could not be converted to decimal";
                        DORRAVELLogger.Log(errorMessage, LogLevel.Warn);
                        // Throwing here stops the restore part-way: writes already made in this
                        // call are not undone here, and optimisedGlobalActions is not assigned.
                        throw new MalformedBackupException(errorMessage);
                    }
                }

                SerialisedPropertyItem.WriteValueToTarget(prop, item.Value);
            }                        

            // Built from every tune and global property in the filter, including those skipped
            // because the device lacks them.
            optimisedGlobalActions = GlobalActionsRequired(propertiesFilter.TuneAlertProperties.Concat(propertiesFilter.FilteredGlobalProperties));
        }

        /// <summary>
        /// Lazy, so nothing is read until the result is enumerated. Each program's property is
        /// looked up by its zero-based index, while ProgramData receives the index plus one; e.g.
        /// index 0 reads property "0" and passes 1.
        /// </summary>
        public static IEnumerable<ProgramData> SetupPrograms(int fftBinCount, Device currentDevice, SessionBackup sessionBackup)
        {
            foreach (var prog in sessionBackup.Programs)
            {
                var prop = currentDevice.Properties[StandardPropertyItemIds.Programs][prog.Index.ToString()];

                var programToWrite = new ProgramData(prop, prog.Index + 1, fftBinCount)
                {
                    ProgramCode = prog.ProgramCode
                };

                yield return programToWrite;
            }
        }

        /// <summary>
        /// Maps each key to its write action, removes duplicates and keys that have no action, then
        /// appends the actions those require; the query is deferred and runs only when the result
        /// is enumerated.
        /// </summary>
        private static IEnumerable<SerialisedAction> GlobalActionsRequired(IEnumerable<KeyValuePair<string, string>> propertiesUpdated)
        {
            var result = propertiesUpdated
                .Select(property => SerialisedAction.GetWriteActionForIdentifier(property.Key))
                .Distinct()
                .Where(a => a != null);

            return result.Concat(SerialisedAction.GetRequiredSubsequentActions(result));
        }
    }
}
