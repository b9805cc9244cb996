/*
 * Analytics events for Bluetooth management: scan, connect and cancel clicks.
 */
using DORRAVEL.IHearYou.Core.Analytics;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.InfoPredict.Platform;
using MvvmCross.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    /// <summary>
    /// Internal by default to this assembly.
    /// </summary>
    enum BluetoothAnalyticEvents
    {
        ScanClicked,
        ConnectClicked,
        CancelClicked
    }
}
