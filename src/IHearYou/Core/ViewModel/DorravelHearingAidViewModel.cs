/*
 * Base view model for screens that work on a connected hearing aid set. It exposes per-ear
 * connection, busy and program state, a save command, an ear toggle command and disconnect
 * handling. Start is sealed so each subclass runs the same order: unbind handlers, run
 * StartImplementation (which can mute or activate aids to match PreferredStatus), bind handlers
 * again, then run the base start. Property-change and set-status events refresh CanExecute on the
 * two commands. Save queues a fixed chain on the ITaskDoer (mark busy, mute, write, restore,
 * online backup), then an optional local backup, then a step that clears busy and pulses
 * SavedSuccessfully. Static helpers turn IOException failures into a dialog, a disconnect and
 * navigation home.
 */
namespace DORRAVEL.IHearYou.Core.ViewModel
{
    using DORRAVEL.IHearYou4.Core;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using DORRAVEL.IHearYou.Backup;
    using DORRAVEL.IHearYou.Core.DataModel;
    using DORRAVEL.IHearYou.Core.Enums;
    using DORRAVEL.IHearYou.Core.Helpers;
    using DORRAVEL.IHearYou.Helpers;
    using DORRAVEL.IHearYou4.Core.Analytics;
    using DORRAVEL.IHearYou4.Core.Enums;
    using DORRAVEL.Models.Fitting;
    using MvvmCross.Platform;
    using DORRAVEL.IHearYou4.Core.Helpers;
    using MvvmCross.Core.ViewModels;
    using MvvmCross.Core.Views;
    using DORRAVEL.Comms;

    /// <summary>
    /// View model that is shared across all screens (main, adjustment, frequency, professional)
    /// </summary>
    public abstract class DorravelHearingAidViewModel : DorravelViewModel, IViewVisibility
    {
        #region Private fields

        protected readonly ITaskDoer _taskDoer;
        /// <summary>
        /// The shared model that the properties, commands and save steps read from. Only
        /// HearingAidsConnectionStatus checks it for null.
        /// </summary>
        protected HearingAidSet _hearingAidSet;
        protected readonly IDialogPresenter _dialogPresenter;
        /// <summary>
        /// Resolved optionally in the constructor, so it can be null. CanBackup rejects a null
        /// value with InvalidOperationException.
        /// </summary>
        private readonly IIHearYouSettings settings;
        protected readonly ApplicationMetadata applicationMetadata;

        #endregion

        #region Commands

        #region SaveCommand

        /// <summary>
        /// Created lazily by SaveCommand, so RaiseOnAnyPropertyChange can only refresh it after
        /// something has read the command.
        /// </summary>
        private MvxCommand _saveCommand;
        private MvxCommand _toggleEar;

        /// <summary>
        /// Gets the save command.
        /// </summary>
        /// <value>
        /// The save command.
        /// </value>
        public ICommand SaveCommand 
        {
            get { 
                // Built on first access and cached, so every binding shares one command instance
                // and one CanSave refresh.
                return _saveCommand ?? (_saveCommand = new AnalyticMvxCommand(Save, CanSave, BaseModelAnalyticActions.Save.ToString())); 
            }
        }

        #endregion

        #endregion

        #region Status variables

        public bool SavedSuccessfully { get; protected set; }

        private string m_Title = string.Empty;

        /// <summary>
        /// Save adds a per-aid local backup only while this is true. Subclasses override it to skip
        /// that backup.
        /// </summary>
        public virtual bool ShouldCreateAutoLocalBackup { get; } = true;

        #endregion

        #region Constructor, destructor 

        /// <summary>
        /// Initializes a new instance of the <see cref="DorravelHearingAidViewModel"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public DorravelHearingAidViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources) : base(stringResources)
        {
            _hearingAidSet = data;
            _taskDoer = taskDoer;
            _dialogPresenter = dialogPresenter;
            // When a service is not registered, TryResolve leaves these fields null.
            Mvx.TryResolve(out settings);
            Mvx.TryResolve(out applicationMetadata);
        }

        /// <summary>
        /// Both commands' CanExecute read Busy. So they are refreshed when Busy changes, or when an
        /// empty or null name signals that every property changed.
        /// </summary>
        private void RaiseOnAnyPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            if (_saveCommand != null)
            {
                if (string.IsNullOrEmpty(e.PropertyName) ||
                    e.PropertyName == "Busy")
                {
                    _saveCommand.RaiseCanExecuteChanged();
                }
            }

            if (string.IsNullOrEmpty(e.PropertyName) ||
                e.PropertyName == "Busy")
            {
                _toggleEar?.RaiseCanExecuteChanged();
            }
        }

        private void RaiseOnHearingAidSetStatusChanged(object sender, EventArgs e)
        {
            // Connection changes alter how many aids are connected, which ToggleEar's CanExecute
            // depends on. The refresh is sent to the main thread through InvokeOnMainThread.
            InvokeOnMainThread(() =>
            {
                _toggleEar?.RaiseCanExecuteChanged();
            });
        }

        #endregion

        #region Inherited from parent

        public virtual bool isPhone {get; set ;}

        public string Title
        {
            get
            {
                return m_Title;
            }
            set
            {
                m_Title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsTechMode
        {
            get
            {
                return settings.IsTechMode;
            }
        }

        #endregion

        #region Methods


        /// <summary>
        /// The preferred status of the ViewModel
        /// </summary>
        public virtual HAStatus? PreferredStatus => null;

        /// <summary>
        /// Unbinding first means calling Start again does not attach the handlers twice.
        /// </summary>
        public sealed override void Start()
        {
            UnBindEvents();
            StartImplementation();
            BindEvents();
            // called last so it doesn't clash with any prior calls to RaisePropertyChanged
            base.Start();
        }

        /// <summary>
        /// PreferredStatus Mute maps to Mute() and Active maps to Activate(). Null or any other
        /// value maps to no action, and then nothing is queued. Example: with PreferredStatus Mute,
        /// an Active left aid and an already muted right aid, only the left one is muted, then the
        /// aggregate properties are raised.
        /// </summary>
        protected virtual void StartImplementation()
        {
            Action<HearingAid> muteActive = null;
            if (PreferredStatus == HAStatus.Mute)
                muteActive = h => h.Mute();
            if (PreferredStatus == HAStatus.Active)
                muteActive = h => h.Activate();
            if (muteActive != null)
                if (PreferredStatus != null)
                {
                    _taskDoer.DoTasks(() =>
                    {
                        foreach (var v in _hearingAidSet.ConnectedHearingAids)
                            if (v.HearingAidStatus != PreferredStatus.Value)
                                muteActive(v);
                        CallAllPropertiesChanged();
                    });
                }
        }

        /// <summary>
        /// Subclasses overriding BindEvents or UnBindEvents should call base so the two handlers
        /// are still attached and detached in pairs.
        /// </summary>
        protected virtual void BindEvents()
        {
            PropertyChanged += RaiseOnAnyPropertyChange;
            _hearingAidSet.StatusChanged += RaiseOnHearingAidSetStatusChanged;
        }

        protected virtual void UnBindEvents()
        {
            PropertyChanged -= RaiseOnAnyPropertyChange;
            _hearingAidSet.StatusChanged -= RaiseOnHearingAidSetStatusChanged;
        }

        #endregion Methods


        #region Properties

        /// <summary>
        /// Gets or sets which hearing aid is selected.
        /// Possible values - null, Left, Right.
        /// When set to null, none of the hearing aids is considered selected.
        /// </summary>
        public virtual audEar? Ear
        {
            get
            {
                return _hearingAidSet.SelectedEar;
            }
            set
            {
                _hearingAidSet.SelectedEar = value;
                RaisePropertyChanged("Ear");
            }
        }

        public BusyState SelectedEarBusyState
        {
            get
            {
                // With no selected ear the result is Unknown, with no lookup. A selected ear that
                // has no entry in Busy makes the dictionary indexer throw KeyNotFoundException.
                return Ear == null ? BusyState.Unknown : _hearingAidSet.Busy[Ear.Value];
            }
        }

        public HAConnection RightConnectionStatus
        {
            get
            {
                return _hearingAidSet[audEar.Right].ConnectionStatus;
            }
        }

        public HAConnection LeftConnectionStatus
        {
            get
            {
                return _hearingAidSet[audEar.Left].ConnectionStatus;
            }
        }

        public HAsConnected HearingAidsConnectionStatus
        {
            get
            {
                // This getter is the only one here that returns a value when the set is null.
                if (_hearingAidSet == null)
                {
                    return HAsConnected.None;
                }

                // Counts connected aids. 0 gives None and 2 gives Both. With exactly one, the left
                // side's connection status decides: Connected gives OnlyLeft, anything else gives
                // OnlyRight. Any other count falls back to None.
                switch (_hearingAidSet.ConnectedHearingAids.Count())
                {
                    case 0:
                        return HAsConnected.None;
                    case 1:
                        return LeftConnectionStatus == HAConnection.Connected ? HAsConnected.OnlyLeft : HAsConnected.OnlyRight;
                    case 2:
                        return HAsConnected.Both;
                    default:
                        return HAsConnected.None;
                }

            }
        }

        public int? LiveProfileNumber
        {
            get
            {
                if (Ear != null)
                {
                    var ha = _hearingAidSet[Ear];
                    // The aid reports a one-based program number, so live program 3 gives profile
                    // 2. No selection, or a selected aid that is not connected, gives null.
                    if (ha.ConnectionStatus == HAConnection.Connected)
                    {
                        // Return live zero-based profile number
                        return ha.LiveProgramNumber - 1;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// We consider only the program which has the lowest number, and ignore the programs in other HAs
        /// </summary>
        public ProgramCode? LiveProgramCode
        {
            get
            {
                // With no connected ear, null is returned instead of whatever the set reports.
                if (!_hearingAidSet.ConnectedEars.Any())
                    return null;

                return _hearingAidSet.LiveProgramCode;
            }
        }

        [ChainProperty("BusyRAM")]
        [ChainProperty("BusyEEPROM")]
        public virtual Dictionary<audEar, BusyState> Busy
        {
            get => _hearingAidSet.Busy;

            set
            {
                // The whole dictionary is replaced rather than changed in place, which is why Save
                // builds new ones with ToDictionary. Raising "Busy" also triggers the command
                // refresh in RaiseOnAnyPropertyChange. SelectedEarBusyState is raised because it
                // reads from this dictionary.
                _hearingAidSet.Busy = value;
                RaisePropertyChanged("Busy");
                RaisePropertyChanged(() => SelectedEarBusyState);
            }
        }

        /// <summary>
        /// Raises the aggregate properties in one pass. StartImplementation calls it after changing
        /// aid statuses, and subclasses can extend the list.
        /// </summary>
        public virtual void CallAllPropertiesChanged()
        {
            RaisePropertyChanged(() => PreferredStatus);
            RaisePropertyChanged(() => LeftConnectionStatus);
            RaisePropertyChanged(() => RightConnectionStatus);
            RaisePropertyChanged(() => HearingAidsConnectionStatus);
            RaisePropertyChanged(() => LiveProgramCode);
            RaisePropertyChanged(() => Busy);
        }

        #endregion


        #region Icommands

        public ICommand ToggleEar
        {
            get =>
                _toggleEar ?? (_toggleEar = new AnalyticMvxCommand(() =>
                    {
                        // Left becomes Right, and any other value, including null, becomes Left.
                        Ear = Ear == audEar.Left ? audEar.Right : audEar.Left;
                        RaisePropertyChanged("Ear");
                    },
                    () =>
                    {
                        // Any busy state above NotBusy blocks toggling; Skip(1).Any() means at least
                        // two aids must be connected.
                        return !Busy.Any(v => v.Value > BusyState.NotBusy) && _hearingAidSet.ConnectedHearingAids.Skip(1).Any();
                    },
                    () => BaseModelAnalyticActions.ToggleEar.ToString(),
                    () => Ear));
        }

        #endregion
 

        #region Save

        /// <summary>
        /// Does nothing when no ear is connected. Otherwise three groups are queued in order: the
        /// write chain, the optional local backup, then the busy reset and save feedback.
        /// </summary>
        public void Save()
        {
            if (_hearingAidSet.ConnectedEars.Any())
            {
                // The mute step fills this local and the restore step reads it. The lambdas share
                // it, so the mute step must run before the restore step.
                IDictionary<audEar, HAStatus> hearingAidState = new Dictionary<audEar, HAStatus>();

                var saveCompleteTimer = TimedEvent.GetTimer(AnalyticTimedCategory.SaveComplete);
                // When a step fails, shows the save error with the exception message, then raises
                // all properties so bindings reread the current state.
                _taskDoer.DoTasks(ex =>
                {
                    _dialogPresenter.ShowDialog(String.Format(StringResources.ErrorWhileSavingMessage, Environment.NewLine, ex.Message));
                    RaiseAllPropertiesChanged();
                    return false;
                }, () => saveCompleteTimer.StartTracking(),
                    // toggle busy
                    () => Busy = Busy.ToDictionary(b => b.Key, b => BusyState.BusyEEPROM),
                    // mute HAs
                    () => StorePreviousStatusAndMute(out hearingAidState),
                    // Write HA
                    () =>
                    {
                        // Subclass hooks surround the write. WillWriteHearingAid runs before it
                        // and HearingAidWritten after it; both are empty here.
                        WillWriteHearingAid();
                        WriteHearingAid();
                        HearingAidWritten();
                    },
                    // restore status
                    () => RestorePreviousStatus(hearingAidState),
                    // save backup
                    () => SaveOnlineBackupIfAllowed(SaveSessionType, applicationMetadata)
                );

                // Queued separately from the write chain, as an asynchronous task on the same task
                // doer.
                if (ShouldCreateAutoLocalBackup)
                {
                    _taskDoer.DoAsyncTasks(async () =>
                    {
                        // Mvx.Resolve, unlike TryResolve, needs FileLocalBackupManager to be
                        // registered.
                        var backupManager = Mvx.Resolve<FileLocalBackupManager>();
                        foreach (HearingAid selectedHA in _hearingAidSet.ConnectedHearingAids)
                        {
                            // Each connected aid gets its own backup, stamped with the current
                            // local time, the tech mode flag and the session type, saved one after
                            // another.
                            await backupManager.SaveAsync(SessionBackupFactory.GetSessionBackup(selectedHA.PlatformModel, selectedHA.EulearDevice, 
                                new SessionInfo(DateTime.Now, IsTechMode, SaveSessionType), applicationMetadata));
                        }
                    });
                }

                // Clears busy for every ear. SavedSuccessfully is then raised with the value
                // WriteHearingAid set, reset to false after 2400 ms and raised again. The reset
                // means a later successful save changes the value again and shows the message
                // again. The Task.Run is not awaited, so the timer step runs without waiting for
                // the reset.
                _taskDoer.DoTasks(
                    // toggle busy
                    () => Busy = Busy.ToDictionary(b => b.Key, b => BusyState.NotBusy),
                    // hack time. after a delay set savedSuccessfully back to false, or the next successful save won't trigger the message.
                    () => Task.Run(async () =>
                    {
                        RaisePropertyChanged("SavedSuccessfully");
                        await Task.Delay(2400);
                        SavedSuccessfully = false;
                        RaisePropertyChanged("SavedSuccessfully");
                    }),
                    () => saveCompleteTimer.EndTrack()
                    );
            }
        }

        private void StorePreviousStatusAndMute(out IDictionary<audEar, HAStatus> hearingAidState)
        {
            // Snapshots each connected side's status before muting, for example {Left: Active,
            // Right: Mute}. RestorePreviousStatus reads this map back.
            hearingAidState = _hearingAidSet.ConnectedSides.ToDictionary(side => side, side => _hearingAidSet[side].HearingAidStatus);

            foreach (var v in _hearingAidSet.ConnectedHearingAids)
                v.Mute();
        }

        private void RestorePreviousStatus(IDictionary<audEar, HAStatus> hearingAidState)
        {
            // Iterates the sides connected at restore time. A side missing from the snapshot makes
            // the lookup throw KeyNotFoundException.
            foreach (var side in _hearingAidSet.ConnectedSides)
            {
                HearingAid ha = _hearingAidSet[side];
                switch (hearingAidState[side])
                {
                    case HAStatus.Active:
                        ha.Activate();
                        break;
                    case HAStatus.Mute:
                        ha.Mute();
                        break;
                    // Statuses other than Active and Mute are left as they are.
                    default: 
                        break;
                }
            }
        }

        protected virtual void WillWriteHearingAid() { }

        private void WriteHearingAid()
        {
            var success = true;
            // Only dirty aids are written, and clean ones count as success. &= does not
            // short-circuit, so every dirty aid is still written, but one failure makes the whole
            // result false. For example, left true and right false gives false.
            foreach (var v in _hearingAidSet.ConnectedHearingAids)
                success &= v.IsDirty ? v.Write() : true;
            SavedSuccessfully = success;
        }

        protected virtual void HearingAidWritten() { }

        /// <summary>
        /// Determines whether this instance can save.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can save; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool CanSave()
        {
            // Busy state values above NotBusy mean an aid is busy; saving also needs at least one
            // connected ear.
            return !Busy.Any(v => v.Value > BusyState.NotBusy) && _hearingAidSet.ConnectedEars.Any();
        }
        #endregion

        #region Backup

        /// <summary>
        /// Session type used when saving backups
        /// </summary>
        public virtual SessionTypeID SaveSessionType => SessionTypeID.Fitting;

        private Task<bool> CanBackup(HearingAidSet hearingAidSet)
        {
            // Throws rather than guessing a choice when no settings service was resolved.
            if (settings == null)
                throw new InvalidOperationException("IHearYou application settings are not available");

            // Once the user has chosen, the stored choice is returned directly. If nothing is
            // stored and there is no dialog presenter, reading .Value on the empty nullable throws
            // InvalidOperationException.
            if (!settings.IsOnlineBackupEnabled.HasValue && _dialogPresenter != null)
            {
                // Wait for dialog result
                return _dialogPresenter.ShowYesNoDialog(String.Format(StringResources.ChooseBackupPromptMessage, Environment.NewLine)).ContinueWith(t =>
                {
                    // Stores the raw answer, so a null answer leaves the setting unset and the
                    // prompt appears again on the next save. The null answer counts as no.
                    settings.IsOnlineBackupEnabled = t.Result;
                    return t.Result ?? false;
                });
            }

            // take the shortcut: no need for task, use FromResult
            return Task.FromResult(settings.IsOnlineBackupEnabled.Value);
        }

        protected void SaveOnlineBackupIfAllowed(SessionTypeID sessionType, ApplicationMetadata metadata)
        {
            // The continuation is not awaited, so this save step finishes before the user answers
            // or any upload completes. A null settings still throws synchronously inside the step.
            CanBackup(_hearingAidSet).ContinueWith(async t =>
            {
                if (t.Result)
                {
                    // can proceed with backups - OK chosen
                    foreach (var v in _hearingAidSet.ConnectedHearingAids)
                        await ServerInteraction.PerformBackUp(sessionType, v, IsTechMode, metadata);
                }
            });
        }
        #endregion

        #region Errors


        protected static IOException AsDisconnectionException(Exception ex)
        {
            // Matches the exception itself or its direct inner exception when either is an
            // IOException. Deeper nesting, or a null exception, gives null.
            return ex as IOException ?? ex?.InnerException as IOException;
        }

        /// <summary>
        /// Returns true only after the disconnect has been handled, so callers can fall back to
        /// their own error handling on false.
        /// </summary>
        public static bool DidHandleDisconnect(Exception ex)
        {
            var castedEx = AsDisconnectionException(ex);
            if (castedEx != null)
            {
                HandleDisconnect(castedEx);
                return true;
            } 
            return false;
        }

        private static void HandleDisconnect(IOException ex)
        {
            IDialogPresenter dialogPresenter;
            IStringResources stringResources;
            // The dialog appears only when both services resolve. The disconnect, analytics event
            // and navigation below still run when they do not.
            if (Mvx.TryResolve(out dialogPresenter) && Mvx.TryResolve(out stringResources))
            {
                // The more specific exception type selects the hearing aid message; any other
                // IOException gets the other message.
                if (ex is HearingAidDisconnectionException)
                {
                    dialogPresenter.ShowDialog(stringResources.ErrorUnexpectedHearingAidDisconnection);
                }
                else // devices should be disconnected as well
                {
                    dialogPresenter.ShowDialog(stringResources.ErrorUnexpectedIncusDisconnection);
                }
            }

            HearingAidSet hearingAidSet;
            // The method is static and has no instance set, so the set is resolved from the
            // container.
            if (Mvx.TryResolve(out hearingAidSet))
            {
                hearingAidSet.Disconnect();
            }

            AnalyticTracker.SendEvent(AnalyticEventCategory.Connection, HomeScreenAnalyticActions.AccidentalDisconnect.ToString());

            // no one subscribing to the event (the app is still in the main screen), back to home screen
            
            IMvxViewDispatcher dispatcher;
            if (Mvx.TryResolve(out dispatcher))
            {
                // Sends the user to HomeViewModel with sidebar navigation through the dispatcher,
                // because a static method cannot use the instance ShowViewModel.
                dispatcher.ShowViewModel(new MvxViewModelRequest(typeof(HomeViewModel),
                    DORRAVELBundle.GetBundle(PrimaryNavigation.Sidebar), null, null));
            }
        }

        #endregion

        #region Analytics Support

        protected void PostFinalAnalyticConnectionData()
        {
            // The model metric is sent once for all connected aids. After that, each aid sends a
            // model event carrying its ear as an integer, and a program count event.
            if (_hearingAidSet.ConnectedEars.Any())
            {
                AnalyticTracker.SetModelMetric(_hearingAidSet.ConnectedHearingAids.Select(arg => arg.PlatformModel));
            }

            foreach (HearingAid selectedHA in _hearingAidSet.ConnectedHearingAids)
            {
                AnalyticTracker.SendEvent(AnalyticEventCategory.Connection,
                    HomeScreenAnalyticActions.ModelConnected.ToString(), selectedHA.PlatformModel.DebugName,
                    (int) selectedHA.Ear);

                AnalyticTracker.SendEvent(AnalyticEventCategory.Connection, 
                    HomeScreenAnalyticActions.NumberOfPrograms.ToString(), label: selectedHA.NumPrograms.ToString());
            }
        }

        #endregion Analytics Support

        /// <summary>
        /// Detaches both handlers, so command refreshes stop until Start binds them again.
        /// </summary>
        public virtual void ViewIsHiding()
        {
            UnBindEvents();
        }
    }
}
