/*
 * Holds a generic state that a derived model previews on a hearing aid, and forwards the aid's
 * status changes. PreviewState hands six steps to the task doer: start timing, mark the ear
 * BusyRAM, swap in the new state and call Preview, mark the ear NotBusy, run completion, and stop
 * timing. Derived models supply Preview and must call base.ViewIsHiding to detach from the aid.
 */
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou4.Core.ViewModels;
using DORRAVEL.IHearYou4.Core.Enums;
using System;


namespace DORRAVEL.IHearYou4.Core.Models
{
    public abstract class BaseModel<TState> : IViewVisibility
    {
        ITaskDoer taskDoer;
        protected readonly HearingAid Aid;

        public event EventHandler ConnectionStatusChanged;


        protected BaseModel(HearingAid aid, ITaskDoer taskDoer, TState initialState)
        {
            this.taskDoer = taskDoer;
            Aid = aid;

            Aid.StatusChanged += this.RaiseOnHearingAidStatusChanged;
            PreviewedState = initialState;
        }

        /// <summary>
        /// Setting this directly skips Preview and PreviewedStateChanged; PreviewState is the path
        /// that reaches the aid.
        /// </summary>
        public TState PreviewedState { get; set; }

        public event EventHandler PreviewedStateChanged;
        public event EventHandler PreviewCompleted;


        public ModelState ModelState { get; private set; }


        public virtual void PreviewState(TState newState)
        {
            var timer = TimedEvent.GetTimer(AnalyticTimedCategory.Previewed);

            taskDoer.DoTasks(() =>
                {
                    timer.StartTracking();
                },
                 () =>
                {
                    UpdateHearingAidState(BusyState.BusyRAM);
                },
                () =>
                {
                    this.ModelState = ModelState.Previewing;
                    // The old state is read just before the swap, so Preview receives both states
                    // and can act on the difference.
                    TState old = PreviewedState;
                    PreviewedState = newState;
                    PreviewedStateChanged?.Invoke(this, EventArgs.Empty);
                    Preview(old, newState);
                },
                () =>
                {
                    UpdateHearingAidState(BusyState.NotBusy);
                },
                () =>
                {
                    OnPreviewCompleted();
                }, () =>
                {
                    timer.EndTrack();
                });
        }

        protected abstract void Preview(TState oldState, TState newState);

        protected virtual void OnPreviewCompleted()
        {
            // This is the only place where ModelState returns to Ready after Previewing.
            this.ModelState = ModelState.Ready;

            PreviewCompleted?.Invoke(this, EventArgs.Empty);
        }

        public virtual void UpdateHearingAidState(BusyState state)
        {
            // Busy state is stored per ear on the parent.
            Aid.Parent.Busy[Aid.Ear] = state;
            Aid.Parent.RaiseBusyChanged();
        }


        public void ToggleHearingAidMute()
        {
            taskDoer.DoTasks(() =>
            {
                // Any status other than Active leads to Activate.
                if (Aid.HearingAidStatus == HAStatus.Active)
                {
                    Aid.Mute();
                }
                else
                {
                    Aid.Activate();
                }
            });
        }

        private void RaiseOnHearingAidStatusChanged(object sender, EventArgs e)
            => ConnectionStatusChanged?.Invoke(this, e);

        public virtual void ViewIsHiding()
        {
            Aid.StatusChanged -= this.RaiseOnHearingAidStatusChanged;
        }
    }
}
