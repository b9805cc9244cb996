/*
 * Contract for a view model that exposes a settable WNR preset.
 */
using DORRAVEL.InfoPredict.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
	public interface IWnrViewModel
	{
		WnrPresets Selected { get; set; }
	}
}
