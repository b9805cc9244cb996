/*
 * Drives a volume screen with one VolumeSideViewModel per ear. The sides are created in
 * StartImplementation, so LeftSide and RightSide stay null until then and every use checks for
 * that. Each side builds a VolumeModel for its aid only while the aid is connected. It turns the
 * up, down and mute commands into calls on that model and refreshes its values when the model
 * reports a previewed state or a connection change. The parent relays busy changes and full
 * refreshes to both sides. On hiding, it makes each side detach from its aid and release its
 * model.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Models;
using DORRAVEL.InfoPredict.Core;
using MvvmCross.Core.ViewModels;
using audEar = DORRAVEL.audEar;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Helpers;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class VolumeViewModel : DorravelHearingAidViewModel, IViewVisibility
    {
        public VolumeViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources)
            : base(data, taskDoer, dialogPresenter, stringResources)
        {
            // Kept for the busy check and for looking up each side's aid.
            _hearingAidSet = data;
        }

        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.VolumeScreen;

        /// <summary>
        /// The largest change one press makes; near a limit, a press moves only the remaining
        /// distance.
        /// </summary>
        private const int VOLUME_STEP = 2;

        /// <summary>
        /// Returns true if any of this.HearingAidSet.Busy is Busy
        /// </summary>
        private bool IsBusy => _hearingAidSet.Busy.Values.Any(s => s != BusyState.NotBusy);

        /// <summary>
        /// Besides the screen's Busy notice, each side re-evaluates its commands, whose can-execute
        /// checks read Parent.IsBusy.
        /// </summary>
        private void HearingAidSetBusyChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(Busy));
            LeftSide?.RaiseOnBusyStateChanged(sender, e);
            RightSide?.RaiseOnBusyStateChanged(sender, e);
        }

        public override HAStatus? PreferredStatus => HAStatus.Active;

        protected override void StartImplementation()
        {
            base.StartImplementation();

            LeftSide = new VolumeSideViewModel(this, audEar.Left);
            RightSide = new VolumeSideViewModel(this, audEar.Right);
        }

        public VolumeSideViewModel LeftSide { get; private set; }
        public VolumeSideViewModel RightSide { get; private set; }

        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            _hearingAidSet.BusyChanged -= HearingAidSetBusyChanged;
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            _hearingAidSet.BusyChanged += HearingAidSetBusyChanged;
        }

        public override void CallAllPropertiesChanged()
        {
            base.CallAllPropertiesChanged();
            LeftSide?.UpdateUI();
            RightSide?.UpdateUI();
        }

        public override void ViewIsHiding()
        {
            base.ViewIsHiding();
            LeftSide?.ViewIsHiding();
            RightSide?.ViewIsHiding();
        }

        public class VolumeSideViewModel : INotifyPropertyChanged, IViewVisibility
        {
            private VolumeModel volumeModel;
            private VolumeState currentState;
            private readonly HearingAid HearingAid;
            private readonly VolumeViewModel Parent;

            public VolumeSideViewModel(VolumeViewModel parent, audEar side)
            {
                // The aid, side and parent are set before UpdateModel, which needs the aid and the
                // parent's task doer.
                HearingAid = parent._hearingAidSet[side];
                Side = side;
                Parent = parent;
                HearingAid.LiveProgramChanged += LiveProgramUpdated;

                UpdateModel();

                // Both limits stay null when the aid was not connected, because no model exists
                // then.
                MaximumVolume = volumeModel?.MaxVolume;
                MinimumVolume = volumeModel?.MinVolume;

                // Each command is enabled only while the aid is connected and nothing in the set
                // is busy; up and down also stop at their limit.
                VolumeUpCommand = new AnalyticMvxCommand(
                    () => IncreaseVolume(), 
                    () => IsConnected && !IsAtMaximumVolume && !Parent.IsBusy,
                    VolumeScreen.VolumeIncrease.ToString(),
                    Side);

                VolumeDownCommand = new AnalyticMvxCommand(
                    () => DecreaseVolume(), 
                    () => IsConnected && !IsAtMinimumVolume && !Parent.IsBusy,
                     VolumeScreen.VolumeDecrease.ToString(),
                     Side);

                ToggleMuteActiveCommand = new AnalyticMvxCommand(
                    () => ToggleMute(), 
                    () => IsConnected && !Parent.IsBusy,
                    VolumeScreen.VolumeMute.ToString(),
                    Side);

                // The initial state is read only when a model exists, since RefreshState
                // dereferences volumeModel.
                if (IsConnected)
                {
                    RefreshState(null, new EventArgs());
                }
            }

            public audEar Side { get; }

            public int? MaximumVolume { get; private set; }
            public int? MinimumVolume { get; private set; }

            /// <summary>
            /// Both values must be present: Volume 10 with MaximumVolume 10 gives true, while a
            /// null Volume gives false.
            /// </summary>
            public bool IsAtMaximumVolume => Volume >= MaximumVolume && Volume != null && MaximumVolume != null;
            public bool IsAtMinimumVolume => Volume <= MinimumVolume && Volume != null && MinimumVolume != null;

            public MvxCommand VolumeUpCommand { get; }

            public MvxCommand VolumeDownCommand { get; }

            public MvxCommand ToggleMuteActiveCommand { get; }

            public int? Volume
            {
                get
                {
                    if (!IsConnected)
                    {
                        return null;
                    }
                    // The shown volume is the base value plus the pending change, so VolumeValue 5
                    // with VolumeChange 2 gives 7.
                    return currentState.VolumeValue + currentState.VolumeChange;
                }
            }

            public bool HearingAidActive
            {
                get
                {
                    if (!IsConnected)
                    {
                        return false;
                    }
                    // False when the aid is disconnected, when no model exists, or when the model
                    // reports the aid muted.
                    return volumeModel != null && !volumeModel.HearingAidIsMute;
                }
            }

            /// <summary>
            /// Relies on the enum's order: any status at or above Connected counts as connected.
            /// </summary>
            private bool IsConnected => HearingAid.ConnectionStatus >= HAConnection.Connected;

            private void IncreaseVolume()
            {
                // Clamps the step to the room left: MaximumVolume 10 and Volume 9 give min(1, 2) =
                // 1, so the previewed change grows by 1. currentState changes only in the handlers
                // below.
                var volumeDifference = Math.Min(MaximumVolume.Value - Volume.Value, VOLUME_STEP);
                volumeModel.PreviewState(new VolumeState(currentState.VolumeValue, currentState.VolumeChange + volumeDifference));
            }

            private void DecreaseVolume()
            {
                // Volume 3 and MinimumVolume 0 give min(3, 2) = 2, so the change shrinks by 2; the
                // base VolumeValue is kept in both directions.
                var volumeDifference = Math.Min(Volume.Value - MinimumVolume.Value, VOLUME_STEP);
                volumeModel.PreviewState(new VolumeState(currentState.VolumeValue, currentState.VolumeChange - volumeDifference));
            }

            private void ToggleMute()
            {
                volumeModel.ToggleHearingAidMute();
            }

            private void PreviewStateChanged(object sender, EventArgs e)
            {
                // The limits are read again with each previewed state, which RefreshState does not
                // do.
                MaximumVolume = volumeModel?.MaxVolume;
                MinimumVolume = volumeModel?.MinVolume;
                currentState = volumeModel.PreviewedState;
                UpdateUI();
            }

            /// <summary>
            /// Called from the constructor and on the model's connection changes; it takes the
            /// previewed state but leaves the limits as they are.
            /// </summary>
            private void RefreshState(object sender, EventArgs e)
            {
                currentState = volumeModel.PreviewedState;
                UpdateUI();
            }

            public void UpdateUI()
            {
                // Raises the volume-derived values and re-evaluates all three commands, since
                // their can-execute checks read the volume and the limits.
                OnPropertyChanged(nameof(Volume));
                OnPropertyChanged(nameof(IsAtMaximumVolume));
                OnPropertyChanged(nameof(IsAtMinimumVolume));
                VolumeDownCommand.RaiseCanExecuteChanged();
                VolumeUpCommand.RaiseCanExecuteChanged();
                ToggleMuteActiveCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(HearingAidActive));
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                PropertyChanged?.Invoke(this, e);
            }

            private void OnPropertyChanged(string propertyName)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }

            public void RaiseOnBusyStateChanged(object sender, EventArgs e)
            {
                // Busy state affects only command availability, so no property notices are raised
                // here.
                VolumeDownCommand.RaiseCanExecuteChanged();
                VolumeUpCommand.RaiseCanExecuteChanged();
                ToggleMuteActiveCommand.RaiseCanExecuteChanged();
            }

            private void LiveProgramUpdated(object sender, EventArgs args)
            {
                // A program change drops the old model and builds one for the new program; if the
                // aid is disconnected, the side is left with no model.
                DisposeModel();
                UpdateModel();
            }

            private void UpdateModel()
            {
                // Does nothing while the aid is disconnected, leaving volumeModel as it was; both
                // callers reach this point with it null.
                if (IsConnected)
                {
                    volumeModel = new VolumeModel(HearingAid, Parent._taskDoer);
                    volumeModel.PreviewedStateChanged += PreviewStateChanged;
                    volumeModel.ConnectionStatusChanged += RefreshState;
                    currentState = volumeModel.PreviewedState;
                }
            }

            public void ViewIsHiding()
            {
                // After this the side no longer reacts to program changes, so no new model is
                // built.
                HearingAid.LiveProgramChanged -= LiveProgramUpdated;
                DisposeModel();
            }

            private void DisposeModel()
            {
                // When the aid was never connected there is no model and nothing to release. The
                // field is cleared, so no command reaches a released model.
                if (volumeModel != null)
                {
                    volumeModel.ViewIsHiding();
                    volumeModel.ConnectionStatusChanged -= RefreshState;
                    volumeModel.PreviewedStateChanged -= PreviewStateChanged;
                    volumeModel = null;
                }
            }
        }
    }
}
