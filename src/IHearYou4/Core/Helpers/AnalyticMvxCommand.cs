/*
 * Provides MvvmCross commands that send a UserInterface analytics event through AnalyticTracker
 * and then run the wrapped action. The overloads differ only in whether the action name and the
 * ear or ears are fixed values or delegates. Delegates are called on every execution, so the event
 * reflects the state at that moment. The event is sent before execute, so it is recorded even if
 * the action then throws.
 */
using System;
using System.Collections.Generic;
using DORRAVEL.IHearYou4.Core.Analytics;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public class AnalyticMvxCommand<T> : MvxCommand<T>
    {
        /// <summary>
        /// The lambda passed to base cannot touch instance members inside a constructor
        /// initializer, which is why every RaiseAnalyticEvent helper is static.
        /// </summary>
        public AnalyticMvxCommand(Action<T> execute, Func<T, bool> canExecute, Func<string> analyticAction, Func<IEnumerable<audEar>> selectedEars) :base(
            arg => {
                RaiseAnalyticEvent(analyticAction(), selectedEars());
                execute(arg);
            }, canExecute)
        { }

        public AnalyticMvxCommand(Action<T> execute, Func<T, bool> canExecute, Func<string> analyticAction, Func<audEar?> selectedEar) :base(
            arg => {
                RaiseAnalyticEvent(analyticAction(), selectedEar());
                execute(arg);
            }, canExecute)
        { }

        /// <summary>
        /// With no canExecute supplied, the base command's default applies.
        /// </summary>
        public AnalyticMvxCommand(Action<T> execute, string analyticAction) : base(
            arg => {
                RaiseAnalyticEvent(analyticAction);
                execute(arg);
            })
        { }

        private static void RaiseAnalyticEvent(string action, IEnumerable<audEar> ears)
        {
            AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, action, ears);
        }
        private static void RaiseAnalyticEvent(string action, audEar? ear)
        {
            AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, action, ear);
        }
        private static void RaiseAnalyticEvent(string action)
        {
            AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, action);
        }
    }

    /// <summary>
    /// Non-generic counterpart for parameterless actions. It adds overloads for a fixed ear and for
    /// a name supplied as a delegate.
    /// </summary>
    public class AnalyticMvxCommand : MvxCommand
    {

        public AnalyticMvxCommand(Action execute, string analyticAction) : base(
            () => {
                RaiseAnalyticEvent(analyticAction);
                execute();
            })
        { }
        public AnalyticMvxCommand(Action execute, Func<string> analyticAction) : base(
                () => {
                    RaiseAnalyticEvent(analyticAction());
                    execute();
                })
        {
        }

        public AnalyticMvxCommand(Action execute, Func<string> analyticAction, Func<audEar?> selectedEar) : base(
            () => {
                RaiseAnalyticEvent(analyticAction(), selectedEar());
                execute();
            })
        { }

        /// <summary>
        /// The ear here is captured once at construction, unlike the delegate overloads that ask
        /// for it on each run.
        /// </summary>
        public AnalyticMvxCommand(Action execute, Func<bool> canExecute, string analyticAction, audEar selectedEar) : base(
            () => {
                RaiseAnalyticEvent(analyticAction, selectedEar);
                execute();
            }, canExecute)
        { }

        public AnalyticMvxCommand(Action execute, Func<bool> canExecute, Func<string> analyticAction, Func<audEar?> selectedEar) : base(
            () => {
                RaiseAnalyticEvent(analyticAction(), selectedEar());
                execute();
            }, canExecute)
        { }

        public AnalyticMvxCommand(Action execute, Func<bool> canExecute, Func<string> analyticAction, Func<IEnumerable<audEar>> selectedEars) : base(
            () => {
                RaiseAnalyticEvent(analyticAction(), selectedEars());
                execute();
            }, canExecute)
        { }

        public AnalyticMvxCommand(Action execute, Func<bool> canExecute, string analyticAction) : base(
                () => {
                    RaiseAnalyticEvent(analyticAction);
                    execute();
                }, canExecute)
        { }

        public AnalyticMvxCommand(Action execute, Func<bool> canExecute, Func<string> analyticAction) : base(
                () => {
                    RaiseAnalyticEvent(analyticAction());
                    execute();
                }, canExecute)
        { }

        private static void RaiseAnalyticEvent(string action)
        {
            AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, action);
        }

        private static void RaiseAnalyticEvent(string action, audEar ear)
        {
            AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, action, ear);
        }

        private static void RaiseAnalyticEvent(string action, audEar? ear)
        {
            AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, action, ear);
        }

        private static void RaiseAnalyticEvent(string action, IEnumerable<audEar> ears)
        {
            AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, action, ears);
        }
    }
}
