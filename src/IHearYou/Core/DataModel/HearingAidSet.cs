/*
 * Keeps at most one hearing aid per ear. Each aid is found and opened through a programmer built
 * on a comms device, and device actions run through a retrying wrapper. Connect probes every
 * programmer cable side and uses all the results to decide whether the SDA variant applies. It
 * then opens a device for each side whose platform is recognised and stores the aid under that
 * side; StatusChanged afterwards forwards the aids' own status changes. SafeExecuteEulearAction
 * switches the programmer's mode around each attempt, so it needs Connect to have run first.
 * Disconnect empties the map, resets both ears' busy state and ends the analytics session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DORRAVEL.Comms;
using DORRAVEL.Comms.AutoDetect;
using DORRAVEL.Comms.Managed;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using PropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;

namespace DORRAVEL.IHearYou.Core.DataModel
{
    using Eulear = TorreVik.Eulear.Utilities.Eulear;
    public class HearingAidSet : IChainPropertyChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Keyed by the cable side that Connect casts to audEar. An aid's own Ear can differ from
        /// its key until AssignProgrammerConnectionPointToMdaEar copies the key into it.
        /// </summary>
        private readonly Dictionary<audEar, HearingAid> _hearingAids = new Dictionary<audEar, HearingAid>();
        /// <summary>
        /// The indexer returns this for any ear that has a value but no stored aid, so such lookups
        /// never give null.
        /// </summary>
        private HearingAid _disconnectedAid;
        /// <summary>
        /// Stays null until Connect assigns it. SafeExecuteEulearAction dereferences it in its
        /// finally block.
        /// </summary>
        private Incus Programmer;

        public HearingAidSet()
        {
            EulearInstance = new Eulear();
            _disconnectedAid = HearingAid.CreateDisconnectedHearingAid(this);
        }

        public static HearingAidSet Mock()
        {
            return new HearingAidSet();
        }

        /// <summary>
        /// Only aids whose ConnectionStatus is Connected or higher get their Ear overwritten with
        /// the dictionary key.
        /// </summary>
        public void AssignProgrammerConnectionPointToMdaEar()
        {
            foreach (var keyValuePair in _hearingAids.Where(d => d.Value.ConnectionStatus >= HAConnection.Connected))
            {
                keyValuePair.Value.Ear = keyValuePair.Key;
            }
        }

        /// <summary>
        /// Reads each aid's Ear property, whereas ConnectedSides reads the dictionary keys. The two
        /// can differ until AssignProgrammerConnectionPointToMdaEar has run.
        /// </summary>
        public IEnumerable<audEar> ConnectedEars => ConnectedHearingAids.Select(ha => ha.Ear);

        public IEnumerable<audEar> ConnectedSides => _hearingAids.Where(kv => kv.Value.ConnectionStatus >= HAConnection.Connected).Select(kv => kv.Key);
        public IEnumerable<HearingAid> ConnectedHearingAids => _hearingAids.Values.Where(ha => ha.ConnectionStatus >= HAConnection.Connected);

        /// <summary>
        /// Every side is detected before any device is opened, because requiresSda depends on all
        /// the detections together. An existing entry for a side is replaced, while entries for
        /// sides skipped in this call are left in place.
        /// </summary>
        public void Connect(ICommsDevice device)
        {
            Programmer = new Incus(device);
            var earPlatforms = Enum.GetValues(typeof(ProgrammerCable)).Cast<ProgrammerCable>()
                                  .Select(side =>
                                  {
                                      var connectionPoint = Programmer[side];
                                      var detection = HearingAidDetector.Detect(connectionPoint.CreateDetectionInterface());
                                      return Tuple.Create(side, detection, connectionPoint);
                                  })
                                  .ToList();
            // If either side reports BigMocronV12, every side is given SDA platform, protocol and
            // transport settings.
            var requiresSda = earPlatforms.Any(earPlatform => earPlatform.Item2 == DetectedHearingAid.BigMocronV12);
            foreach (var earPlatform in earPlatforms)
            {
                var platformAndProtocol = HearingAidDetector.GetPlatformAndProtocol(earPlatform.Item2, requiresSda);
                // A side whose detection maps to no platform and protocol is skipped and gets no
                // entry.
                if (platformAndProtocol != null)
                {
                    // When no parameter set unlocks, GetDevice throws and the exception leaves
                    // Connect, so later sides are not processed and StatusChanged is not raised.
                    var eulearDevice = GetDevice(earPlatform.Item3, earPlatform.Item2, requiresSda);
                    var unfinishedReadResult = HearingAid.PerformInitialConnection(this, eulearDevice, platformAndProtocol.Item1);
                    var hearingAid = HearingAid.CompleteInitialRead(unfinishedReadResult);
                    _hearingAids[(audEar)earPlatform.Item1] = hearingAid;
                }
            }
            // The forwarding handler is attached only to aids that are at Connected or higher
            // after the initial read.
            foreach (var connectedAid in ConnectedHearingAids)
            {
                connectedAid.StatusChanged += HearingAid_StatusChanged;
            }
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        private void HearingAid_StatusChanged(object sender, EventArgs e)
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The aids are disconnected while still in the map, and StatusChanged is raised before the
        /// map is cleared. Handlers therefore still see those aids in ConnectedHearingAids if their
        /// status stays at Connected or higher.
        /// </summary>
        public void Disconnect()
        {
            foreach (var hearingAid in ConnectedHearingAids)
            {
                hearingAid.Disconnect();
            }
            StatusChanged?.Invoke(this, EventArgs.Empty);
            // Writing through the indexer raises nothing, so one explicit RaiseBusyChanged call
            // covers both ears.
            Busy[audEar.Right] = BusyState.Unknown;
            Busy[audEar.Left] = BusyState.Unknown;
            RaiseBusyChanged();
            AnalyticTracker.EndAnalyticSession();
            _hearingAids.Clear();
            // Changes are reported through ChainPropertyChanged rather than the PropertyChanged
            // event.
            ChainPropertyChanged.OnPropertyChanged(this, "HearingAids");
            ChainPropertyChanged.OnPropertyChanged(this, "Profiles");
        }

        public audEar? SelectedEar { get; set; }
        /// <summary>
        /// Gives null when SelectedEar is null, and the disconnected placeholder when the selected
        /// ear has no stored aid.
        /// </summary>
        public HearingAid SelectedHearingAid => this[SelectedEar];

        public HearingAid SelectedHearingAidIfConnected
        {
            get
            {
                var hearingAid = SelectedHearingAid;
                // Needs exactly Connected, which is stricter than the "Connected or higher" test
                // used by ConnectedHearingAids.
                if (hearingAid?.ConnectionStatus == HAConnection.Connected)
                {
                    return hearingAid;
                }
                return null;
            }
        }

        public event EventHandler<EventArgs> StatusChanged;

        public IEnumerable<HearingAidPlatform> ConnectedPlatforms =>
            ConnectedHearingAids.Select(ha => ha.PlatformModel.DspPlatform);

        /// <summary>
        /// Returns the first device created without a CommsUnlockFailException, and any other
        /// exception propagates at once. For BigMocronV1_1 each parameter set is tried once. For
        /// other detections the list is concatenated with itself, so two sets A and B are tried as
        /// A, B, A, B before the final InvalidOperationException.
        /// </summary>
        private Device GetDevice(ConnectionPoint connectionPoint, DetectedHearingAid detection, bool requiresSda)
        {
            var transport = connectionPoint.CreateTransport(detection, requiresSda);
            var eulearCreateDeviceParamsList = connectionPoint.GetCreateDeviceParams(transport);
            foreach (var eulearCreateDeviceParams in detection == DetectedHearingAid.BigMocronV1_1
                ? eulearCreateDeviceParamsList
                : eulearCreateDeviceParamsList.Concat(eulearCreateDeviceParamsList)) {
                try {
                    return EulearInstance.CreateDevice(eulearCreateDeviceParams);
                }
                catch (CommsUnlockFailException) {
                }
            }
            throw new InvalidOperationException("Could not unlock the device");
        }

        private Eulear EulearInstance { get; }

        /// <summary>
        /// SafeExecuteEulearAction puts the programmer into Safe mode before each attempt of these
        /// five actions.
        /// </summary>
        private bool ActionRequiresSafeMode(string actionName)
        {
            return
                (actionName == PropertyItemIds.MTS.MtsStimulateActionIds.Action ||
                 actionName == PropertyItemIds.Framework.MuteActionIds.Action ||
                 actionName == PropertyItemIds.Framework.ActivateActionIds.Action ||
                 actionName == PropertyItemIds.Framework.WriteCalibrationActionIds.Action ||
                 actionName == PropertyItemIds.Framework.ReadCalibrationActionIds.Action);
        }

        /// <summary>
        /// The 250 ms wait blocks the calling thread. It happens only for a calibration write while
        /// any connected aid is on the AMO platform.
        /// </summary>
        private void PreSleepIfRequired(string action)
        {
            /* 
             * According to the hearing aid performance team, read/write calibration on Mocron requires the hearing aid to be active,
             * else behaviour is undefined such that the A1 hearing aid may stimulate during read/write calibration.
             * Adding a sleep before sending the actions has been found to fix the issue
             */
            if (action == PropertyItemIds.Framework.WriteCalibrationActionIds.Action)
            {
                if (ConnectedPlatforms.Any(p => p == HearingAidPlatform.AMO))
                {
                    Task.Delay(250).Wait();
                }
            }
        }

        /// <summary>
        /// Runs only after a successful action. An AMO calibration write waits 250 ms here on top
        /// of the pre-sleep, 500 ms in all around the call.
        /// </summary>
        private void PostSleepIfRequired(string action)
        {
            /* 
             * At least on the BigMocron, the device may be resetting or undergoing a device specific halt on certain actions.
             * Sleeping for a somewhat arbitrary amount of time after certain actions seems to make everyone happy
             */
            if (action == PropertyItemIds.Framework.WriteProgramActionIds.Action ||
                action == PropertyItemIds.Framework.WriteProgramAndStartupDelayActionIds.Action)
            {
                Task.Delay(750).Wait(); // this is probably too long
            }
            if (action == PropertyItemIds.Framework.WriteCalibrationActionIds.Action)
            {
                if (ConnectedPlatforms.Any(p => p == HearingAidPlatform.AMO))
                {
                    Task.Delay(250).Wait();
                }
            }
            if (action == PropertyItemIds.Framework.WriteGlobalModuleDataActionIds.Action ||
                action == PropertyItemIds.Framework.WriteLoggingAndGlobalModuleDataActionIds.Action)
            {
                Task.Delay(100).Wait();
            }
        }

        /// <summary>
        /// attemptNo starts at 1 and goes up after each retried failure. Since the limit test is
        /// attemptNo &gt; 10, the eleventh failure ends the loop, giving at most eleven attempts.
        /// </summary>
        public IEnumerable<PropertyItem> SafeExecuteEulearAction(string actionName, Device device)
        {
            var requiresSafeMode = ActionRequiresSafeMode(actionName);
            var attemptNo = 1;
            do
            {
                if (requiresSafeMode)
                {
                    // Safe mode is set again on every attempt, because the finally block resets
                    // the mode after each one.
                    Programmer.DeviceMode = CommsDeviceMode.Safe;
                }
                try
                {
                    PreSleepIfRequired(actionName);
                    var result = EulearInstance.ExecuteAction(actionName, device);
                    PostSleepIfRequired(actionName);
                    return result; // break out of loop
                }
                catch (System.IO.IOException ex)
                {
                    bool valid;
                    try
                    {
                        // Runs before the finally block, so for safe-mode actions the programmer
                        // is still in Safe mode during the probe.
                        var programData = EulearInstance.ExecuteAction(PropertyItemIds.Framework.GetGlobalProgramDataAndValidProgramsActionIds.Action, device);
                        valid = programData != null && programData.Any(); // working as analog hearing aid if IOException
                    }
                    catch
                    {
                        valid = false;
                    }
                    if (!valid || attemptNo > 10)
                    {
                        throw WrapException(ex, actionName);
                    }
                }
                catch (Exception ex) when (ex is TimeoutException || ex is TransportException)
                {
                    // On the eleventh timeout or transport failure, an unreadable battery voltage
                    // is reported as a plain IOException instead of the wrapped original.
                    if (attemptNo > 10) {
                        if (!Programmer.TryGetBatteryVoltage(out _)){
                            throw new System.IO.IOException("Incus threw no incoming data and could not get battery vlotage");
                        }
                        throw WrapException(ex, actionName);
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception is wrapped and thrown on the first attempt, without
                    // retrying.
                    throw WrapException(ex, actionName);
                }
                finally
                {
                    // Also runs on success and for actions that never entered Safe mode, so the
                    // mode is NotInitialized after every call.
                    Programmer.DeviceMode = CommsDeviceMode.NotInitialized;
                }
                attemptNo++;
            } while (true);
        }

        /// <summary>
        /// Keeps the original exception as the inner exception and adds only the action name.
        /// </summary>
        private Exception WrapException(Exception ex, string currentAction)
        {
            return new Exception("Exception thrown while executing " + currentAction, ex);
        }

        public void CloseEulearDevice(Device d)
        {
            EulearInstance.CloseDevice(d);
        }

        public HearingAid this[audEar? ear]
        {
            get
            {
                if (!ear.HasValue) return null;
                HearingAid result;
                if (_hearingAids.TryGetValue(ear.Value, out result))
                    return result;
                return _disconnectedAid;
            }
        }

        /// <summary>
        /// Starts with every ear in AudEarEnumerables.BothEars set to Unknown.
        /// </summary>
        private readonly Dictionary<audEar, BusyState> _busy = AudEarEnumerables.BothEars.ToDictionary(ear => ear,
            ear => BusyState.Unknown);


        public virtual Dictionary<audEar, BusyState> Busy
        {
            get { return _busy; }
            // Copies only the keys present in the assigned dictionary and raises BusyChanged once
            // per copied key. Assigning the same instance copies nothing and raises nothing.
            set
            {
                foreach (var ear in value.Keys)
                {
                    if (_busy != value)
                    {
                        _busy[ear] = value[ear];
                        RaiseBusyChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Handlers run about 50 ms after the call, not before it returns. The async void method
        /// gives callers nothing to await.
        /// </summary>
        public async void RaiseBusyChanged()
        {
            await Task.Delay(50);
            BusyChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler BusyChanged;

        private bool _isSaving;
        public bool IsSaving
        {
            get { return _isSaving; }
            // SavingChanged fires only when the value actually changes, so repeated assignments of
            // the same value stay silent.
            set
            {
                if (_isSaving != value)
                {
                    _isSaving = value;
                    if (SavingChanged != null)
                        SavingChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler SavingChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses whichever connected aid the dictionary's value order yields first, and gives
        /// NotKnown when no aid is connected.
        /// </summary>
        public ProgramCode LiveProgramCode => ConnectedHearingAids.FirstOrDefault()?.LiveProfile.ProgramCode ?? ProgramCode.NotKnown;
    }
}
