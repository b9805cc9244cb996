/*
 * Defines the base for platform crash reporting. A subclass decides how errors are sent and how
 * the crash and analytics switches are stored, and this class gathers the context that goes with
 * each report. The constructor checks its four dependencies and then subscribes to unobserved task
 * exceptions, so a faulted task whose exception nobody observes ends up in ReportException. Each
 * report pairs the exception with a general-info block followed by the logger's latest data,
 * requested with a count of 500.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.Logger;

namespace DORRAVEL.IHearYou4.Core.Crashlytics
{
    public abstract class CoreCrashReporter
    {
        public abstract Task<bool> IsCrashEnabled { get; }
        public abstract Task<bool> IsAppCenterAnalyticsEnabled { get; }

        /// <summary>
        /// This is the only abstract member the base calls itself. It receives the exception and
        /// the text built by GetLoggedData.
        /// </summary>
        protected abstract void ReportError(Exception exception, string logs);

        // These slightly weird constructions tell Visual Studio that a method permits asynch calls but does not
        // necessarily do work in the background: https://stackoverflow.com/a/27116578
        public abstract Task EnableCrashes(bool enabled);

        public abstract Task EnableAppCenterAnalytics(bool enabled);

        public CoreCrashReporter(ILogger logger, HearingAidSet currentAids, ApplicationMetadata currentAppMetadata, IIHearYouSettings settings)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            CurrentAids = currentAids ?? throw new ArgumentNullException(nameof(currentAids));
            CurrentAppMetadata = currentAppMetadata ?? throw new ArgumentNullException(nameof(currentAppMetadata));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));

            // TaskScheduler.UnobservedTaskException is static, so each constructed instance adds
            // its own subscription, and the static event keeps that instance reachable.
            RegisterUnobservedCrashHandlers();
        }

        private ILogger Logger { get; }
        private HearingAidSet CurrentAids { get; }
        private ApplicationMetadata CurrentAppMetadata { get; }
        private IIHearYouSettings Settings { get; }

        private void RegisterUnobservedCrashHandlers()
        {
            TaskScheduler.UnobservedTaskException += (sender, e) => 
            {
                ReportException(e.Exception);
            };
        }
        public void ReportException(Exception exception)
        {
            ReportError(exception, GetLoggedData());
        }

        /// <summary>
        /// A failure while building general info is swallowed so the log data still gets reported;
        /// in that case the result starts with just the newline.
        /// </summary>
        protected string GetLoggedData()
        {
            string generalInfo = string.Empty;
            try
            {
                generalInfo = GetGeneralInfo();
            }
            catch (Exception)
            {
                // No general info available. Not critical.
            }

            return $"{generalInfo}\n{Logger.GetLatestLoggedData(500)}";
        }

        private string GetGeneralInfo()
        {
            var builder = new StringBuilder();
            builder.AppendLine("----------General Info------------");
            //Only interested in crash breakdown by model for tech mode, Consumer mode is not effected
            if (Settings.IsTechMode && !string.IsNullOrEmpty(CurrentAppMetadata.DeviceName))
            {
                builder.AppendLine("Computer name: " + CurrentAppMetadata.DeviceName);
            }
            // With no connected aids a placeholder line is written instead. An aid whose
            // PlatformModel is null contributes an empty entry to the Models list, because
            // string.Join treats null as empty.
            if (CurrentAids.ConnectedHearingAids.Any())
            {
                builder.AppendLine("Serials: " + string.Join(", ", CurrentAids.ConnectedHearingAids.Select(ha => ha.Serial)));
                builder.AppendLine("Models: " + string.Join(", ", CurrentAids.ConnectedHearingAids.Select(ha => ha.PlatformModel?.DebugName)));
            }
            else
            {
                builder.AppendLine("No hearing aid information available");
            }
            builder.AppendLine("----------------------");
            return builder.ToString();
        }
    }
}
