/*
 * Drives a screen that saves local backups of the connected hearing aids and restores a chosen
 * backup onto each ear. The outer view model owns two nested per-ear view models, left and right.
 * Each one lists the stored backups that fit its connected aid, lets the user pick one, and may
 * offer the matching backup for the other ear. A side needs a restore only when it has both a
 * selected backup and a connected aid. That set gates CanSave, is written into the device model in
 * WillWriteHearingAid, and is reported and cleared in HearingAidWritten. Busy and status events
 * from the hearing aid set, and selection changes on either side, re-query the commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Models;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class BackupRestoreViewModel : DorravelHearingAidViewModel, IViewVisibility
    {
        public MvxCommand CreateCommand { get; }
        public SideBackupRestoreViewModel LeftVM { get; }
        public SideBackupRestoreViewModel RightVM { get; }
        /// <summary>
        /// A new two-element array is built on every read, so every loop over the sides visits left
        /// first, then right.
        /// </summary>
        private IEnumerable<SideBackupRestoreViewModel> SideViewModels => new[] { LeftVM, RightVM };
        /// <summary>
        /// Lazily filtered, so it is re-evaluated on each enumeration. A side that has a selected
        /// backup but whose aid has dropped below Connected is left out.
        /// </summary>
        private IEnumerable<SideBackupRestoreViewModel> SidesRequireRestore => SideViewModels.Where(arg => arg.SelectedBackup != null && arg.HearingAid != null);
        private FileLocalBackupManager BackupManager { get; }
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.BackupScreen;

        public override SessionTypeID SaveSessionType => SessionTypeID.RestoreDevice;

        public BackupRestoreViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter,
                                            IStringResources stringResources, FileLocalBackupManager backupManager, IBackupSelector backupSelector)
                                            : base(data, taskDoer, dialogPresenter, stringResources)
        {
            BackupManager = backupManager;
            LeftVM = new SideBackupRestoreViewModel(this, _hearingAidSet, audEar.Left, BackupManager, backupSelector, StringResources, dialogPresenter);
            RightVM = new SideBackupRestoreViewModel(this, _hearingAidSet, audEar.Right, BackupManager, backupSelector, StringResources, dialogPresenter);
            // Saves one session backup per connected aid, in turn. Each is stamped with the local
            // time, the tech-mode flag and the BackupDevice type. The command can run only while
            // at least one aid is connected and no aid is busy.
            CreateCommand = new AnalyticMvxCommand(async () =>
            {
                foreach (var hearingAid in _hearingAidSet.ConnectedHearingAids)
                {
                    await BackupManager.SaveAsync(SessionBackupFactory.GetSessionBackup(hearingAid.PlatformModel,
                        hearingAid.EulearDevice, new SessionInfo(DateTime.Now, IsTechMode, SessionTypeID.BackupDevice), applicationMetadata));
                }
                // The connected ears are joined with "+", so with both aids connected the message
                // gets something like "Left+Right".
                var feedback = string.Format(StringResources.LocalBackupCreated,
                    string.Join("+", _hearingAidSet.ConnectedHearingAids.Select(arg => arg.Ear)));
                // Refreshing before the dialog means both side lists already include the backups
                // just saved.
                RefreshAvailableBackups();
                _dialogPresenter.ShowDialog(feedback);
                SaveOnlineBackupIfAllowed(SessionTypeID.BackupDevice, applicationMetadata);
            }, () => _hearingAidSet.ConnectedHearingAids.Any() && !IsBusy, BackupRestoreScreenAnalyticActions.LocalBackupCreated.ToString());
        }

        /// <summary>
        /// Any entry in the busy map that is not NotBusy counts as busy; an empty map counts as not
        /// busy.
        /// </summary>
        private bool IsBusy => _hearingAidSet.Busy.Values.Any(s => s != BusyState.NotBusy);

        public override bool ShouldCreateAutoLocalBackup => false;

        public override HAStatus? PreferredStatus => HAStatus.Active;

        protected override void StartImplementation()
        {
            base.StartImplementation();
            RefreshAvailableBackups();
            RaisePropertyChanged(nameof(LeftVM));
            RaisePropertyChanged(nameof(RightVM));
        }

        private void Side_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of selection affects CanSave, so only that re-queries the save
            // command.
            if (e.PropertyName == nameof(SideBackupRestoreViewModel.SelectedBackup))
            {
                (SaveCommand as MvxCommand)?.RaiseCanExecuteChanged();
            }
        }

        private void RefreshAvailableBackups()
        {
            foreach (var side in SideViewModels)
            {
                side.RefreshAvailableBackups();
            }
        }

        /// <summary>
        /// On top of the base condition, at least one side must hold a selected backup for a
        /// connected aid.
        /// </summary>
        protected override bool CanSave()
        {
            return base.CanSave() && SidesRequireRestore.Any();
        }

        /// <summary>
        /// Removes the same handlers that BindEvents adds, so alternating calls keep exactly one
        /// subscription of each.
        /// </summary>
        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            foreach (var side in SideViewModels)
            {
                side.PropertyChanged -= Side_PropertyChanged;
            }
            _hearingAidSet.BusyChanged -= HearingAidSetBusyChanged;
            _hearingAidSet.StatusChanged -= HearingAidSet_StatusChanged;
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            foreach (var side in SideViewModels)
            {
                side.PropertyChanged += Side_PropertyChanged;
            }
            _hearingAidSet.StatusChanged += HearingAidSet_StatusChanged;
            _hearingAidSet.BusyChanged += HearingAidSetBusyChanged;
        }

        /// <summary>
        /// Command availability depends on IsBusy, so a busy change re-raises everything, not just
        /// Busy.
        /// </summary>
        private void HearingAidSetBusyChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(Busy));
            CallAllPropertiesChanged();
        }

        private void HearingAidSet_StatusChanged(object sender, EventArgs e)
        {
            CallAllPropertiesChanged();
        }

        /// <summary>
        /// Re-raising LeftVM and RightVM lets bindings re-read computed side properties such as
        /// IsConnected. The loop re-queries each side's select command, whose rule also reads busy
        /// and connection state.
        /// </summary>
        public override void CallAllPropertiesChanged()
        {
            base.CallAllPropertiesChanged();
            (SaveCommand as MvxCommand)?.RaiseCanExecuteChanged();
            CreateCommand?.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(LeftVM));
            RaisePropertyChanged(nameof(RightVM));
            foreach (var s in SideViewModels)
            {
                s.SelectBackupCommand.RaiseCanExecuteChanged();
            }
        }

        public override void ViewIsHiding()
        {
            base.ViewIsHiding();
            foreach (var side in SideViewModels)
            {
                side.ViewIsHiding();
            }
        }

        /// <summary>
        /// VMSide is fixed at construction, but HearingAid is looked up from the set on every read.
        /// Connection-dependent properties therefore follow the device without any stored flag.
        /// </summary>
        public class SideBackupRestoreViewModel : System.ComponentModel.INotifyPropertyChanged, IViewVisibility
        {
            readonly FileLocalBackupManager BackupManager;
            readonly IBackupSelector BackupSelector;
            readonly HearingAidSet HearingAidSet;
            private SessionBackup selectedBackup;
            private readonly BackupRestoreViewModel ParentVM;
            private readonly IDialogPresenter DialogPresenter;
            public audEar VMSide { get; }
            /// <summary>
            /// Falls back to the fixed side when no connected aid is present.
            /// </summary>
            public audEar Ear => HearingAid?.Ear ?? VMSide;
            internal HearingAid HearingAid
            {
                get
                {
                    HearingAid hearingAid = HearingAidSet[VMSide];
                    // A device below Connected counts as not connected, and every connection
                    // check on this side goes through here.
                    return hearingAid.ConnectionStatus < HAConnection.Connected
                        ? null
                        : hearingAid;
                }
            }
            public IStringResources StringResources { get; }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public void ViewIsHiding()
            {
                // Drops every subscriber, including the parent's Side_PropertyChanged handler,
                // until they subscribe again.
                PropertyChanged = null;
            }
            public MvxCommand SelectBackupCommand { get; private set; }
            public IEnumerable<BackupSummary> AvailableBackups { get; private set; } = Enumerable.Empty<BackupSummary>();
            public SideBackupRestoreViewModel(BackupRestoreViewModel parentVM, HearingAidSet hearingAidSet, audEar side, FileLocalBackupManager backupManager, IBackupSelector backupSelector, IStringResources stringResources, IDialogPresenter dialogPresenter)
            {
                ParentVM = parentVM;
                VMSide = side;
                DialogPresenter = dialogPresenter;
                StringResources = stringResources ?? throw new ArgumentNullException(nameof(stringResources));
                BackupManager = backupManager ?? throw new ArgumentNullException(nameof(backupManager));
                BackupSelector = backupSelector ?? throw new ArgumentNullException(nameof(backupSelector));
                HearingAidSet = hearingAidSet ?? throw new ArgumentNullException(nameof(hearingAidSet));
                // Enabled when backups exist, no aid is busy and this side is connected. Unlike
                // CanSelectBackup, it does not require SelectedBackup to be null, so an existing
                // choice can be replaced.
                SelectBackupCommand = new AnalyticMvxCommand(async () => await SelectBackup(),
                    () => AvailableBackups.Any() && !IsBusy && IsConnected,
                    () => BackupRestoreScreenAnalyticActions.BackupSelected.ToString(), () => Ear);
            }

            private async Task SelectBackup()
            {
                // If the picker is cancelled this assigns null, which also clears any earlier
                // selection on this side.
                SelectedBackup = await SelectBackup(AvailableBackups);
                if(SelectedBackup != null)
                {
                    await TryGettingMatchingBackup(SelectedBackup);
                }
            }

            private bool IsBusy => HearingAidSet.Busy.Values.Any(s => s != BusyState.NotBusy);
            /// <summary>
            /// Stays false while disconnected, so the empty-state message only shows for a
            /// connected aid with no backups.
            /// </summary>
            public bool ShowNoBackupAvailable => IsConnected && !AvailableBackups.Any();
            public bool IsConnected => HearingAid != null;
            public bool CanSelectBackup => IsConnected && AvailableBackups.Any() && SelectedBackup == null;

            internal void RefreshAvailableBackups()
            {
                // When disconnected, the earlier list is kept, but the notifications below are
                // still raised.
                if (HearingAid != null)
                {
                    // Backups are filtered by ear, marketing model and serial. ToList takes a
                    // snapshot, so later Any() calls do not query the backup manager again.
                    AvailableBackups = BackupManager.AvailableBackups().FilterBackups(HearingAid.Ear, HearingAid.PlatformModel.MarketingModel, HearingAid.Serial).ToList();
                }
                RaisePropertyChanged(nameof(AvailableBackups));
                RaisePropertyChanged(nameof(ShowNoBackupAvailable));
                RaisePropertyChanged(nameof(CanSelectBackup));
                RaisePropertyChanged(nameof(SelectedBackup));
                SelectBackupCommand.RaiseCanExecuteChanged();
            }

            internal bool TryGettingBackupSuggestion(SessionBackup otherSideBackupSelected, out BackupSummary backupSuggestion)
            {
                // Dereferences HearingAid, so it must only be called on a connected side;
                // TryGettingMatchingBackup only picks sides whose aid is not null. The other ear's
                // session type and UTC backup time are the target for the closest match.
                return BackupManager.TryGettingClosestBackup(HearingAid.Ear, HearingAid.PlatformModel.MarketingModel, HearingAid.Serial, otherSideBackupSelected.SessionInfo.SessionType, otherSideBackupSelected.SessionInfo.BackupTimeInUTC, out backupSuggestion);
            }

            public SessionBackup SelectedBackup
            {
                get => selectedBackup;
                // Raises notifications even when the value is unchanged. It does not re-query
                // SelectBackupCommand.
                set
                {
                    selectedBackup = value;
                    RaisePropertyChanged(nameof(SelectedBackup));
                    RaisePropertyChanged(nameof(CanSelectBackup));
                }
            }

            void RaisePropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            private async Task TryGettingMatchingBackup(SessionBackup currentBackup)
            {
                // The other side is the first connected side whose ear differs from this one. When
                // the other aid is disconnected, nothing is offered.
                var otherSide = ParentVM.SideViewModels
                    .Where(arg => arg.HearingAid != null && arg.Ear != Ear)
                    .FirstOrDefault();
                if (otherSide != null && otherSide.TryGettingBackupSuggestion(currentBackup,
                    out BackupSummary matchingBackup))
                {
                    bool? equalityConfirmation = await DialogPresenter.ShowYesNoDialog(string.Format(StringResources.MatchingBackupMessage, otherSide.Ear));
                    // A dismissed dialog gives null and is treated like No.
                    if (equalityConfirmation.HasValue && equalityConfirmation.Value)
                    {
                        // Setting the other side's selection fires its PropertyChanged, which
                        // makes the parent re-query the save command.
                        otherSide.SelectedBackup = await BackupManager.RetrieveBackupAsync(matchingBackup);
                    }
                }
            }

            private async Task<SessionBackup> SelectBackup(IEnumerable<BackupSummary> availableBackups)
            {
                BackupSummary selectedBackup = await BackupSelector.GetBackupDataSelected(availableBackups);
                // A null summary from the selector means the user cancelled, so nothing is
                // retrieved.
                if (selectedBackup == null)
                {
                    return null;
                }
                return await BackupManager.RetrieveBackupAsync(selectedBackup);
            }
        }

        protected override void WillWriteHearingAid()
        {
            base.WillWriteHearingAid();
            // Each side needing a restore gets its own aid's backup; a side with no selection is
            // left untouched.
            foreach (var side in SidesRequireRestore)
            {
                RestoreBackup(side.HearingAid, side.SelectedBackup);
            }

            void RestoreBackup(HearingAid hearingAid, SessionBackup sessionBackup)
            {
                // Marks the aid dirty before its model is rewritten.
                hearingAid.MakeDirty();
                // Besides updating the device, this yields serialised actions that are replayed
                // after the programs are in place.
                BackupModel.UpdateDevice(hearingAid.PlatformModel, hearingAid.EulearDevice, sessionBackup, out IEnumerable<SerialisedAction> serialisedActions);
                var allBackupProgram = BackupModel.SetupPrograms(hearingAid.PlatformModel.FftBinCount,
                                                                hearingAid.EulearDevice, sessionBackup);
                // Taken before any set or unset, so it reflects the programs the aid held
                // beforehand. For example, an aid with programs 1, 2 and 3 and a backup holding 1
                // and 2 leaves 3 to be unset.
                var programsToRemove = hearingAid.AllPrograms.Keys
                                                         .Except(allBackupProgram.Select(arg => arg.ProgramNumber))
                                                         .ToList();
                foreach (var item in allBackupProgram)
                {
                    hearingAid.SetProgram(item);
                }
                foreach (var programNumber in programsToRemove)
                {
                    hearingAid.UnsetProgram(programNumber);
                }

                // Each action's property item is found by identifier, and every serialised
                // property is set on it before the action is executed.
                foreach (var action in serialisedActions)
                {
                    PropertyItem propertyItem = hearingAid.EulearDevice.Actions[action.Identifier];
                    foreach (var serialisedPropertyItem in action.Properties)
                    {
                        propertyItem[serialisedPropertyItem.QualifiedIdentifier].SetValue(serialisedPropertyItem);
                    }
                    hearingAid.ExecuteEulearAction(action.Identifier);
                }
            }
        }

        protected override void HearingAidWritten()
        {
            base.HearingAidWritten();
            // Builds one extra line per restored side, with the ear and the backup's local time.
            string feedback = "Hearing Aid(s) restored";
            foreach (var side in SidesRequireRestore)
            {
                feedback += $"{Environment.NewLine}{side.Ear}: {side.SelectedBackup.SessionInfo.BackupTimeCurrentLocal}";
                // Clearing the selection makes the side selectable again and empties
                // SidesRequireRestore for the next save.
                side.SelectedBackup = null;
            }
            _dialogPresenter.ShowDialog(feedback);
        }
    }
}
