/*
 * Contract for a view model that exposes a settable ISS preset.
 */
using DORRAVEL.InfoPredict.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
	public interface IIssViewModel
	{
		IssPresets Selected { get; set; }
	}
}
