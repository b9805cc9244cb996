/*
 * Defines the three input choices shown to the user and an internal contract for input state:
 * adaptive mic, multichannel mode and polar pattern.
 */
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using DORRAVEL.InfoPredict.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
	public enum UIChoice
	{
		Directional,
		Telecoil,
		Omni
	}

	internal interface IInputView
	{
		bool IsAdaptiveMic { get; set; }
		bool SelectedModeMultiChannel { get; set; }
		PolarPattern CurrentPolarPattern { get; set; }
	}
}
