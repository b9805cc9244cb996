using DORRAVEL.Comms.Managed;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.Models.Device;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Helpers;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class BluetoothManagementViewModel : DorravelViewModel
    {
        private bool _isScanning;
        private bool _isConnecting;

        private BluetoothAddressViewModel _selectedBluetoothDevice;
        private BluetoothAddressViewModel _recentFailedConnection;

        /// <summary>
        /// This is static, so failures are shared by every instance for the life of the process.
        /// HasPreviouslyFailed reads it; TryConnect adds an address that fails and removes one that
        /// connects.
        /// </summary>
        private static HashSet<string> DeviceAddressesWhichFailedToConnect = new HashSet<string>();

        private readonly ICommsAdapter BluetoothAdapter;
        private readonly IOrderedEnumerable<IncusUsageRecord> UsedIncusRecords;
        private readonly IList<string> PairedIncusMacAddresses;

        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.BluetoothManagementScreen;
        public override string MenuTitle => StringResources.BluetoothManagementMenuTitle;

        /// <summary>
        /// Evaluates to "BluetoothManagementViewModel.AcquiredBluetoothDeviceKey", the key the home
        /// screen reads the address from.
        /// </summary>
        public static string AcquiredBluetoothDeviceKey
            => $"{nameof(BluetoothManagementViewModel)}.{nameof(AcquiredBluetoothDeviceKey)}";

        public BluetoothManagementViewModel(ICommsAdapter bluetoothAdapter, IStringResources stringResources, IncusUsageStore usageStore)
            : base(stringResources)
        {
            // If this properly is cleaned up we can get rid of this check as well.
            ThrowIfBadAdapter(bluetoothAdapter);

            BluetoothAdapter = bluetoothAdapter;
            UsedIncusRecords = usageStore.IncusUsageRecords;
            PairedIncusMacAddresses = BluetoothAdapter.AvailableDevices;

            // Create the initial available devices list.
            AvailableDevices = BluetoothAddressViewModel.GetAvailableDevices(UsedIncusRecords, PairedIncusMacAddresses)
                .OrderBy(model => model.Address.Substring(model.Address.Length - 4))
                .GroupBy(model => model.HasUsageRecord ? IncusDisplayGrouping.IsRecentlyUsed : IncusDisplayGrouping.Other)
                .OrderByDescending(g => g.Key);


            Scan = new AnalyticMvxCommand(
                execute: async () =>
                {
                    // Clears the selection so that Connect is disabled until the user picks a
                    // device from the new list.
                    SelectedBluetoothDevice = null;

                    // Reset the failed state since we could have succeeded this time
                    RecentFailedConnection = null;

                    // Initiate a scan - this may take a while...
                    IsScanning = true;
                    // Disables the Scan command while a scan is running.
                    Scan.RaiseCanExecuteChanged();

                    try
                    {
                        // We do not ConfigureAwait(false) here because we want MvxCommands to handle thrown exceptions.
                        IList<string> visibleDevices = await ((IDiscoveringCommsAdapter) BluetoothAdapter).GetAvailableDevicesAsync();

                        // Re-create the available devices list using discovered data.
                        AvailableDevices = BluetoothAddressViewModel.GetAvailableDevices(UsedIncusRecords, PairedIncusMacAddresses, visibleDevices)
                            .OrderBy(model => model.Address.Substring(model.Address.Length - 4))
                            .GroupBy(model => !(model.IsVisible ?? false) ? IncusDisplayGrouping.Other : IncusDisplayGrouping.IsVisible)
                            .OrderByDescending(g => g.Key);
                    }
                    finally
                    {
                        // Scan is enabled again whether the discovery succeeded or threw.
                        IsScanning = false;
                        Scan.RaiseCanExecuteChanged();
                    }

                    // Since we replaced the old property object, we need to fire changed event.
                    // In the future, if we expose properties like "AvaialbleDeviceCount" this is no
                    // longer necessary since it will also fire due to its dependence on AvailableDevices.
                    RaisePropertyChanged(nameof(AvailableDevices));
                },
                canExecute: () => DoesAdapterSupportDiscovery && !IsScanning,
                analyticAction:BluetoothAnalyticEvents.ScanClicked.ToString());


            Connect = new AnalyticMvxCommand(
                execute: async () =>
                {
                    // Reset the failed state since we could have succeeded this time
                    RecentFailedConnection = null;

                    // Takes the selection before awaiting, so a change of selection during the
                    // attempt can't alter which device gets marked as failed.
                    BluetoothAddressViewModel deviceToConnect = SelectedBluetoothDevice;

                    IsConnecting = true;
                    // Disables Connect until this attempt finishes, whether it succeeds or fails.
                    Connect.RaiseCanExecuteChanged();

                    ICommsDevice connectionResult = null;
                    try
                    {
                        // We use a task here to ensure that the UI elements update properly without being blocked.
                        if (await Task.Run(() => TryConnect(BluetoothAdapter, deviceToConnect.Address, out connectionResult)))
                        {
                            // Set before ResolveDialog so that the return bundle carries this device's
                            // address.
                            ConnectedBluetoothDevice = connectionResult;
                            ResolveDialog();
                        }
                        else
                        {
                            RecentFailedConnection = deviceToConnect;
                        }
                    }
                    finally
                    {
                        // Connect is enabled again whether the attempt succeeded, failed or threw;
                        // a thrown exception goes on to the command's handler.
                        IsConnecting = false;
                        Connect.RaiseCanExecuteChanged();
                    }
                },
                canExecute: () => !IsConnecting && SelectedBluetoothDevice != null,
                analyticAction: BluetoothAnalyticEvents.ConnectClicked.ToString());


            Cancel = new AnalyticMvxCommand(
                execute:ResolveDialog,
                analyticAction: BluetoothAnalyticEvents.CancelClicked.ToString());


            // So that we don't allow connecting to something which we hadn't selected <.<
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(SelectedBluetoothDevice))
                {
                    // Connect's availability depends on the selection, so it must be re-evaluated
                    // whenever the selection changes.
                    Connect.RaiseCanExecuteChanged();
                }
            };
            
            // Starts a discovery scan at once when nothing is paired or recently used. It runs
            // only if the adapter can discover and no scan is already running.
            if(!AvailableDevices.Any() && this.Scan.CanExecute()) Scan.Execute();

            // Picks the first device, in display order, whose address failed before, so the
            // failure is shown again when the screen reopens.
            this.RecentFailedConnection = this
                .AvailableDevices.SelectMany(g => g).FirstOrDefault(model => model.HasPreviouslyFailed);

        }

        public bool DoesAdapterSupportDiscovery => BluetoothAdapter is IDiscoveringCommsAdapter;

        public bool IsScanning
        {
            get { return _isScanning; }
            private set
            {
                _isScanning = value;
                RaisePropertyChanged(nameof(IsScanning));
            }
        }

        public bool IsConnecting
        {
            get { return _isConnecting; }
            private set
            {
                _isConnecting = value;
                RaisePropertyChanged(nameof(IsConnecting));
            }
        }

        /// <summary>
        /// Gets or sets the device selected for connection.
        /// </summary>
        public BluetoothAddressViewModel SelectedBluetoothDevice
        {
            get { return _selectedBluetoothDevice; }
            set
            {
                _selectedBluetoothDevice = value;
                RaisePropertyChanged(nameof(SelectedBluetoothDevice));
            }
        }

        /// <summary>
        /// Gets the device selected for connection IF a
        /// previous connection attempt had failed..
        /// </summary>
        public BluetoothAddressViewModel RecentFailedConnection
        {
            get { return _recentFailedConnection; }
            private set
            {
                _recentFailedConnection = value;
                RaisePropertyChanged(nameof(RecentFailedConnection));
                // Tells the item itself that its HasPreviouslyFailed value may have changed, so
                // its row updates. Setting null notifies nothing.
                value?.RaiseFailedEvent();
            }
        }

        public ICommsDevice ConnectedBluetoothDevice { get; private set; }
        public IOrderedEnumerable<IGrouping<IncusDisplayGrouping, BluetoothAddressViewModel>> AvailableDevices { get; private set; }

        public MvxCommand Scan { get; }

        public MvxCommand Connect { get; }
        
        public MvxCommand Cancel { get; }
    
        
        /// <summary>
        /// Throws if the bluetooth adapter is not ready to use.
        /// </summary>
        private static void ThrowIfBadAdapter(ICommsAdapter adapter)
        {
            if (adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            // Both the constructor and TrySimpleBluetoothConnection refuse an adapter that isn't
            // available, rather than failing later.
            if (!adapter.IsAvailable)
                throw new ArgumentException("Bluetooth adapter was not available for connection");
        }

        private static IEnumerable<string> GetAddressesToTry(IncusUsageStore usageStore,
                                                             IList<string> pairedDevices)
        {
            // That HashSet needs to be mutable.
            HashSet<string> pairedDevicesNotYielded = new HashSet<string>(pairedDevices);

            // Recently used addresses come first, in store order. Records whose address is no
            // longer paired are removed from the store and skipped.
            foreach (IncusUsageRecord record in usageStore.IncusUsageRecords)
            {
                if (!pairedDevicesNotYielded.Contains(record.Address))
                {
                    usageStore.RemoveUsageRecord(record.Address);
                    continue;
                }

                // Removed here so the second loop doesn't yield the same address again.
                pairedDevicesNotYielded.Remove(record.Address);
                yield return record.Address;
            }

            // Paired addresses with no usage record come last, in HashSet order, which has no
            // defined sequence.
            foreach(var address in pairedDevicesNotYielded)
            {
                yield return address;
            }
        }

        public static bool TrySimpleBluetoothConnection(
            IncusUsageStore usageStore,
            ICommsAdapter adapter,
            out ICommsDevice device)
        {
            ThrowIfBadAdapter(adapter);

            IList<string> availableDevices = adapter.AvailableDevices;

            // The iterator is lazy, so Take(2) tries at most two addresses. Usage records further
            // down the store are never checked or removed on this call.
            foreach (var address in GetAddressesToTry(usageStore, availableDevices).Take(2))
            {
                if (TryConnect(adapter, address, out device))
                {
                    return true;
                }
            }

            device = null;
            return false;
        }

        public static bool TryConnect(ICommsAdapter adapter, string address, out ICommsDevice device)
        {
            if (adapter == null) throw new ArgumentNullException(nameof(adapter));
            // A null or empty address throws rather than counting as a failed connection.
            if (string.IsNullOrEmpty(address)) throw new ArgumentException("No address was specified");

            device = adapter.AcquireDevice(address);

            // A null device is the only failure signal here. The address is remembered so
            // HasPreviouslyFailed reports it, until a later connection to it succeeds.
            if (device == null)
                DeviceAddressesWhichFailedToConnect.Add(address);
            else
                DeviceAddressesWhichFailedToConnect.Remove(address);

            return device != null;
        }

        public void ResolveDialog()
        {
            IMvxBundle returnBundle = null;

            if (ConnectedBluetoothDevice != null)
            {
                returnBundle = new MvxBundle();
                // Only the address is passed on. When nothing is connected, as after a cancel, the
                // bundle stays null.
                returnBundle.Data[AcquiredBluetoothDeviceKey] = ConnectedBluetoothDevice.Address;
            }
            
            ShowViewModel(typeof(HomeViewModel), PrimaryNavigation.Sidebar, returnBundle);
        }



        /// <summary>
        /// A MODEL for adjusting UI wrt the available bluetooth address items.
        /// These should use the Factory methods to create an enumerable of these
        /// items in a guaranteed sorted order.
        /// </summary>
        public class BluetoothAddressViewModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Gets the list of available devices in a guaranteed order.
            /// </summary>
            public static IEnumerable<BluetoothAddressViewModel> GetAvailableDevices(IEnumerable<IncusUsageRecord> recentlyUsedDevices,
                                                                                    IEnumerable<string> allPairedDevices)
            {
                return GetAvailableDevicesImpl(recentlyUsedDevices, allPairedDevices, null);
            }

            /// <summary>
            /// Gets the list of available devices in a guaranteed order.
            /// Only marks paired devices as visible if they are in the <paramref name="allVisibleDevices"/> set. 
            /// </summary>
            public static IEnumerable<BluetoothAddressViewModel> GetAvailableDevices(IEnumerable<IncusUsageRecord> recentlyUsedDevices,
                                                                                     IEnumerable<string> allPairedDevices,
                                                                                     IEnumerable<string> allVisibleDevices)
            {
                // The visible list is copied into a set, so Contains lookups are fast and
                // duplicate scan results collapse.
                return GetAvailableDevicesImpl(recentlyUsedDevices,
                    allPairedDevices, new HashSet<string>(allVisibleDevices));
            }

            private static IEnumerable<BluetoothAddressViewModel> GetAvailableDevicesImpl(IEnumerable<IncusUsageRecord> recentlyUsedDevices,
                                                                                         IEnumerable<string> allPairedDevices,
                                                                                         HashSet<string> visibleSet)
            {
                // This dictionary is used to avoid having to create
                // a HashSet/Dictionary of allPairedDevices...
                Dictionary<string, IncusUsageRecord> macLookup =
                    recentlyUsedDevices.ToDictionary(record => record.Address);

                BluetoothAddressViewModel CreateModel(string address)
                {
                    // A usage record takes priority, so its last-use date and models are shown.
                    if (macLookup.TryGetValue(address, out IncusUsageRecord record))
                        return new BluetoothAddressViewModel(record, visibleSet?.Contains(address));

                    return new BluetoothAddressViewModel(address, allPairedDevices.Contains(address), visibleSet?.Contains(address));
                }

                var pairedModels = allPairedDevices.Select(CreateModel);

                // With no scan data, every model gets a null IsVisible.
                if (visibleSet == null) return pairedModels;

                // Except drops addresses that are already paired, so each visible device appears
                // once, after the paired ones.
                var visibleModels = visibleSet.Except(allPairedDevices).Select(CreateModel);

                return pairedModels.Concat(visibleModels);
            }

            public BluetoothAddressViewModel(string address, bool isPaired, bool? isVisible)
            {
                Address = address;
                IsPaired = isPaired;
                LastConnectedModels = Enumerable.Empty<MarketingModel>();
                IsVisible = isVisible;
            }

            public BluetoothAddressViewModel(IncusUsageRecord usageRecord, bool? isVisible)
            {
                if (usageRecord == null) throw new ArgumentNullException(nameof(usageRecord));

                Address = usageRecord.Address;
                IsPaired = true;

                HasUsageRecord = true;
                LastConnectionDate = usageRecord.LastUse;
                LastConnectedModels = usageRecord.ModelsConnected;
                IsVisible = isVisible;
            }

            public string Address { get; }
            public bool IsPaired { get; }

            public bool? IsVisible { get; }
            public bool HasPreviouslyFailed => DeviceAddressesWhichFailedToConnect.Contains(Address);
            public bool HasUsageRecord { get; }
            public DateTime? LastConnectionDate { get; }
            public IEnumerable<MarketingModel> LastConnectedModels { get; }
            /// <summary>
            /// Uses each model's ToString, joined by ", ". An empty model list gives an empty
            /// string.
            /// </summary>
            public string LastConnectedModelsText => string.Join(", ", LastConnectedModels);

            public event PropertyChangedEventHandler PropertyChanged;

            internal void RaiseFailedEvent()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasPreviouslyFailed)));
            }


            public override bool Equals(object obj)
            {
                // Equality and hashing depend only on Address and are case-sensitive, so "AB" and
                // "ab" count as different devices.
                if (!(obj is BluetoothAddressViewModel other))
                    return false;

                return Address.Equals(other.Address);
            }

            public override int GetHashCode() => Address.GetHashCode();
        }
    }
}
