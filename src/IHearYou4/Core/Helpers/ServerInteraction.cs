/*
 * Builds a JSON fitting record for one hearing aid and posts it to the control server's fitting
 * endpoint. HearingAidServerBackUpData gathers aid identity, session details, hearing data,
 * per-program profile data and global properties into a FittingPostModel, and serialises it with
 * Newtonsoft.Json at construction. PerformBackUp sends that JSON on a new HttpClient with the
 * proxy turned off. Every exception, from building the data to a non-success status, goes to a
 * resolved CoreCrashReporter and is not rethrown, so callers cannot tell whether the backup
 * succeeded.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou4.Core.Crashlytics;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.Models.Fitting;
using MvvmCross.Platform;
using Newtonsoft.Json;
using HearingAid = DORRAVEL.Models.Fitting.Server.HearingAid;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    internal class HearingAidServerBackUpData
    {
        /// <summary>
        /// The JSON is produced once in the constructor; the object keeps no other state.
        /// </summary>
        internal readonly string JsonData;

        internal HearingAidServerBackUpData(SessionTypeID sessionTypeId,
                                            IHearYou.Core.DataModel.HearingAid hearingAid,
                                            bool isTechMode,
                                            ApplicationMetadata metadata)
        {
            var fitting = new FittingPostModel
            {
                hearingAid = HearingAidModel(hearingAid),
                session = Session(hearingAid, sessionTypeId, isTechMode, metadata),
                hearingData = HearingAidDataSet(hearingAid),
                profileData = ProfileData(hearingAid),
                GlobalData = GlobalDataSerialised(hearingAid)
            };

            JsonData = JsonConvert.SerializeObject(fitting);
        }


        private GlobalDataPoints GlobalDataSerialised(IHearYou.Core.DataModel.HearingAid hearingAid)
        {
            return new GlobalDataPoints(SessionXML.SerialiseGlobalProperties(hearingAid.EulearDevice));
        }

        private System.Collections.Generic.IEnumerable<ProfileDataset> ProfileData(IHearYou.Core.DataModel.HearingAid hearingAid)
        {
            // First throws when there are no programs, and that exception reaches the catch in
            // PerformBackUp. The null check only covers a null first value.
            ProgramData firstProgram = hearingAid.AllPrograms.Values.First();
            if (firstProgram != null)
            {
                // The amplifier model comes from the first dictionary value and is reused for
                // every program. The programs themselves are ordered by ProgramNumber.
                var amplifierModel = new SessionXML(firstProgram.AmplifierModuleName);
                return
                    hearingAid.AllPrograms.Values.OrderBy(p => p.ProgramNumber)
                        .Select(p => p.AsProfileDataset(amplifierModel))
                        .ToList();
            }

            return Enumerable.Empty<ProfileDataset>();
        }

        private Session Session(IHearYou.Core.DataModel.HearingAid ha, SessionTypeID sessionType, bool isTechMode, ApplicationMetadata metadata)
        {
            return new Session
            {
                AppVersion = metadata.ApplicationVersion.ToString(),
                IsDIY = !isTechMode,
                OperatingSystem = metadata.OSDescription,
                PersonFullname = ha.ClientName,
                SessionType = sessionType,
                EepromVersion = ha.PlatformModel.FirmwareVersion.ToString()
            };
        }

        private HearingAid HearingAidModel(IHearYou.Core.DataModel.HearingAid ha)
        {
            return new HearingAid
            {
                Serial = ha.Serial,
                ModelNumber = (int)ha.PlatformModel.MarketingModel,
                LoggingActivations = ha.LoggingActivations,
                LoggingMinutesTotal = ha.LoggingMinutesTotal
            };
        }

        private HearingDataset HearingAidDataSet(IHearYou.Core.DataModel.HearingAid hearingAid)
        {
            var dataPoints = DataPoints(hearingAid);
            return new HearingDataset
            {
                Ear = hearingAid.Ear,
                HearingDataItems = dataPoints
            };
        }

        private System.Collections.Generic.IEnumerable<HearingDataPoint> DataPoints(IHearYou.Core.DataModel.HearingAid hearingAid)
        {
            // ToArray fixes the data points before serialisation, so later changes to the
            // dictionaries don't reach the JSON.
            return SessionXML.SerialiseHearingData(hearingAid.HtlDictionary,
                                                   hearingAid.BclDictionary,
                                                   hearingAid.IclDictionary,
                                                   hearingAid.SPT).ToArray();
        }
    }

    public static class ServerInteraction
    {
        private const string ControlDORRAVELBaseAddress = @"https://control.example/api/";

        /// <summary>
        /// The control server's api root that backups are posted to; the platform may point it at another server
        /// (e.g. one on this machine) at start. The constant above is the default.
        /// </summary>
        public static Uri ControlServerBaseAddress { get; set; } = new Uri(ControlDORRAVELBaseAddress);

        public static async Task PerformBackUp(SessionTypeID sessionType,
                                               IHearYou.Core.DataModel.HearingAid hearingAid,
                                               bool isTechMode,
                                               ApplicationMetadata metadata)
        {
            try
            {
                var dataToBackUp = new HearingAidServerBackUpData(sessionType, hearingAid, isTechMode, metadata);
                var client = new System.Net.Http.HttpClient(
                    new System.Net.Http.HttpClientHandler {UseProxy = false})
                    {
                        // The relative path "fitting" is resolved against this base. For example,
                        // a base ending in "api/" yields ".../api/fitting"; without the trailing
                        // slash, standard URI resolution would replace the last segment instead.
                        BaseAddress = ControlServerBaseAddress
                    };
                var content = new System.Net.Http.StringContent(
                    dataToBackUp.JsonData,
                    Encoding.UTF8,
                    "application/json");
                var response = await client.PostAsync("fitting", content);
                // A non-success status throws HttpRequestException, which is handled in the catch
                // below.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception exception)
            {
                // If no reporter is registered, TryResolve leaves it null and the exception is
                // dropped without a trace.
                Mvx.TryResolve(out CoreCrashReporter crashReporter);
                crashReporter?.ReportException(exception);
            }
        }
    }
}
