/*
 * Receives MvvmCross trace output and builds one "tag:level:message" string from it. For Error
 * level, it also sends an exception to the crash reporter and shows the general error dialog, each
 * only if that service can be resolved. It then writes the message to the injected logger at the
 * matching log level.
 */
using DORRAVEL.IHearYou4.Core.Crashlytics;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.Logger;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System;

namespace DORRAVEL.IHearYou.Helpers
{
    public class LogErrorAndDebugTrace : IMvxTrace
    {
        private readonly ILogger Logger;

        public LogErrorAndDebugTrace(ILogger logger)
        {
            Logger = logger;
        }

        public void Trace(MvxTraceLevel level, string tag, Func<string> message)
        {
            // The message delegate is invoked on every call, whatever the level.
            var compiledMessage = tag + ":" + level + ":" + message();

            TraceAndReportError(level, compiledMessage);
        }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
            var compiledMessage = tag + ":" + level + ":" + message;

            TraceAndReportError(level, compiledMessage);
        }

        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            try
            {
                // The tag and level are formatted along with the message, so a brace in the tag
                // also counts as a placeholder.
                var compiledMessage = string.Format(tag + ":" + level + ":" + message, args);

                TraceAndReportError(level, compiledMessage);
            }
            catch (FormatException)
            {
                // A bad format, such as "{1}" with one argument, is traced again at Error level
                // with the raw message. That goes through the string overload, so it is reported
                // and shows the dialog too.
                Trace(MvxTraceLevel.Error, tag, string.Format("Exception during trace of {0}: {1}", level, message));
            }
        }

        private void TraceAndReportError(MvxTraceLevel level, string compiledMessage)
        {
            if(level == MvxTraceLevel.Error)
            {
                if(Mvx.TryResolve(out CoreCrashReporter crashlytics))
                {
                    crashlytics.ReportException(new Exception(compiledMessage));
                }
                if(Mvx.TryResolve(out IDialogPresenter dialogPresenter) && Mvx.TryResolve(out IStringResources strings))
                {
                    dialogPresenter.ShowDialog(strings.ErrorGeneral);
                }
            }

            Logger.Log(compiledMessage, LevelFromMvxTrace(level));
        }

        private LogLevel LevelFromMvxTrace(MvxTraceLevel mvxLogLevel)
        {
            switch (mvxLogLevel)
            {
                case MvxTraceLevel.Diagnostic:
                    return LogLevel.Debug;
                case MvxTraceLevel.Warning:
                    return LogLevel.Warn;
                case MvxTraceLevel.Error:
                    return LogLevel.Error;
                // Any other level, including Info, logs as Info.
                default:
                    return LogLevel.Info;
            }
        }
    }
}
