/*
 * Drives the balance loudness screen. It keeps one BalanceLoudnessModel per connected ear, exposes
 * the selected ear's per-frequency levels (ICLs, 500 to 4000 Hz) as slider properties, previews
 * them as chimes, and writes them to the hearing aid with a newly predicted fitting.
 * StartImplementation builds the models and selects an ear; setting Ear copies that model's
 * previewed levels into ICLs, which the Insitu properties and the nested
 * RelativeIclDictionaryViewModel read and write. Screen actions are reported through
 * OnActionPerformed to the StimulateTutorialViewModel created in the constructor. BindEvents and
 * UnBindEvents attach and detach the model and busy-state handlers.
 */
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.AdditionalPlatformsInterfaces;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Background;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Extensions;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Models;
using DORRAVEL.Logger;
using DORRAVEL.Models.Fitting;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using OxyPlot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class StimulateViewModel : DorravelHearingAidViewModel, IViewVisibility
    {
        override public AnalyticScreenNames ScreenName => AnalyticScreenNames.BalanceLoudnessScreen;

        /// <summary>
        /// Empty until StartImplementation, so lookups and binding loops find no models before
        /// then; afterwards it holds one model per connected side.
        /// </summary>
        private IReadOnlyDictionary<audEar, BalanceLoudnessModel> BalanceLoudnessModels
            = new Dictionary<audEar, BalanceLoudnessModel>();
        
        /// <summary>
        /// Delegate field raised for PlayClicked, SlidersDoneListening, ToggleEar, SaveSliders and
        /// SaveDone; the tutorial view model subscribes to it.
        /// </summary>
        internal EventHandler<ActionPerformedEventArgs<BalanceLoudnessScreenAction>> OnActionPerformed;
                
        public StimulateViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources) : base(data, taskDoer, dialogPresenter, stringResources)
        {
            this.LazyRelativeIcls = new Lazy<RelativeIclDictionaryViewModel>(() => new RelativeIclDictionaryViewModel(this));
            // The tutorial first sees the set's connected sides; StartImplementation later hands
            // it the model keys.
            this.TutorialViewModel = new StimulateTutorialViewModel(this, _hearingAidSet.ConnectedSides);
        }

        public bool HASetCanChime
        {
            get
            {
                // True only when an ear is selected and none of the connected aids has Active
                // status.
                return Ear == null ? false : !_hearingAidSet.ConnectedHearingAids.Any(arg => arg.HearingAidStatus == HAStatus.Active);
            }
        }

        /// <summary>
        /// Closed fit (power aid) levels span 70 to 120 dB and open fit levels span 60 to 110 dB.
        /// </summary>
        public const float MaximumClosedFitStimulusLevel_dB = 120;
        public const float MaximumOpenFitStimulusLevel_dB = 110;
        public const float MinimumClosedFitStimulusLevel_dB = 70;
        public const float MinimumOpenFitStimulusLevel_dB = 60;

        /// <summary>
        /// Levels of the selected ear keyed by frequency in Hz. Null until an ear that has a model
        /// is selected, and replaced by a fresh copy on each such selection.
        /// </summary>
        private IDictionary<int, int> ICLs;
        /// <summary>
        /// Fallback used while ICLs is null. It covers exactly the six slider frequencies at 70
        /// each, and slider writes made before an ear is loaded land here.
        /// </summary>
        private IDictionary<int, int> dummyICLs = new Dictionary<int, int>
        {
            [500] = 70,
            [1000] = 70,
            [1500] = 70,
            [2000] = 70,
            [3000] = 70,
            [4000] = 70
        };

        /// <summary>
        /// Override the function to read the bundle parameters
        /// </summary>

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
            // Applies a tutorial state passed in the navigation bundle.
            SetupTutorialViewModelFromBundle(parameters);
        }

        /// <summary>
        /// Called when the viewmodel is reloaded from cold start
        /// </summary>
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            SetupTutorialViewModelFromBundle(state);
        }

        private void SetupTutorialViewModelFromBundle(IMvxBundle parameters)
        {
            string state;
            // The state is restored only when some side is connected, the bundle exists, and the
            // bundle carries a value under the key BalanceLoudnessTutorialState; a value that
            // doesn't parse as that enum is ignored.
            if (_hearingAidSet.ConnectedSides.Any() && parameters != null && parameters.Data.TryGetValue(nameof(BalanceLoudnessTutorialState), out state))
            {
                if (Enum.TryParse(state, out BalanceLoudnessTutorialState tutorialState))
                {
                    // Goes through the tutorial's setter, so the restored state is logged and
                    // bound views update.
                    this.TutorialViewModel.CurrentTutorialState = tutorialState;
                }
            }
        }

        public override HAStatus? PreferredStatus => HAStatus.Mute;

        private void PreviewCompleted(object sender, EventArgs e)
        {
            // Any model finishing its preview reports SlidersDoneListening, which moves the
            // tutorial on from ListenAllSliders.
            this.OnActionPerformed?.Invoke(this, ActionPerformedEventArgs.ForAction(BalanceLoudnessScreenAction.SlidersDoneListening));
        }

        protected override void StartImplementation()
        {
            base.StartImplementation();

            // One model per connected side, each built on that side's hearing aid and the shared
            // task doer.
            this.BalanceLoudnessModels =
                this._hearingAidSet.ConnectedSides.ToDictionary(
                    key => key,
                    ear => new BalanceLoudnessModel(this._hearingAidSet[ear], this._taskDoer));

            // Refreshes the tutorial's ears so its toggle command is re-queried against the new
            // models.
            this.TutorialViewModel.UpdateEarsConnected(BalanceLoudnessModels.Keys);

            // Picks the connected side with the lowest LoudnessBalancingCounter, with ties going
            // to the earlier side in audEar order. For example, counters of 2 on the left and 1 on
            // the right pick the right. With nothing connected, Ear becomes null. The setter then
            // loads that side's levels.
            Ear = (from side in _hearingAidSet.ConnectedSides
                   select new
                   {
                       side,
                       ha = _hearingAidSet[side]
                   } into t
                   orderby t.ha.LoudnessBalancingCounter, t.side
                   select t).FirstOrDefault()?.side;
        }

        public StimulateTutorialViewModel TutorialViewModel { get; private set; }

        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            this._hearingAidSet.BusyChanged -= HearingAidSetBusyChanged;
            this.PropertyChanged -= PropertyUpdated;
            // Detaches the same handlers that BindEvents attaches.
            foreach (BalanceLoudnessModel model in BalanceLoudnessModels.Values)
            {
                model.StimulatingFrequencyUpdated -= StimulatedFreqUpdated;
                model.ConnectionStatusChanged -= HAStatusChanged;
                model.PreviewCompleted -= PreviewCompleted;
            }
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            this._hearingAidSet.BusyChanged += HearingAidSetBusyChanged;
            this.PropertyChanged += PropertyUpdated;
            // Handlers are attached only to the models present at this call, so models built later
            // are bound only when BindEvents runs again.
            foreach (BalanceLoudnessModel model in this.BalanceLoudnessModels.Values)
            {
                model.StimulatingFrequencyUpdated += StimulatedFreqUpdated;
                model.ConnectionStatusChanged += HAStatusChanged;
                model.PreviewCompleted += PreviewCompleted;
            }
        }

        private void HAStatusChanged(object sender, EventArgs e)
        {
            // A model's connection status change can alter nearly every displayed value, so all of
            // them are re-raised.
            CallAllPropertiesChanged();
        }

        private void PropertyUpdated(object sender, PropertyChangedEventArgs e)
        {
            // An empty name stands for every property. That, or a Busy change, re-queries the
            // chime command and refreshes the two properties that depend on busy state.
            if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Busy")
            {
                this.PlayChimesCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged("ToggleActivateHA");
                RaisePropertyChanged("HASetCanChime");
            }
        }

        private void HearingAidSetBusyChanged(object sender, EventArgs e)
        {
            // Raising Busy loops back through PropertyUpdated, which re-evaluates the commands.
            this.RaisePropertyChanged("Busy");
        }

        private void StimulatedFreqUpdated(object sender, EventArgs e)
        {
            // Needs a selected ear that has a model; a null Ear fails the cast.
            this.Stimulating = BalanceLoudnessModels[(audEar)Ear].CurrentStimulatingFreq;
        }

        /// <summary>
        /// Closed fit limits apply to power aids and open fit limits to every other case, including
        /// when no ear is selected, since IsPowerAid is then false.
        /// </summary>
        public float MinStimLevel_dB => this.IsPowerAid ? MinimumClosedFitStimulusLevel_dB : MinimumOpenFitStimulusLevel_dB;

        public float MaxStimLevel_dB => this.IsPowerAid ? MaximumClosedFitStimulusLevel_dB : MaximumOpenFitStimulusLevel_dB;

        /// <summary>
        /// Example: a power aid gives 120 - 70 = 50, and any other case gives 110 - 60 = 50.
        /// </summary>
        public float StimLevelRange_dB => this.MaxStimLevel_dB - this.MinStimLevel_dB;

        public override void CallAllPropertiesChanged()
        {
            // Ear is raised on its own before the base refresh. The Insitu names are re-raised
            // because ICLs may now hold another ear's levels, and RelativeIcls listens for those
            // names.
            RaisePropertyChanged(() => Ear);
            base.CallAllPropertiesChanged();
            RaisePropertyChanged(() => ToggleEar);
            RaisePropertyChanged(() => Stimulating);
            RaisePropertyChanged("ICLs");
            RaisePropertyChanged(() => Insitu500);
            RaisePropertyChanged(() => Insitu1000);
            RaisePropertyChanged(() => Insitu1500);
            RaisePropertyChanged(() => Insitu2000);
            RaisePropertyChanged(() => Insitu3000);
            RaisePropertyChanged(() => Insitu4000);
            RaisePropertyChanged(() => IsPowerAid);
            RaisePropertyChanged(() => HASetCanChime);
            RaisePropertyChanged(() => ToggleActivateHA);
        }

        public override audEar? Ear
        {
            get { return base.Ear; }
            set
            {
                base.Ear = value;
                // Every assignment is reported as ToggleEar, including the initial one in
                // StartImplementation.
                OnActionPerformed?.Invoke(this, ActionPerformedEventArgs.ForAction(BalanceLoudnessScreenAction.ToggleEar));

                // A null ear, or one without a model, keeps the previous ICLs, or the fallback if
                // none were loaded.
                if (value.HasValue && this.BalanceLoudnessModels.ContainsKey(value.Value))
                {
                    // ToDictionary builds a new dictionary, so slider edits change this copy and
                    // not the model's previewed state until PreviewChimes sends it.
                    ICLs = BalanceLoudnessModels[value.Value].PreviewedState.ICLs.ToDictionary(k => k.Key, v => v.Value);                    
                }
                base.RaisePropertyChanged(() => Ear);
                CallAllPropertiesChanged();
            }
        }

        /// <summary>
        /// False when no ear is selected or the selected ear has no model.
        /// </summary>
        public bool IsPowerAid => this.Ear == null ? false : this.BalanceLoudnessModels.ContainsKey(this.Ear.Value) ? this.BalanceLoudnessModels[this.Ear.Value].IsPowerAid : false;

        private MvxCommand _playChimesCommand;

        public MvxCommand PlayChimesCommand
        {
            get
            {
                this._playChimesCommand = this._playChimesCommand ?? new AnalyticMvxCommand(
                    delegate
                    {
                        PreviewChimes();
                    },
                    delegate
                    {
                        // Any busy value above NotBusy means some operation is in progress and
                        // blocks playback.
                        return (this.HASetCanChime && !this.Busy.Any(b => b.Value > BusyState.NotBusy));
                    },
                    () =>
                    {
                        // Analytics action name; the next delegate supplies the selected ear sent
                        // with the event.
                        return BalanceLoudnessScreenAction.PlayClicked.ToString();
                    },
                    () =>
                    {
                        return Ear;
                    });

                return this._playChimesCommand;
            }
        }

        private MvxCommand _toggleActivateHAs;

        public MvxCommand ToggleActivateHA
        {
            get
            {
                // Enabled when an ear is selected and nothing is busy. The action toggles mute on
                // every ear's model, not just the selected one.
                this._toggleActivateHAs = this._toggleActivateHAs ?? new AnalyticMvxCommand(

                    () => { ToggleActivate(); },
                    () => { return (this.Ear != null && !this.Busy.Any(b => b.Value > BusyState.NotBusy)); },
                    () => { return BalanceLoudnessScreenAction.ToggleEarMute.ToString(); },
                    () => { return Ear; });

                return this._toggleActivateHAs;
            }
        }

        private void ToggleActivate()
        {
            foreach (var ear in BalanceLoudnessModels.Keys)
            {
                BalanceLoudnessModels[ear].ToggleHearingAidMute();
            }
        }

        private void PreviewChimes()
        {
            // Reported before the preview starts, so during ClickPlayAll the tutorial moves to
            // ListenAllSliders and then waits for PreviewCompleted.
            this.OnActionPerformed?.Invoke(this, ActionPerformedEventArgs.ForAction(BalanceLoudnessScreenAction.PlayClicked));
            // Needs a selected ear with a model and loaded ICLs. The preview gets its own copy, so
            // later slider moves don't alter the state being played.
            this.BalanceLoudnessModels[(audEar)this.Ear].PreviewState(new BalanceLoudnessState(new Dictionary<int, int>(this.ICLs)));
        }

        private int? _stimulating;

        public int? Stimulating
        {
            get => this._stimulating;
            set
            {
                this._stimulating = value;
                this.RaisePropertyChanged("Stimulating");
            }
        }

        /// <summary>
        /// Returns the loaded level for the frequency, otherwise the fallback; for example, with
        /// ICLs missing 1500 it returns 70. Only the six fallback frequencies can be read without a
        /// loaded value.
        /// </summary>
        private int GetIclOrFallback(int freq)
        {
            if (ICLs != null && ICLs.ContainsKey(freq))
            {
                return ICLs[freq];
            }

            return dummyICLs[freq];
        }

        /// <summary>
        /// With ICLs loaded, the indexer sets or adds the key; before that, the fallback is changed
        /// instead.
        /// </summary>
        private void SetIclOrFallback(int freq, int value)
        {
            if (ICLs != null)
            {
                ICLs[freq] = value;
            }
            else
            {
                dummyICLs[freq] = value;
            }
        }

        /// <summary>
        /// Each Insitu property is one slider bound to a fixed frequency; its change notification
        /// also makes RelativeIcls refresh.
        /// </summary>
        public int Insitu500
        {
            get => GetIclOrFallback(500);

            set
            {
                SetIclOrFallback(500, value);

                RaisePropertyChanged("Insitu500");
            }
        }

        public int Insitu1000
        {
            get => GetIclOrFallback(1000);

            set
            {
                SetIclOrFallback(1000, value);

                RaisePropertyChanged("Insitu1000");
            }
        }

        public int Insitu1500
        {
            get => GetIclOrFallback(1500);

            set
            {
                SetIclOrFallback(1500, value);

                RaisePropertyChanged("Insitu1500");
            }
        }

        public int Insitu2000
        {
            get => GetIclOrFallback(2000);

            set
            {
                SetIclOrFallback(2000, value);

                RaisePropertyChanged("Insitu2000");
            }
        }

        public int Insitu3000
        {
            get => GetIclOrFallback(3000);

            set
            {
                SetIclOrFallback(3000, value);

                RaisePropertyChanged("Insitu3000");
            }
        }

        public int Insitu4000
        {
            get => GetIclOrFallback(4000);

            set
            {
                SetIclOrFallback(4000, value);

                RaisePropertyChanged("Insitu4000");
            }
        }

        /// <summary>
        /// Lazy, so the relative view and its subscription to this view model are created only on
        /// first access to RelativeIcls.
        /// </summary>
        private Lazy<RelativeIclDictionaryViewModel> LazyRelativeIcls;

        public RelativeIclDictionaryViewModel RelativeIcls => this.LazyRelativeIcls.Value;

        /// <summary>
        /// Presents the same levels shifted so that the current minimum stimulus level reads as
        /// zero, for sliders working over 0 to IclRange. Any Insitu change or full refresh on the
        /// parent is re-raised with an empty property name, so bindings on the indexer re-read
        /// every frequency.
        /// </summary>
        public class RelativeIclDictionaryViewModel : INotifyPropertyChanged
        {
            public RelativeIclDictionaryViewModel(StimulateViewModel parent)
            {
                this.Parent = parent;
                this.Parent.PropertyChanged += (sender, e) =>
                {
                    switch (e.PropertyName)
                    {
                        case nameof(Insitu500):
                        case nameof(Insitu1000):
                        case nameof(Insitu1500):
                        case nameof(Insitu2000):
                        case nameof(Insitu3000):
                        case nameof(Insitu4000):
                        case "":
                            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
                            break;
                        default:
                            break;
                    }
                };
            }

            public StimulateViewModel Parent { get; }

            public double this[int frequency]
            {
                // Example: a power aid with 85 dB at 1000 Hz reads 85 - 70 = 15.
                get => this.Parent.GetIclOrFallback(frequency) - Parent.MinStimLevel_dB;
                // The offset is added back and the result rounded half away from zero; for
                // example, 2.5 on a non-power aid becomes 62.5 and is stored as 63.
                set => this.Parent.SetIclOrFallback(frequency, (int)Math.Round(value + Parent.MinStimLevel_dB, MidpointRounding.AwayFromZero));
            }

            /// <summary>
            /// 50 dB for both fit types with the current limits.
            /// </summary>
            public double IclRange => this.Parent.StimLevelRange_dB;

            public event PropertyChangedEventHandler PropertyChanged;
        }

        override protected void WillWriteHearingAid()
        {
            // Reported before the write. Then the selected aid, if connected, receives the edited
            // levels and a fitting predicted from its fitting validation context, SPT and those
            // levels.
            OnActionPerformed?.Invoke(this, ActionPerformedEventArgs.ForAction(BalanceLoudnessScreenAction.SaveSliders));
            var aid = this._hearingAidSet.SelectedHearingAidIfConnected;
            if (aid != null)
            {
                aid.IclDictionary = this.ICLs;
                var fitting = DORRAVEL.InfoPredict.Fitting.PredictNewFitting(aid.LiveProfile.FittingValidationContext, aid.SPT, aid.IclDictionary);

                aid.ApplyFitting(fitting);
                // Raising the counter pushes this side later in the order StartImplementation uses
                // to pick the initial ear.
                aid.LoudnessBalancingCounter++;
                aid.MakeDirty();
            }
        }

        override protected void HearingAidWritten()
        {
            base.HearingAidWritten();
            // Reported only after the base handling has run.
            OnActionPerformed?.Invoke(this, ActionPerformedEventArgs.ForAction(BalanceLoudnessScreenAction.SaveDone));
        }

        public override SessionTypeID SaveSessionType => SessionTypeID.LoudnessBalancing;

        public override void ViewIsHiding()
        {
            base.ViewIsHiding();
            // Every ear's model is told that the view is hiding, not only the selected one's.
            foreach (audEar ear in BalanceLoudnessModels.Keys)
            {
                this.BalanceLoudnessModels[ear].ViewIsHiding();
            }
        }
    }
}
