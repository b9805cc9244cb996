/*
 * Drives the home screen that connects and disconnects a programmer device and the hearing aids
 * behind it, and exposes connection and per-ear state for binding. A connect is split into three
 * task-doer calls: mark both ears and the connection busy, check the programmer battery and
 * firmware, then bind the aids, check their calibration and ear placement, and hand over to
 * FinaliseConnection. BluetoothState, the Busy dictionary and the hearing aid set are the shared
 * state, and their setters and event handlers send out property and can-execute notifications.
 * BindEvents and UnBindEvents add and remove the same four handlers. Two nested EarStateViewModel
 * instances derive the left and right display state from this parent.
 */
using DORRAVEL.Comms.Managed;
using DORRAVEL.IHearYou.Core.Analytics;
using DORRAVEL.IHearYou.Core.DataModel;
using static DORRAVEL.IHearYou.Core.DataModel.CalibrationValidation;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.Helpers.Extensions;
using DORRAVEL.IHearYou.Core.Models;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Crashlytics;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Helpers.Extensions;
using DORRAVEL.IHearYou4.Core.ViewModels;
using DORRAVEL.Models.Device;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class HomeViewModel : DorravelHearingAidViewModel
    {
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.HomeScreen;

        /// <summary>
        /// Backing fields for the two help-screen commands, created on first read of their
        /// properties and reused afterwards.
        /// </summary>
        MvxCommand _showConnectionHelpScreen, _showBalanceLoudnessTutorialScreen;

        #region Services

        /// <summary>
        /// Supplies the Bluetooth-on flag used by ToggleConnection, the search for an available
        /// programmer, and the reconnect after a firmware upgrade.
        /// </summary>
        private IHearYou4.Core.Models.ConnectionModel Connectionmodel { get; }

        #endregion Services

        public HomeViewModel(IHearYou4.Core.Models.ConnectionModel connectionModel, DataModel.HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, ICommsAdapter bluetoothAdapter, IStringResources stringResources, IncusUsageStore incusUsageStore)
            : base(data, taskDoer, dialogPresenter, stringResources)
        {
            // The adapter is stored before ToggleConnection is built because its can-execute check
            // reads IsAvailable.
            BluetoothAdapter = bluetoothAdapter ?? throw new ArgumentNullException(nameof(bluetoothAdapter));
            IncusUsageStore = incusUsageStore ?? throw new ArgumentNullException(nameof(incusUsageStore));

            ProgramProfileView = new CreateProgramViewModel(data, taskDoer, dialogPresenter, stringResources);

            Connectionmodel = connectionModel ?? throw new ArgumentNullException(nameof(connectionModel));
            // Each press connects or disconnects, depending on whether either ear is ready at that
            // moment.
            ToggleConnection = new AnalyticMvxCommand(() =>
            {
                if (AnyEarReady)
                {
                    Disconnect();
                }
                else
                {
                    AcquireBluetoothDevice();
                }
            }, () =>
            {
                // The command is enabled only when no connect or disconnect is in progress,
                // Bluetooth is switched on and the adapter is available. Changes to any of these
                // must be followed by RaiseCanExecuteChanged, which the event handlers below do.
                return (BluetoothState != Models.DeviceState.Busy) && Connectionmodel.IsBluetoothTurnedOn && bluetoothAdapter.IsAvailable;
            }, () =>
            {
                // The analytics label is chosen when the command runs, so it reflects the state
                // before the toggle.
                return AnyEarReady ? HomeScreenAnalyticActions.DisconnectClicked.ToString() : HomeScreenAnalyticActions.ConnectClicked.ToString();
            });

            // Both ear view models take this instance as parent and subscribe to its events from
            // inside their own constructors.
            LeftViewModel = new EarStateViewModel(this, audEar.Left);
            RightViewModel = new EarStateViewModel(this, audEar.Right);
        }

        #region Program Profile

        public CreateProgramViewModel ProgramProfileView { get; }

        #endregion Program Profile

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);

            // This applies only when the bundle carries an acquired-device address and no aid is
            // connected yet. A return from device selection while aids are still connected does
            // nothing here.
            if (parameters.Data.ContainsKey(BluetoothManagementViewModel.AcquiredBluetoothDeviceKey) && !_hearingAidSet.ConnectedHearingAids.Any())
            {
                var device = BluetoothAdapter.CurrentlyConnectedDevice;
                // The address passed back must equal the adapter's current device. A different
                // address throws instead of connecting to a device the user did not pick.
                if (parameters.Data[BluetoothManagementViewModel.AcquiredBluetoothDeviceKey] != device.Address)
                {
                    throw new InvalidOperationException("Bluetooth selection dialog returned a device address which doesn't match the currently-selected device");
                }
                ConnectHearingAids(device);
            }
        }

        /// <summary>
        /// The profile view is started before the base start, and the can-execute state is
        /// refreshed before BluetoothState is recomputed from the current busy flags. This replaces
        /// whatever value was left from an earlier session.
        /// </summary>
        protected override void StartImplementation()
        {
            ProgramProfileView.Start();

            base.StartImplementation();
            ToggleConnection.RaiseCanExecuteChanged();

            BluetoothState = GetAmbientDeviceState();
        }

        private Models.DeviceState GetAmbientDeviceState()
        {
            // Any ear that is busy makes the whole programmer appear busy; Unknown (no aid yet) is not busy.
            if (Busy.Values.Any((arg) => arg > BusyState.NotBusy))
            {
                return Models.DeviceState.Busy;
            }
            return AnyEarReady ? Models.DeviceState.Connected : Models.DeviceState.Disconnected;
        }

        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            _hearingAidSet.BusyChanged -= HearingAidSetBusyChanged;
            _hearingAidSet.StatusChanged -= HearingAidSetStatusChanged;
            PropertyChanged -= PropertyUpdated;
            // The adapter raises change events only if it implements INotifyPropertyChanged;
            // otherwise ToggleConnection is refreshed only through the other handlers.
            if (BluetoothAdapter is INotifyPropertyChanged notifyPropertyChanged)
            {
                // Cannot set event in constructor as its a disposable Bluetooth object created by mvx, therefore global instance will be disposed hence it will not be available to nofity
                notifyPropertyChanged.PropertyChanged -= BluetoothAdapterPropertyChanged;
            }
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            _hearingAidSet.BusyChanged += HearingAidSetBusyChanged;
            _hearingAidSet.StatusChanged += HearingAidSetStatusChanged;
            PropertyChanged += PropertyUpdated;
            if (BluetoothAdapter is INotifyPropertyChanged notifyPropertyChanged)
            {
                // Cannot set event in constructor as its a disposable Bluetooth object created by mvx, therefore global instance will be disposed hence it will not be available to nofity
                notifyPropertyChanged.PropertyChanged += BluetoothAdapterPropertyChanged;
            }
        }

        /// <summary>
        /// A busy change can flip BluetoothState between Busy and Connected or Disconnected, so the
        /// state is recomputed first and then every command and bound value that depends on it is
        /// refreshed.
        /// </summary>
        private void HearingAidSetBusyChanged(object sender, EventArgs e)
        {
            BluetoothState = GetAmbientDeviceState();
            ToggleConnection.RaiseCanExecuteChanged();
            ShowBalanceLoudnessTutorialScreen.RaiseCanExecuteChanged();
            ShowConnectionHelpScreen.RaiseCanExecuteChanged();
            RaisePropertyChanged(() => Busy);
            RaisePropertyChanged(() => LiveProgramCode);
        }

        /// <summary>
        /// Any adapter property change may alter IsAvailable or the Bluetooth-on flag, so the
        /// toggle's enabled state is rechecked whatever the property name.
        /// </summary>
        private void BluetoothAdapterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ToggleConnection.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A status change can change which aids are connected and which ear each reports. Client
        /// name, serial numbers, side ears and readiness are all raised again.
        /// </summary>
        private void HearingAidSetStatusChanged(object sender, EventArgs e)
        {
            ProgramProfileView.CallAllPropertiesChanged();
            RaisePropertyChanged(() => LeftSideEar);
            RaisePropertyChanged(() => RightSideEar);
            RaiseHearingAidInfoPropertyChanged();
            RaiseEarReadyPropertyChanged();
        }

        private void PropertyUpdated(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means all properties changed, so it also refreshes the
            // toggle.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(BluetoothState))
            {
                ToggleConnection.RaiseCanExecuteChanged();
            }
        }

        #region HelpScreens

        public MvxCommand ShowConnectionHelpScreen => _showConnectionHelpScreen = _showConnectionHelpScreen ?? new AnalyticMvxCommand(
            () => ShowViewModel(typeof(ConnectionHelpGetStartedViewModel), PrimaryNavigation.ConnectionHelp, null),
            HomeScreenAnalyticActions.ConnectionTutorialClicked.ToString());

        /// <summary>
        /// Opens the stimulate screen with a bundle entry that sets its tutorial starting stage.
        /// The command is enabled only while BalanceLoudnessRequired holds.
        /// </summary>
        public MvxCommand ShowBalanceLoudnessTutorialScreen => _showBalanceLoudnessTutorialScreen = _showBalanceLoudnessTutorialScreen ?? new AnalyticMvxCommand(
            () => ShowViewModel(
                typeof(StimulateViewModel),
                PrimaryNavigation.Sidebar,
                new MvxBundle(new Dictionary<string, string>()
                {
                    { "BalanceLoudnessTutorialState", "WelcomeSkipStage" },
                })
            ),
            () => BalanceLoudnessRequired,
            HomeScreenAnalyticActions.BalanceLoudnessTutorialClicked.ToString());
        #endregion

        #region Incus
        /// <summary>
        /// True only when connected, at least one ear is ready and some connected aid has a
        /// LoudnessBalancingCounter below 1. For example, counters of 0 and 3 give true, while 2
        /// and 3 give false.
        /// </summary>
        public bool BalanceLoudnessRequired => BluetoothState == Models.DeviceState.Connected && AnyEarReady && _hearingAidSet.ConnectedHearingAids.Any(
            ha => ha.LoudnessBalancingCounter < 1
         );

        public ICommsAdapter BluetoothAdapter { get; }

        public IncusUsageStore IncusUsageStore { get; }
        #endregion


        public override HAStatus? PreferredStatus => HAStatus.Active;

        /// <summary>
        /// The value depends on how many ears are connected. One ear gives that aid's name. Two
        /// ears give the shared name if both match, otherwise "Left: A" and "Right: B" on two
        /// lines. Zero, or any other count, gives an empty string.
        /// </summary>
        private string _hearingAidClientName
        {
            get
            {
                var clientName = "";
                switch (_hearingAidSet.ConnectedEars.Count())
                {
                    case 1:
                        clientName = _hearingAidSet.ConnectedHearingAids.First().ClientName;
                        break;
                    case 2:
                        var leftHearingAidClientName = _hearingAidSet[audEar.Left].ClientName;
                        var rightHearingAidClientName = _hearingAidSet[audEar.Right].ClientName;
                        clientName = leftHearingAidClientName.Equals(rightHearingAidClientName) ? leftHearingAidClientName :
                            $"Left: {leftHearingAidClientName}\nRight: {rightHearingAidClientName}";
                        break;
                }

                return clientName;
            }
        }

        public string HearingAidClientName
        {
            get { return _hearingAidClientName; }
        }

        public string HearingAidLeftSerialNumber
        {
            get { return HearingAidSerialInfo(audEar.Left); }
        }

        public string HearingAidRightSerialNumber
        {
            get { return HearingAidSerialInfo(audEar.Right); }
        }

        private string HearingAidSerialInfo(audEar ear)
        {
            var serialinfo = "";
            // Serial and model are shown only when the status equals Connected. Other statuses
            // give an empty string, unlike EarStateViewModel, which accepts Connected or higher.
            if (_hearingAidSet[ear].ConnectionStatus == HAConnection.Connected)
            {
                serialinfo = $"{_hearingAidSet[ear].Serial}\n" +
                    $"{_hearingAidSet[ear].PlatformModel.MarketingModel.UIString()}";
            }

            return serialinfo;
        }

        /// <summary>
        /// Readiness comes from the two EarStateViewModel instances, so it follows their
        /// Connected-or-higher rule.
        /// </summary>
        public bool AnyEarReady => LeftEarReady || RightEarReady;

        #region ConnectDisconnect

        public MvxCommand ToggleConnection { get; }

        #region Connect

        /// <summary>
        /// BluetoothState is set to Busy in its own task before the async search, so the toggle is
        /// disabled while the search runs.
        /// </summary>
        private void AcquireBluetoothDevice()
        {
            _taskDoer.DoTasks(
                () => BluetoothState = Models.DeviceState.Busy
            );

            _taskDoer.DoAsyncTasks(
                async () =>
                {
                    // Any session still attached to a programmer is dropped before searching, so a
                    // new connect starts from a disconnected set.
                    DisconnectIfIncusUnavailable();
                    var incus = await Connectionmodel.GetAvailableIncusAsync();
                    if (incus != null)
                    {
                        ConnectHearingAids(incus);
                    }
                    else
                    {
                        AnalyticTracker.SendEvent(AnalyticEventCategory.Connection, HomeScreenAnalyticActions.NoIncusFound.ToString());
                        // When no programmer is found, the registered missing-device strategy
                        // decides what the user sees, and the state is set to None.
                        Mvx.Resolve<IBluetoothMissingHandlerStrategy>().ExecuteMissingHandlerStrategy(BluetoothAdapter);
                        BluetoothState = Models.DeviceState.None;
                    }
                }
            );
        }

        /// <summary>
        /// Bind the relevant IHA instance to the HearingAid objects, the objects will then
        ///  live-update as we poll the IHA.
        ///
        /// We will also poll the IHA for its state so we know whether we are in "program"
        ///  or "run" mode.
        /// </summary>
        /// <note type="note">
        /// It is true that the complexity here is somewhat unpleasing but in order
        ///  to protect the HA from being locked off we must do the reads before the
        ///  writes which makes this seem a bit ... clunky
        /// </note>
        public void ConnectHearingAids(ICommsDevice device)
        {
            // The timer is ended on every exit below that drops the connection and at the end of
            // FinaliseConnection, so connect timing is reported once per attempt along those
            // paths.
            var connectTimer = TimedEvent.StartNew(AnalyticTimedCategory.Connect);
            // This is captured by the async step and read by the final step. It stays null when
            // the battery check fails, which makes the final step return without connecting.
            ICommsDevice updatedCommsDevice = null;

            _taskDoer.DoTasks(
                    () => AnalyticTracker.StartAnalyticSession(),
                    () =>
                    {
                        // Both ears are marked busy before any device traffic, so
                        // GetAmbientDeviceState and both ear view models show busy from the start.
                        Busy[audEar.Right] = BusyState.BusyRAM;
                        Busy[audEar.Left] = BusyState.BusyRAM;
                        BluetoothState = Models.DeviceState.Busy;
                    }
                );

            _taskDoer.DoAsyncTasks(
                    (ex) =>
                    {
                        // This handler returns true only for a timeout, after showing the
                        // unexpected-disconnection dialog. Every other exception returns false.
                        if (ex is TimeoutException)
                        {
                            _dialogPresenter.ShowDialog(StringResources.ErrorUnexpectedIncusDisconnection);
                            return true;
                        }
                        return false;
                    },
                    async () =>
                    {
                        // A failed battery check disconnects and returns before the firmware step,
                        // leaving updatedCommsDevice null.
                        if (!IsIncusBatteryOK(new Incus(device), _dialogPresenter))
                        {
                            AnalyticTracker.SendEvent(AnalyticEventCategory.Connection, HomeScreenAnalyticActions.IncusBatteryLow.ToString());
                            connectTimer.EndTrack();
                            Disconnect();
                            return;
                        }

                        // After an upgrade this is the reconnected device, not the one passed in,
                        // and only this value is used for binding and the usage record.
                        updatedCommsDevice = await EnsureLatestDeviceFirmware(device);
                    }
                );

            _taskDoer.DoTasks(
                    (ex) =>
                    {
                        var message = ex.Message;
                        var continuing = false;

                        // Communication-level error codes map to a communication message, and
                        // every other code maps to the general connection message. In both cases
                        // continuing stays false.
                        if (ex is AhpException ahpEx)
                        {
                            switch (ahpEx.ErrorCode)
                            {
                                case AhpReturnCode.Unexpected:
                                case AhpReturnCode.UnknownError:
                                case AhpReturnCode.ModuleRejectedModuleDevice:
                                case AhpReturnCode.DeviceBusy:
                                case AhpReturnCode.IsBufferOverflow:
                                    message = StringResources.ErrorInCommunication;
                                    break;

                                default:
                                    message = StringResources.ErrorGeneralConnection;
                                    break;
                            }
                        }
                        else if (ex.InnerException is CalibrationException)
                        {
                            // In tech mode a calibration exception keeps the exception's own
                            // message.
                            if (!IsTechMode)
                            {
                                message = StringResources.ErrorBadHearingAidSetting;
                                continuing = false;
                            }
                        }

                        else
                        {
                            // Add additional known exceptions difference here to decipher proper message.
                            if (ex.InnerException is InvalidOperationException &&
                                (ex.InnerException.Message.Contains("SDA") &&
                                 ex.InnerException.Message.Contains("Ezairo")))
                            {
                                message = StringResources.ErrorVoyageurEzairoIncompatible;
                                continuing = true;
                            }
                            else
                            {
                                message = StringResources.ErrorUnknownConnection;
                            }
                        }
                        // Whatever the error, connection state and both busy flags are reset and
                        // all properties are raised, so the screen does not stay busy.
                        BluetoothState = Models.DeviceState.None;
                        Busy[audEar.Right] = BusyState.NotBusy;
                        Busy[audEar.Left] = BusyState.NotBusy;
                        this.RaiseAllPropertiesChanged();

                        // Exceptions that AsDisconnectionException recognises get no dialog from
                        // this handler.
                        if (AsDisconnectionException(ex) == null)
                        {
                            _dialogPresenter.ShowDialog(message);
                        }

                        return continuing;
                    },
                    () =>
                    {
                        if (updatedCommsDevice == null)
                        {
                            return;
                        }
                        _hearingAidSet.Connect(updatedCommsDevice);

                        // Binding found no aid behind the programmer, so the analytics session is
                        // closed here and the user is told before disconnecting.
                        if (!_hearingAidSet.ConnectedHearingAids.Any())
                        {
                            AnalyticTracker.SendEvent(AnalyticEventCategory.Connection, HomeScreenAnalyticActions.NoHAfound.ToString());
                            AnalyticTracker.EndAnalyticSession();
                            _dialogPresenter.ShowDialog(StringResources.ErrorNoHearingAidsPresent);
                            BluetoothState = Models.DeviceState.Disconnected;
                            // The connection is dropped, which clears the busy flags, and goes no
                            // further.
                            connectTimer.EndTrack();
                            Disconnect();
                            return;
                        }

                        // A failed calibration check in tech mode only shows the failure text and
                        // the connection carries on. In the normal mode the connection is dropped
                        // and goes no further. Both paths send a crash report.
                        if (_hearingAidSet.ConnectedHearingAids.Any((ha) => !ha.CalibrationValidation.IsCalibrationValid))
                        {
                            // Only the first aid that fails calibration is named in the dialog and
                            // the crash report.
                            var badCalibrationAid = _hearingAidSet.ConnectedHearingAids.FirstOrDefault((ha) => !ha.CalibrationValidation.IsCalibrationValid);
                            if (IsTechMode)
                            {
                                _dialogPresenter.ShowDialog(string.Format(StringResources.ErrorBadHearingAidSettingTechMode, badCalibrationAid.CalibrationValidation.CalibrationValidationFailureMessage));
                            }
                            else
                            {
                                _dialogPresenter.ShowDialog(StringResources.ErrorBadHearingAidSetting);
                                connectTimer.EndTrack();
                                Disconnect();
                            }

                            // A crash report is sent only if a reporter is registered; if it is
                            // not, nothing is reported.
                            if (Mvx.TryResolve<CoreCrashReporter>(out var crashReporter))
                            {
                                crashReporter.ReportException(new DataMisalignedException("Serial-" + badCalibrationAid.Serial + ": " + badCalibrationAid.CalibrationValidation.CalibrationValidationFailureMessage));
                            }

                            if (!IsTechMode)
                            {
                                return;
                            }
                        }

                        // This marks the connection as Connected before the ear-mismatch check and
                        // the final activation run.
                        BluetoothState = Models.DeviceState.Connected;

                        if (_hearingAidSet.ConnectedHearingAids.Any())
                        {
                            // Records the programmer address, the current local time and the
                            // marketing model of each connected aid.
                            var record = new IncusUsageRecord(updatedCommsDevice.Address, DateTime.Now, _hearingAidSet.ConnectedHearingAids.Select((s) => s.PlatformModel.MarketingModel));
                            IncusUsageStore.UpdateUsageRecord(record);
                        }

                        // An ear is mismatched when an aid is connected on that side but reports
                        // the other ear. This query is lazy and is evaluated again on each Any and
                        // First call.
                        var mismatchedConnections = AudEarEnumerables.BothEars.Where(
                            (ear) => _hearingAidSet[ear].ConnectionStatus == HAConnection.Connected && _hearingAidSet[ear].Ear != ear
                        );

                        // With a mismatch the user chooses between disconnecting (true) and
                        // continuing (false). With no mismatch, a completed false task lets the
                        // flow go straight on.
                        var checkForMismatch = mismatchedConnections.Any() ? _dialogPresenter.ShowDialog<bool>(
                            null,
                            string.Format(StringResources.ErrorHearingAidEarDoesntMatchConnection, Environment.NewLine, _hearingAidSet[mismatchedConnections.First()].Ear, mismatchedConnections.First()),
                            Tuple.Create<string, bool>(StringResources.ButtonDisconnectAndReattach, true),
                            Tuple.Create<string, bool>(StringResources.ButtonContinueAnyway, false)) :
                            Task.FromResult(false);

                        // This continuation runs after the dialog closes. Choosing disconnect ends
                        // the attempt; otherwise any mismatch is logged and FinaliseConnection
                        // runs.
                        checkForMismatch.ContinueWith(
                            (t) =>
                            {
                                if (t.Result)
                                {
                                    AnalyticTracker.SendEvent(AnalyticEventCategory.Connection, HomeScreenAnalyticActions.HAwrongConnected.ToString(), label: HomeScreenAnalyticActions.DisconnectClickedForWrongHAConnected.ToString());
                                    connectTimer.EndTrack();
                                    Disconnect();
                                    return;
                                }
                                else
                                {
                                    if (mismatchedConnections.Any())
                                    {
                                        AnalyticTracker.SendEvent(AnalyticEventCategory.Connection, HomeScreenAnalyticActions.HAwrongConnected.ToString(), label: HomeScreenAnalyticActions.ContinueClickedForWrongHAConnected.ToString());
                                    }
                                }

                                FinaliseConnection(connectTimer);
                            }
                        );
                    }
                );
        }

        /// <summary>
        /// Runs as five steps: activate aids, clear busy flags, set Connected, refresh bindings,
        /// then send analytics. Busy is cleared and BusyChanged raised before BluetoothState
        /// becomes Connected, so the recomputed ambient state is no longer Busy.
        /// </summary>
        public void FinaliseConnection(TimedEvent timer)
        {
            _taskDoer.DoTasks(
                () =>
                {
                    foreach (var connectedHearingAid in _hearingAidSet.ConnectedHearingAids)
                    {
                        // Each connected aid is stimulated and then activated, one aid at a time.
                        connectedHearingAid.Stimulate(1500, 5);
                        connectedHearingAid.Activate();
                    }

                    // The selected ear becomes the first connected side, or the enum default when
                    // none is connected.
                    Ear = _hearingAidSet.ConnectedSides.FirstOrDefault();
                    RaisePropertyChanged(() => ConnectedEars);
                },
                () =>
                {
                    foreach (var ear in AudEarEnumerables.BothEars)
                    {
                        Busy[ear] = BusyState.NotBusy;
                    }
                    // Setting single dictionary entries does not pass through the Busy setter, so
                    // the set's BusyChanged event is raised by hand to notify listeners.
                    _hearingAidSet.RaiseBusyChanged();
                },
                () => BluetoothState = Models.DeviceState.Connected,
                () => CallAllPropertiesChanged(),
                () =>
                {
                    PostFinalAnalyticConnectionData();
                    timer.EndTrack();
                }
            );
        }

        /// <summary>
        /// If the voltage cannot be read, the check fails without a dialog. From 0.9 up to just
        /// below 1.1 it shows the critical warning and fails. From 1.1 up to just below 1.2 it
        /// shows the low warning and passes. At 1.2 and above it passes silently.
        /// </summary>
        private bool IsIncusBatteryOK(Incus programmer, IDialogPresenter dialogPresenter)
        {
            if (!programmer.TryGetBatteryVoltage(out double voltage))
            {
                return false;
            }

            // Readings below 0.9 pass the check without a warning.
            if (voltage < 0.9)
            {
                return true;
            }
            else if (voltage < 1.1)
            {
                dialogPresenter.ShowDialog(StringResources.IncusCriticalBatteryWarning);
                return false;
            }
            else if (voltage < 1.2)
            {
                dialogPresenter.ShowDialog(StringResources.IncusLowBatteryWarning);
                return true;
            }

            return true;
        }

        private async Task<ICommsDevice> EnsureLatestDeviceFirmware(ICommsDevice connectedDevice)
        {
            BlockingBusyReason = BlockingReason.Notblocking;
            var connectedProgrammer = new Incus(connectedDevice);
            // Firmware progress drives the blocking overlay: Transferring shows writing, Verifying
            // shows verifying, and any other status clears it.
            var progress = new Progress<(FirmwareStatus, int)>((arg) =>
            {
                BlockingBusyReason = arg.Item1 == FirmwareStatus.Transferring ? BlockingReason.WritingFirmware :
                arg.Item1 == FirmwareStatus.Verifying ? BlockingReason.VerifyingFirmware : BlockingReason.Notblocking;
            });
            // When an upgrade was performed, the programmer reboots, so the method waits for a
            // reconnection and returns that device. The finally block disposes the wrapper and
            // clears the overlay even if reconnection throws.
            if (connectedProgrammer.EnsureFirmwareUpgraded(progress))
            {
                AnalyticTracker.SendEvent(AnalyticEventCategory.Connection, HomeScreenAnalyticActions.IncusUpdated.ToString());
                BlockingBusyReason = BlockingReason.IncusRebooting;
                try
                {
                    return await Connectionmodel.ReconnectAfterDisconnection(connectedDevice);
                }
                finally
                {
                    connectedProgrammer?.Dispose();
                    BlockingBusyReason = BlockingReason.Notblocking;
                }
            }
            else
            {
                // With no upgrade, the wrapper is disposed and the original device is returned
                // unchanged.
                connectedProgrammer?.Dispose();
                return connectedDevice;
            }
        }

        #endregion Connect

        #region Disconnect

        public void Disconnect()
        {
            // Disconnects the hearing aid set first, then resets state to None, clears both busy
            // flags and refreshes every binding.
            _taskDoer.DoTasks(
                () => _hearingAidSet.Disconnect(),
                () =>
                {
                    BluetoothState = Models.DeviceState.None;
                    Busy[audEar.Right] = BusyState.NotBusy;
                    Busy[audEar.Left] = BusyState.NotBusy;
                    CallAllPropertiesChanged();
                }
            );
        }

        public void DisconnectIfIncusUnavailable()
        {
            // Disconnects only when the adapter reports a current device; otherwise this does
            // nothing.
            if (BluetoothAdapter.CurrentlyConnectedDevice != null)
            {
                Disconnect();
            }
        }

        #endregion Disconnect

        #endregion ConnectDisconnect

        #region Bindings

        #region EarState

        public IEnumerable<audEar> ConnectedEars => _hearingAidSet.ConnectedEars;

        public EarStateViewModel LeftViewModel { get; }
        [ChainProperty("HearingAids")]
        public bool LeftEarReady => LeftViewModel.IsSideConnected;
        [ChainProperty("HearingAids")]
        public int LeftEarState => LeftViewModel.StateNumber;
        [ChainProperty("HearingAids")]
        public audEar LeftSideEar => LeftViewModel.Ear;

        public EarStateViewModel RightViewModel { get; }
        [ChainProperty("HearingAids")]
        public bool RightEarReady => RightViewModel.IsSideConnected;
        [ChainProperty("HearingAids")]
        public int RightEarState => RightViewModel.StateNumber;
        [ChainProperty("HearingAids")]
        public audEar RightSideEar => RightViewModel.Ear;

        /// <summary>
        /// Derives one side's display state from the parent's busy flags, BluetoothState and
        /// hearing aid set, and forwards the parent's events as property changes of its own.
        /// </summary>
        public class EarStateViewModel : INotifyPropertyChanged
        {
            private readonly HomeViewModel parent;

            public EarStateViewModel(HomeViewModel parent, audEar side)
            {
                this.parent = parent;
                Side = side;

                // Every named change of another property also announces StateNumber, since
                // StateNumber depends on them. Skipping StateNumber itself stops the handler from
                // raising itself forever.
                PropertyChanged += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != nameof(StateNumber))
                    {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StateNumber)));
                    }
                };

                // These handlers subscribe to the parent in the constructor and are not removed by
                // the parent's UnBindEvents.
                parent._hearingAidSet.BusyChanged += (sender, e) =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSideBusy)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsParentBusy)));
                };

                parent._hearingAidSet.StatusChanged += (sender, e) =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Ear)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSideConnected)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsParentBusy)));
                };

                parent.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(BluetoothState))
                    {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBluetoothBusy)));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsParentBusy)));
                    }
                };
            }

            public audEar Side { get; }

            #region Busy

            /// <summary>
            /// This reads the parent's BluetoothState getter, so an unavailable adapter counts as
            /// not busy.
            /// </summary>
            public bool IsBluetoothBusy => parent.BluetoothState == Models.DeviceState.Busy;

            public bool IsSideBusy => parent.Busy[Side] != BusyState.NotBusy;

            /// <summary>
            /// The side counts as busy when the connection is busy or when either ear, not just
            /// this side, has a busy flag set.
            /// </summary>
            public bool IsParentBusy => IsBluetoothBusy || parent.Busy.Any((b) => b.Value != BusyState.NotBusy);

            /// <summary>
            /// An aid counts for this side once it is at least Connected. This relies on the
            /// HAConnection values being ordered.
            /// </summary>
            public HearingAid HearingAid => parent._hearingAidSet[Side] is var ha && (ha.ConnectionStatus >= HAConnection.Connected) ? ha : null;

            public bool IsSideConnected => HearingAid != null;

            #endregion Busy

            /// <summary>
            /// 1 means busy anywhere, 2 means connected on this side, and 0 means idle and not
            /// connected. For example, during a connect both sides show 1; afterwards a side with
            /// an aid shows 2 and an empty side shows 0.
            /// </summary>
            public int StateNumber => IsParentBusy ? 1 : IsSideConnected ? 2 : 0;

            /// <summary>
            /// Shows the ear that the aid reports, which can differ from Side when an aid is on the
            /// wrong side, and falls back to Side when no aid is connected.
            /// </summary>
            public audEar Ear => HearingAid?.Ear ?? Side;

            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion INotifyPropertyChanged
        }

        #endregion EarState

        [ChainProperty("HearingAids")]
        public string BluetoothLabel
        {
            // Shows the disconnect label while either ear is ready, otherwise the connect label,
            // matching what ToggleConnection will do.
            get { return (LeftEarReady || RightEarReady) ? StringResources.ButtonLabelDisconnect : StringResources.ButtonLabelConnect; }
        }

        private Models.DeviceState _bluetoothState = Models.DeviceState.Disconnected;
        public Models.DeviceState BluetoothState
        {
            get
            {
                try
                {
                    // If the adapter is unavailable or its check throws, the getter reports None
                    // whatever value is stored. Commands and ear states then treat the connection
                    // as absent.
                    return BluetoothAdapter.IsAvailable ? _bluetoothState : Models.DeviceState.None;
                }
                catch
                {
                    return Models.DeviceState.None;
                }
            }
            set
            {
                // The profile view is told to hide only on a change into None from another state,
                // not when None is set again.
                if ((value == Models.DeviceState.None) && (_bluetoothState != Models.DeviceState.None))
                {
                    ProgramProfileView.ViewIsHiding();
                }
                _bluetoothState = value;
                RaisePropertyChanged(() => BluetoothState);
                RaiseEarStatePropertyChanged();
                RaiseEarReadyPropertyChanged();
            }
        }

        public bool IsAvailable => BluetoothAdapter.IsAvailable;

        private BlockingReason blockingBusyReason = BlockingReason.Notblocking;

        /// <summary>
        /// The blocking overlay is shown for any reason other than Notblocking; the
        /// BlockingBusyReason setter raises this flag together with the reason.
        /// </summary>
        public bool ShouldShowBlockingBusyView => BlockingBusyReason != BlockingReason.Notblocking;

        public BlockingReason BlockingBusyReason
        {
            get => blockingBusyReason;
            set
            {
                blockingBusyReason = value;
                RaisePropertyChanged(() => BlockingBusyReason);
                RaisePropertyChanged(() => ShouldShowBlockingBusyView);
            }
        }

        #endregion Bindings

        /// <summary>
        /// Refreshes the base properties, the program profile, all three commands and every
        /// connection, ear and info binding in one call. Disconnect and FinaliseConnection use it
        /// after changing state.
        /// </summary>
        public override void CallAllPropertiesChanged()
        {
            base.CallAllPropertiesChanged();

            ProgramProfileView.CallAllPropertiesChanged();

            RaisePropertyChanged(() => ToggleConnection);
            ToggleConnection.RaiseCanExecuteChanged();
            ShowBalanceLoudnessTutorialScreen.RaiseCanExecuteChanged();
            ShowConnectionHelpScreen.RaiseCanExecuteChanged();

            RaisePropertyChanged(() => BluetoothLabel);
            RaisePropertyChanged(() => BluetoothState);
            RaisePropertyChanged(() => IsAvailable);
            RaiseEarStatePropertyChanged();
            RaiseHearingAidInfoPropertyChanged();
            RaiseEarReadyPropertyChanged();

        }
        private void RaiseEarStatePropertyChanged()
        {
            RaisePropertyChanged(() => RightEarState);
            RaisePropertyChanged(() => LeftEarState);
        }

        private void RaiseHearingAidInfoPropertyChanged()
        {
            RaisePropertyChanged(() => HearingAidClientName);
            RaisePropertyChanged(() => HearingAidLeftSerialNumber);
            RaisePropertyChanged(() => HearingAidRightSerialNumber);
        }

        private void RaiseEarReadyPropertyChanged()
        {
            RaisePropertyChanged(() => AnyEarReady);
            RaisePropertyChanged(() => LeftEarReady);
            RaisePropertyChanged(() => RightEarReady);
            RaisePropertyChanged(() => BalanceLoudnessRequired);
        }

        /// <summary>
        /// Only assigning a whole new dictionary raises these notifications. Indexer writes such as
        /// Busy[ear] = x go through the getter and need the set's BusyChanged event instead.
        /// </summary>
        public override Dictionary<audEar, BusyState> Busy
        {
            get => base.Busy;
            set
            {
                base.Busy = value;
                RaisePropertyChanged(() => Busy);
                RaisePropertyChanged(() => BluetoothState);
                RaiseEarStatePropertyChanged();
                RaiseEarReadyPropertyChanged();
            }
        }
    }
}
