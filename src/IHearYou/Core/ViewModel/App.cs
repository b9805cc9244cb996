/*
 * Sets up the MvvmCross app: error reporting, service registration, the start screen and
 * background task handling. The constructor registers one error object under both IErrorReporter
 * and IErrorSource, so errors reported through one reach subscribers of the other. Initialize
 * registers every creatable type whose name ends in "Service" as a lazy singleton, then sets up
 * analytics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.IoC;

using D = System.Diagnostics.Debug;
using DORRAVEL.IHearYou.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou.Core.Models;
using DORRAVEL.IHearYou4.Core.Crashlytics;
using DORRAVEL.IHearYou4.Core.Helpers;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class App : MvxApplication
    {
        public App ()
        {
            var errorApplicationObject = new ErrorApplicationObject ();
            Mvx.RegisterSingleton<IErrorReporter> (errorApplicationObject);
			Mvx.RegisterSingleton<IErrorSource>(errorApplicationObject);
        }

        public override void Initialize ()
        {
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            RegisterAppStart(new DORRAVELAppStart());

            Mvx.RegisterSingleton(new ViewModelStore());

            // Exceptions from background tasks that count as handled disconnects are dropped.
            // Others go to the crash reporter only if one is registered.
            Mvx.RegisterSingleton<ITaskDoer>(new ContinuationTaskDoer((exception) =>
            {
                if (DorravelHearingAidViewModel.DidHandleDisconnect(exception))
                    return;
                if (Mvx.TryResolve(out CoreCrashReporter crashReporter))
                    crashReporter.ReportException(exception);
            }));

            AnalyticTracker.LoadAnalytics();
            AnalyticTracker.PostLaunchAnalytics();
        }

		/// <summary>
		/// Hands platform image streams, keyed by name, to the chart controller.
		/// </summary>
		public void RegisterPlatformHandles(IDictionary<string, Func<Stream>> resourceCollection)
		{
			ChartController.SetImageResources(resourceCollection);
		}
    }
}
