/*
 * Contract for ENR settings: a maximum attenuation guarded by CanSetMaxAttenuation, and the
 * read-only selected preset.
 */
using DORRAVEL.InfoPredict.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
	public interface IEnrViewModel
	{
		int MaxAttenuation { get; set; }
		bool CanSetMaxAttenuation { get; }
		EnrPresets Selected { get; }
	}
}
