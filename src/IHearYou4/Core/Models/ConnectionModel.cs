/*
 * Provides an Incus device over a Bluetooth adapter and reports which programmer cables have a
 * hearing aid attached. Connection attempts share one cached task, whether they target any
 * available Incus or a specific address, so overlapping calls await the same attempt. The cable
 * read gets the device through that cache without retrying a finished attempt, then probes each
 * cable in turn on the thread pool. Subclasses supply reconnection after a disconnect.
 */
using DORRAVEL.Comms;
using DORRAVEL.Comms.AutoDetect;
using DORRAVEL.Comms.Managed;
using DORRAVEL.IHearYou4.Core.Crashlytics;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Helpers;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DORRAVEL.IHearYou4.Core.Models {

	///<summary>Provides the connection layer between the iHearYou app and an Incus/AHP.</summary>
	public abstract class ConnectionModel {

		/// <summary>
		/// Holds the latest cable read and is kept while it is pending, so concurrent callers share
		/// it.
		/// </summary>
		private Task<IEnumerable<audEar>> ReadConnectionTask;
		/// <summary>
		/// Shared by GetSpecificIncusAsync and GetAvailableIncus, so a pending attempt of either
		/// kind is returned to callers of both, whatever address was asked for.
		/// </summary>
		private Task<ICommsDevice> IncusRetrievalTask;

		public ConnectionModel(ICommsAdapter bluetoothAdapter, IncusUsageStore incusUsageStore, CoreCrashReporter crashReporter) {
			BluetoothAdapter = bluetoothAdapter ?? throw new ArgumentNullException(nameof(bluetoothAdapter));
			IncusUsageStore = incusUsageStore ?? throw new ArgumentNullException(nameof(incusUsageStore));
			CrashReporter = crashReporter ?? throw new ArgumentNullException(nameof(crashReporter));
		}

		///<summary>
		///Looks for which cable(s), if any, are connected to the Incus.
		///</summary>
		///<returns>
		///A list of the cables connected to the Incus.
		///</returns>
		public Task<IEnumerable<audEar>> GetConnectedCablesAsync() {
            // Status values below RanToCompletion are the pending states, so an unfinished read is
            // reused. A completed, faulted or canceled read is replaced by a fresh one.
            ReadConnectionTask = ReadConnectionTask != null && ReadConnectionTask.Status < TaskStatus.RanToCompletion ? ReadConnectionTask : ReadConnectedCablesAsync();

            return ReadConnectionTask;
		}

		private async Task<IEnumerable<audEar>> ReadConnectedCablesAsync() {
            var result = new List<audEar>();

            try {
                // Passing retryFetch false reuses a finished retrieval, even one that yielded
                // null, so reading cables does not start a new Bluetooth search.
                ICommsDevice incusDevice = await GetAvailableIncus(retryFetch: false);

                if (incusDevice != null) {
                    var managedIncus = new Incus(incusDevice);

                    // Every ProgrammerCable value is probed in turn. Each cable with a detected
                    // aid is cast to audEar, and that cast maps by numeric value.
                    foreach (var cable in Enum.GetValues(typeof(ProgrammerCable)).Cast<ProgrammerCable>()) {
                        var connectionPoint = managedIncus[cable];
                        var detector = connectionPoint.CreateDetectionInterface();
                        // Detect is called through Task.Run, so it runs off the caller's thread.
                        var detection = await Task.Run(() => HearingAidDetector.Detect(detector));

                        if (detection != DetectedHearingAid.None)
                            result.Add((audEar)cable);
                    }
                }
            }
            catch (Exception ex) {
                // Any failure is reported and the cables found so far are returned, so callers get
                // a partial or empty list instead of an exception.
                CrashReporter.ReportException(ex);
            }

            return result;
		}

		public bool IsBluetoothTurnedOn => this.BluetoothAdapter.IsPlatformAvailable;

		public Task<ICommsDevice> GetAvailableIncusAsync() => GetAvailableIncus(retryFetch: true);

        protected Task<ICommsDevice> GetSpecificIncusAsync(string incusAddress) {
            IncusRetrievalTask = IncusRetrievalTask != null && IncusRetrievalTask.Status < TaskStatus.RanToCompletion ?
                IncusRetrievalTask : ConnectToSpecificIncusAsync(incusAddress);

            return IncusRetrievalTask;
        }

        private async Task<ICommsDevice> ConnectToSpecificIncusAsync(string incusAddress) {
            ICommsDevice alreadyConnectedIncus = this.GetConnectedIncus();

            if (alreadyConnectedIncus != null) {
                if (alreadyConnectedIncus.Address != incusAddress) {
                    // If we have device connected and try to connect to another device, the app will freeze.
                    throw new InvalidOperationException($"Trying to connect to Incus with address: {incusAddress}, but already connected to {alreadyConnectedIncus.Address}");
                }

                return alreadyConnectedIncus;
            }

            // Yields null when TryConnect fails, so callers must check for null.
            return await Task.Run(() => BluetoothManagementViewModel.TryConnect(BluetoothAdapter, incusAddress, out var connectedDevice) ? connectedDevice : null);
        }

        private Task<ICommsDevice> GetAvailableIncus(bool retryFetch) {
            // A finished attempt is reused only when retryFetch is false. GetAvailableIncusAsync
            // passes true, so it retries after any completed attempt but still joins a pending
            // one.
            if (IncusRetrievalTask != null && IncusRetrievalTask.Status >= TaskStatus.RanToCompletion && !retryFetch) {
                return IncusRetrievalTask;
            }
            else if (IncusRetrievalTask == null || IncusRetrievalTask.Status >= TaskStatus.RanToCompletion) {
                IncusRetrievalTask = ConnectToAvailableIncusAsync();
            }

            return this.IncusRetrievalTask;
        }

        private async Task<ICommsDevice> ConnectToAvailableIncusAsync() {
            ICommsDevice alreadyConnectedIncus = this.GetConnectedIncus();

            if (alreadyConnectedIncus != null) {
                return alreadyConnectedIncus;
            }

            return await Task.Run(() => BluetoothManagementViewModel.TrySimpleBluetoothConnection(this.IncusUsageStore, this.BluetoothAdapter, out var retrievedIncus) ? retrievedIncus : null);
        }

        private ICommsDevice GetConnectedIncus() {
			// Close is called on the current device before it is returned. The property is read
			// again afterwards, so null comes back if the adapter no longer reports a device.
			BluetoothAdapter.CurrentlyConnectedDevice?.Close();

			if(BluetoothAdapter.CurrentlyConnectedDevice != null) {
				return BluetoothAdapter.CurrentlyConnectedDevice;
			} else {
				return null;
			}
		}

		///<summary>Makes a best attempt to get<see cref="ICommsDevice"/> from the connected device.</summary>
		public abstract Task<ICommsDevice> ReconnectAfterDisconnection(ICommsDevice disconnectingIncus);

		#region Properties

		private ICommsAdapter BluetoothAdapter { get; }

		private IncusUsageStore IncusUsageStore { get; }

		private CoreCrashReporter CrashReporter { get; }

		#endregion Properties
	}
}
