/*
 * Connection check states from not started to done, internal Incus checker analytics events, and
 * the user's connection state.
 */
namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public enum ConnectionState
    {
        NotStarted,
        CheckingBluetooth,
        CheckingIncusConnection,
        CheckingHearingAids,
        DoneChecking
    }

    /// <summary>
    /// Internal by default, unlike the two public enums in this file.
    /// </summary>
    enum IncusCheckerAnalyticsEvent
    {
        BluetoothOnDetected,
        BlueoothOffDetected,
        IncusPairedDetected,
        IncusNotDetected,
        NoHearingAidDetected,
        OneHearingAidDetected,
        HearingAidPairDetected
    }

	public enum UserState
	{
		InstructionsRequired,
		ConnectionComplete,
		Notified
	}
}
