/*
 * Analytics action names for fine tuning: switching the ear, comfort and speech line buttons,
 * info, compare, and graph edits or selection changes.
 */
using DORRAVEL.InfoPredict.Platform.Core.Actions;
using DORRAVEL.InfoPredict.Platform.Core.GraphHelpers;
using DORRAVEL.IHearYou.Core.Analytics;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.InfoPredict.Platform.DataSyncers;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
	/// <summary>
	/// Internal by default to this assembly.
	/// </summary>
	enum FineTuningAnalyticActions
	{
		ToggleEar,
		ComfortLineButtonClicked,
		InfoClicked,
		SpeechLineButtonClicked,		
		CompareButtonClicked,
		GraphUpdated,
		GraphSelectionUpdated
	}
}
