/*
 * Names the analytics events raised on the advanced settings screen for input, feedback, noise
 * presets, telecoil, beeps and voice prompts.
 */
namespace DORRAVEL.IHearYou.Core.ViewModel
{
    /// <summary>
    /// No access modifier, so the enum is internal to its assembly.
    /// </summary>
    enum AdvancedSettingsAnalyticEvents
    {
		InputModeUpdated,
		PolarPatternUpdated,
		FeedbackManagementUpdated,
		ISSPresetUpdated,
		WNRDualMicUpdated,
		WNRPresetUpdated,
		ENRPresetUpdated,
		DFBCPresetUpdated,
		AFSUpdated,
		DFBCUpdated,    
		PlayBeepsCLicked,
		ReWriteVoicePromptsClicked, 
		PlayvoicePromptsClicked,
		TelecoilMixingUpdated,
		TelecoilAGCUpdated,
		AdaptiveMicUpdated,
		MCADM_DDMModeToggled,
		MFIPairingReset		
	}
}
