/*
 * Contract for feedback settings: on/off switches for AFS, DFBC and feedback management, a DFBC
 * preset, and a fast speed exponent.
 */
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.Base;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
	public interface IFeedbackCancellerViewModel
	{
		bool IsAFSEnabled { get; set; }
		bool IsDfbcEnabled { get; set; }
		bool IsFeedbackManagementEnabled { get; set; }
		DfbcPresets DfbcMode { get; set; }
		/// <summary>
		/// Read-only, so a view reads it to choose between showing the DfbcMode choice and the
		/// FastSpeedExponent slider.
		/// </summary>
		DfbcDisplayMode DisplayMode { get; }
		int FastSpeedExponent { get; set; }
	}
}
