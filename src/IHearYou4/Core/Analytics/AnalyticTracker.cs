/*
 * Sends analytics hits to Google Analytics through the plugin's shared tracker and writes a debug
 * log line for each. LoadAnalytics sets the tracker's configuration and then initialises it;
 * PostLaunchAnalytics reports four launch flags. Views, timings and events first re-apply the
 * stored custom dimensions, currently the connected model names set by SetModelMetric and dropped
 * when a session ends. Caller file, member and line come from caller-info attributes, so log lines
 * point at the calling code.
 */
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.InfoPredict.Platform;
using Plugin.GoogleAnalytics;
using Plugin.GoogleAnalytics.Abstractions;
using System.Runtime.CompilerServices;
using MvvmCross.Platform;
using System;
using DORRAVEL.IHearYou4.Core.Helpers;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Logger;

namespace DORRAVEL.IHearYou4.Core.Analytics
{
    /// <summary>
    /// Static facade over the Google Analytics plugin: every send logs through DORRAVELLogger
    /// first, with the caller's file, member and line, then forwards to the shared tracker.
    /// </summary>
    public static class AnalyticTracker
    {
        /// <summary>
        /// Used only when the runtime is Production; Development sets no tracking ID.
        /// </summary>
        private const string GoogleAnalyticsTrackingID = "UA-XXXXXXXX-X";

        internal static void LoadAnalytics()
        {
            // With no runtime environment registered, the tracking ID is left as it was; an
            // environment other than the two handled throws InvalidOperationException.
            if (Mvx.TryResolve<IHYRuntimeEnvironment>(out var runtime))
            {
                string trackingId;
                switch (runtime.CurrentRuntimeEnvironment)
                {
                    case RuntimeEnvironment.Production:
                        trackingId = GoogleAnalyticsTrackingID;
                        break;
                    case RuntimeEnvironment.Development:
                        // Don't submit anything for dev runtime
                        trackingId = null;
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                GoogleAnalytics.Current.Config.TrackingId = trackingId;
            }

            // AppId joins the name with the platform, e.g. Platform "Android" gives
            // "IHearYouAndroid"; without metadata it is left unchanged.
            if (Mvx.TryResolve(out ApplicationMetadata applicationMetaData))
            {
                GoogleAnalytics.Current.Config.AppId = $"IHearYou{applicationMetaData.Platform}";
            }

            GoogleAnalytics.Current.Config.AppName = "IHearYou";        // No reason to specify different names for platforms as the AppId is different.

            GoogleAnalytics.Current.Config.UseSecure = true;

            GoogleAnalytics.Current.Config.ReportUncaughtExceptions = true;
            // Initialised only after every setting above is applied, so the tracker starts with
            // these values.
            GoogleAnalytics.Current.InitTracker();
        }

        /// <summary>
        /// Each service is optional: a missing settings service or comms adapter just skips its two
        /// events. Labels are the booleans as text, True or False.
        /// </summary>
        internal static void PostLaunchAnalytics()
        {
            if (Mvx.TryResolve<IIHearYouSettings>(out var settings))
            {
                // These calls pass no caller info, so their log lines show PostLaunchAnalytics as
                // the member.
                SendEvent(AnalyticEventCategory.Launch, AnalyticLaunchActions.IsTechModeEnabled.ToString(), settings.IsTechMode);
                // Comparing with true reports False for anything other than true, null included if
                // the property is nullable.
                SendEvent(AnalyticEventCategory.Launch, AnalyticLaunchActions.IsOnlineBackUpEnabled.ToString(), settings.IsOnlineBackupEnabled == true);
            }

            if (Mvx.TryResolve<Comms.Managed.ICommsAdapter>(out var adapter))
            {
                // True when the adapter lists at least one available device.
                SendEvent(AnalyticEventCategory.Launch, AnalyticLaunchActions.IncusReadyToUse.ToString(), adapter.AvailableDevices.Any());
                SendEvent(AnalyticEventCategory.Launch, AnalyticLaunchActions.BluetoothEnabled.ToString(), adapter.IsAvailable);
            }
        }

        public static void TrackViewPresented(AnalyticScreenNames screenName,
              [CallerFilePath]string file = "",
              [CallerMemberName]string member = "",
              [CallerLineNumber]int line = 0)
        {
            // Dimensions are re-applied first so the view hit carries the current model names.
            TrySetCustomDimensions();
            DORRAVELLogger.Log($"ScreenName:{screenName}", LogLevel.Debug, file, member, line);
            GoogleAnalytics.Current.Tracker.SendView(screenName.ToString());
        }

        /// <summary>
        /// Takes caller info as plain parameters because TimedEvent forwards the info it captured;
        /// the timing label is always empty.
        /// </summary>
        internal static void SendTiming(TimeSpan time, string category, string variable, string file, string member, int line)
        {
            TrySetCustomDimensions();
            DORRAVELLogger.Log($"Category:{category} Time:{time} Variable:{variable}", LogLevel.Debug, file, member, line);

            GoogleAnalytics.Current.Tracker.SendTiming(time, category, variable, string.Empty);
        }

        /// <summary>
        ///     A session in Google Analytics is a group of user interactions with automated data collectors that take place within a given time frame.
        /// </summary>
        public static void EndAnalyticSession(
           [CallerFilePath]string file = "",
           [CallerMemberName]string member = "",
           [CallerLineNumber]int line = 0)
        {
            // Dropping the model dimension here means later hits stop re-applying it until
            // SetModelMetric runs again.
            UnSetModelMetric();
            DORRAVELLogger.Log("End Session", LogLevel.Debug, file, member, line);
            GoogleAnalytics.Current.Tracker.SetEndSession(true);
        }

        /// <summary>
        ///     A session in Google Analytics is a group of user interactions with automated data collectors that take place within a given time frame.
        /// </summary>
        public static void StartAnalyticSession(
           [CallerFilePath]string file = "",
           [CallerMemberName]string member = "",
           [CallerLineNumber]int line = 0)
        {
            DORRAVELLogger.Log("Start Session", LogLevel.Debug, file, member, line);
            GoogleAnalytics.Current.Tracker.SetStartSession(true);
        }

        /// <summary>
        /// Sends with an empty label.
        /// </summary>
        public static void SendEvent(AnalyticEventCategory category, string action,
            [CallerFilePath]string file = "",
            [CallerMemberName]string member = "",
            [CallerLineNumber]int line = 0)
        {
            SendAnalyticEvent(category.ToString(), action, string.Empty, file, member, line);
        }

        public static void SendEvent(AnalyticEventCategory category, string action, string label,
            [CallerFilePath]string file = "",
            [CallerMemberName]string member = "",
            [CallerLineNumber]int line = 0
            )
        {
            SendAnalyticEvent(category.ToString(), action, label, file, member, line);
        }

        /// <summary>
        /// The label is the flag's text, True or False.
        /// </summary>
        public static void SendEvent(AnalyticEventCategory category, string action, bool isEnabled,
            [CallerFilePath]string file = "",
            [CallerMemberName]string member = "",
            [CallerLineNumber]int line = 0
            )
        {
            SendAnalyticEvent(category.ToString(), action, isEnabled.ToString(), file, member, line);
        }

        public static void SendEvent(AnalyticEventCategory category, string action, audEar? ear,
            [CallerFilePath]string file = "",
            [CallerMemberName]string member = "",
            [CallerLineNumber]int line = 0
            )
        {
            // A null ear gives an empty label, otherwise Left or Right.
            SendAnalyticEvent(category.ToString(), action, ear.HasValue ? ear.ToString() : string.Empty, file, member, line);
        }

        public static void SendEvent(AnalyticEventCategory category, string action, IEnumerable<audEar> earsSelected,
            [CallerFilePath]string file = "",
            [CallerMemberName]string member = "",
            [CallerLineNumber]int line = 0
            )
        {
            // Ears are joined with underscores, e.g. Left then Right gives "Left_Right"; an empty
            // sequence gives an empty label.
            SendAnalyticEvent(category.ToString(), action, string.Join("_", earsSelected), file, member, line);
        }

        /// <summary>
        /// The only overload that also sends a numeric value.
        /// </summary>
        public static void SendEvent(AnalyticEventCategory category, string action, string label, int value,
            [CallerFilePath]string file = "",
            [CallerMemberName]string member = "",
            [CallerLineNumber]int line = 0)
        {
            SendAnalyticEvent(category.ToString(), action, label, value, file, member, line);
        }

        /// <summary>
        /// Value-carrying path: re-apply dimensions, log, then send.
        /// </summary>
        private static void SendAnalyticEvent(string category, string action, string label, int value, string file, string member, int line)
        {
            TrySetCustomDimensions();
            DORRAVELLogger.Log($"Category:{category} Action:{action} label:{label} value:{value}", LogLevel.Debug, file, member, line);

            GoogleAnalytics.Current.Tracker.SendEvent(category, action: action, label: label, value: value);
        }

        private static void SendAnalyticEvent(string category, string action, string label, string file, string member, int line)
        {
            TrySetCustomDimensions();
            DORRAVELLogger.Log($"Category:{category} Action:{action} label:{label}", LogLevel.Debug, file, member, line);

            GoogleAnalytics.Current.Tracker.SendEvent(category, action: action, label: label);
        }

        private static void TrySetCustomDimensions()
        {
            // Sets every stored dimension again on each view, timing and event hit, so this
            // dictionary decides what those hits carry; exceptions and session markers skip it.
            foreach (var dimension in customDimension)
                GoogleAnalytics.Current.Tracker.SetCustomDimension(dimension.Key, dimension.Value);
        }

        /// <summary>
        /// Slot 1 holds the connected model names.
        /// </summary>
        private static readonly int ModelNameCustomDimensionIndex = 1;
        /// <summary>
        /// Maps dimension index to value and is shared by every send.
        /// </summary>
        private static Dictionary<int, string> customDimension = new Dictionary<int, string>();

        public static void SetModelMetric(IEnumerable<Model> connectedModels)
        {
            // Model DebugNames joined by underscores, e.g. "A" and "B" give "A_B"; an empty list
            // stores an empty string rather than removing the dimension. Each call replaces the
            // previous value.
            var models = String.Join("_", connectedModels.Select(arg => arg.DebugName));
            customDimension[ModelNameCustomDimensionIndex] = models;
        }

        private static void UnSetModelMetric()
        {
            if (customDimension.ContainsKey(ModelNameCustomDimensionIndex))
                customDimension.Remove(ModelNameCustomDimensionIndex);
        }

        /// <summary>
        /// Names become event actions through ToString, so renaming a member changes what is
        /// reported.
        /// </summary>
        private enum AnalyticLaunchActions
        {
            IsTechModeEnabled,
            IsOnlineBackUpEnabled,
            IncusReadyToUse,
            BluetoothEnabled,
        }

        /// <summary>
        /// Exceptions are sent without re-applying custom dimensions; isFatal picks the log level,
        /// Error when true and Warn otherwise.
        /// </summary>
        public static void TrackRaisedException(string description,
            bool isFatal,
            [CallerFilePath]string file = "",
            [CallerMemberName]string member = "",
            [CallerLineNumber]int line = 0)
        {
            DORRAVELLogger.Log(description, isFatal ? LogLevel.Error : LogLevel.Warn, file, member, line);
            GoogleAnalytics.Current.Tracker.SendException(description: description, isFatal: isFatal);
        }

        public static void TrackRaisedException(Exception exception,
            bool isFatal,
            [CallerFilePath]string file = "",
            [CallerMemberName]string member = "",
            [CallerLineNumber]int line = 0)
        {
            // Only the message is logged, while the whole exception object goes to the tracker.
            DORRAVELLogger.Log(exception.Message, isFatal ? LogLevel.Error : LogLevel.Warn, file, member, line);
            GoogleAnalytics.Current.Tracker.SendException(exception, isFatal);
        }
    }
}
