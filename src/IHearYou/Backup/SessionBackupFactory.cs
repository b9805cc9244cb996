/*
 * Captures a hearing aid's state for a session backup. It decodes the MDA bytes to get the side
 * and serial, and asks ProgramCodesLookup which program slots the model supports. It keeps the
 * supported slots that are enabled on the device, each with its program code. Every flattened
 * property is turned into an id and a text value.
 */
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.InfoPredict.Platform;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;

namespace DORRAVEL.IHearYou.Backup
{
    public static class SessionBackupFactory
    {
        /// <summary>
        /// Copies the aid's current state, so later changes to the device do not reach the backup.
        /// </summary>
        public static SessionBackup GetSessionBackup(Model model, Device device, SessionInfo info, ApplicationMetadata metadata)
        {
            var mda = Mda.FromBytes(device.Properties[MdaPropertyItemIds.MdaModule][MdaPropertyItemIds.MdaData].AsBytes().Values.ToList());
            var programCodes = new ProgramCodesLookup(model, mda);
            // Each slot's enabled flag is read at the id Programs.{slot index}.ProgramEnabled, and
            // a slot that fails this test gets no SessionBackupProgram.
            var programs = programCodes.ProgramSlotsSupported
                .Where(slot => device.Properties[$"{StandardPropertyItemIds.Programs}.{slot.Index}.{StandardPropertyItemIds.ProgramEnabled}"].AsBoolOrFalseIfNull())
                .Select(slot => new SessionBackupProgram(slot.Index, programCodes[slot]))
                .ToList();
            var properties = device.Properties.Flatten()
                .Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ValueAsString()))
                .ToList();
            return new SessionBackup(info, (audEar)mda.Side, model.MarketingModel, mda.Serial, properties, programs);
        }
    }
}
