/*
 * Analytics action names for the enhancements screen: switching the ear, apply and undo, and each
 * of four reduction enhancements.
 */
using DORRAVEL.InfoPredict.Platform.Core.Actions;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.InfoPredict.Platform.Core;
using DORRAVEL.InfoPredict.Platform.DataSyncers;
using DORRAVEL.IHearYou.Core.AppState;
using MvvmCross.Core.Platform;
using DORRAVEL.IHearYou.Core.ViewModel.Tutorials;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
	/// <summary>
	/// Declared without a modifier, so it is internal to this assembly.
	/// </summary>
	enum EnhancementsScreen
	{
		ToggleEar,
		ApplyButton,
		UndoButton,
		ReduceFeedbackEnhancement,
		ReduceOwnVoiceEnhancement,
		ReduceSoftSoundsEnhancement,
		ReduceSharpSoundsEnhancement
	}
}
