/*
 * Declares two read-only contracts: a device capability flag and a large catalogue of text
 * properties. Implementations supply every value; nothing here picks, formats or caches a string,
 * so callers just read the property they need. Members are grouped by prefix, such as Error,
 * ScreenTitle, Tutorial, BLT, SPT and MFI. Adding a member forces every implementing class to
 * supply it.
 */
namespace DORRAVEL.IHearYou.Core.Helpers
{
    /// <summary>
    /// Callers can only read this flag; how it is worked out lives in the implementing class.
    /// </summary>
    public interface IDeviceCapabilities
    {
        bool IsTelephonySupported { get; }

    }

    /// <summary>
    /// Every member is get-only, so consumers cannot change text through this contract, and
    /// whatever an implementation returns, null or empty included, reaches the reader unchanged.
    /// </summary>
    public interface IStringResources
    {
        /// <summary>
        /// Menu titles for the advanced settings, Bluetooth management and getting-started menus
        /// appear at different points in the list rather than in one group.
        /// </summary>
        string AdvancedSettingsMenuTitle { get; }

        string BluetoothManagementMenuTitle { get; }

        /// <summary>
        /// Button labels; the run from Done to Yes further down holds the generic dialog words.
        /// </summary>
        string ButtonContinueAnyway { get; }

        string ButtonDisconnectAndReattach { get; }

        string ButtonLabelConnect { get; }

        string ButtonLabelDisconnect { get; }

        string ChooseBackupPromptMessage { get; }

        /// <summary>
        /// Error messages run in alphabetical order from here to ErrorWhileStimulating; the
        /// bad-setting error comes in a plain and a TechMode variant.
        /// </summary>
        string ErrorBadHearingAidSetting { get; }

        string ErrorBadHearingAidSettingTechMode { get; }

        string ErrorBluetoothOff { get; }

        string ErrorCantFindDefaultSettings { get; }

        string ErrorCantOpenDefaultSettings { get; }

        string ErrorCantReadDefaultSettings { get; }

        string ErrorChangingPrograms { get; }

        string ErrorGeneral { get; }

        string ErrorGeneralConnection { get; }

        string ErrorHearingAidEarDoesntMatchConnection { get; }

        string ErrorInCommunication { get; }

        string ErrorIncusNotFound { get; }

        string ErrorIncusNotPaired { get; }

        string ErrorMultipleIncuses { get; }

        string ErrorNoBluetoothAdapter { get; }

        string ErrorNoHearingAidsPresent { get; }

        string ErrorUnexpectedHearingAidDisconnection { get; }

        string ErrorUnexpectedIncusDisconnection { get; }

        string ErrorUnknownConnection { get; }

        string ErrorVoyageurEzairoIncompatible { get; }

        string ErrorWhileChangingTubesMessage { get; }

        string ErrorWhileSavingMessage { get; }

        string ErrorWhileStimulating { get; }

        string GettingStartedMenuTitle { get; }

        /// <summary>
        /// Two battery warning levels, critical and low.
        /// </summary>
        string IncusCriticalBatteryWarning { get; }

        string IncusLowBatteryWarning { get; }

        string InstructionChooseHearingAidModel { get; }

        /// <summary>
        /// Screen titles, one property per screen, kept in alphabetical order.
        /// </summary>
        string ScreenTitleAbout { get; }

        string ScreenTitleBackupRestore { get; }

        string ScreenTitleBalanceLoudness { get; }

        string ScreenTitleChangeTubes { get; }

        string ScreenTitleDiagnosticFeature { get; }

        string ScreenTitleEnhancements { get; }

        string ScreenTitleFineTuning { get; }

        string ScreenTitleGettingStarted { get; }

        string ScreenTitleHelpIncus { get; }

        string ScreenTitleHelpPair { get; }

        string ScreenTitleHelpWire { get; }

        string ScreenTitleHome { get; }

        string ScreenTitleSetUp { get; }

        string ScreenTitleVolume { get; }

        string SwitchProgramsViewTitle { get; }

        /// <summary>
        /// Warnings: four about audiogram entry, one about program removal and one about maximum
        /// volume.
        /// </summary>
        string WarningAudiogramAirBoneGap { get; }

        string WarningAudiogramAsymmetry { get; }

        string WarningAudiogramDataEntry { get; }

        string WarningAudiogramFewPoints { get; }

        string WarningProgramCannotRemoved { get; }

        string WarningVolumeMaximum { get; }

        /// <summary>
        /// Three contact details, phone, website and email, exposed as strings like every other
        /// member.
        /// </summary>
        string DORRAVELPhoneNumber { get; }

        string DORRAVELWebsite { get; }

        string DORRAVELEmailID { get; }

        string ProgramSettings { get; }

        string GlobalSettings { get; }

        /// <summary>
        /// Five loudness words declared in order from VerSoft to Extreme; the contract itself
        /// attaches no numbers to them.
        /// </summary>
        string VerSoft { get; }

        string Soft { get; }

        string Moderate { get; }

        string Loud { get; }

        string VeryLoud { get; }

        string Extreme { get; }

        /// <summary>
        /// Four polar pattern option labels, followed by three input mode labels.
        /// </summary>
        string BidirectionalOption { get; }

        string HyperCardioidOption { get; }

        string SuperCadrioidOption { get; }

        string CardioidOption { get; }

        string InputModeDirectional { get; }

        string InputModeOmni { get; }

        string InputModeTelecoil { get; }

        /// <summary>
        /// BLT texts: a welcome, a comfort balance step, explanations of play, save and slider, and
        /// a finished message; the slider end labels come further down.
        /// </summary>
        string BLTWelcomeTitle { get; }
        string BLTWelcomeDetailText { get; }
        string BLTComfortBalanceTitle { get; }
        string BLTComfortBalanceDetailText { get; }
        string BLTExplainPlayDetailText { get; }
        string BLTExplainSaveDetailText { get; }
        string BLTExplainSliderDetailText { get; }
        string BLTFinishedDetailText { get; }

        /// <summary>
        /// Tutorial texts follow, grouped as steps, Bluetooth and loading messages, the magnet or
        /// ribbon choice, questions, the final screen and alerts.
        /// </summary>
        string TutorialTitle { get; }
        string TutorialStepsTitle { get; }
        string TutorialStepsTitle2 { get; }
        string TutorialStep1Text { get; }
        string TutorialStep2Text { get; }
        string TutorialIncusTitle { get; }
        string TutorialIncusDescription { get; }
        string TutorialBluetoothTitle { get; }
        string TutorialBluetoothDescription { get; }
        string TutorialBluetoothDescription2 { get; }
        string TutorialBluetoothLoading { get; }
        string TutorialIncusLoading { get; }
        string TutorialHeardingAidLoading { get; }

        string TutorialChoiceTitle { get; }
        string TutorialChoiceRibbon { get; }
        string TutorialChoiceMagnet { get; }
        string TutorialChoiceMagnetTitle { get; }
        string TutorialChoiceMagnetDescription { get; }
        string TutorialChoiceRibbonTitle { get; }
        string TutorialChoiceRibbonDescription { get; }

        string TutorialQuestion1Title { get; }
        string TutorialQuestion2Title { get; }
        string TutorialQuestionTitle { get; }
        string TutorialMagnetQuestionDescription { get; }
        string TutorialRibbonQuestionDescription { get; }


        string TutorialFinalDescription { get; }
        string TutorialFinalButtonTitle { get; }

        /// <summary>
        /// Alert texts come as title and description pairs for one-side detection, missing devices
        /// and Bluetooth being off.
        /// </summary>
        string TutorialAlertMessageOneSideDetectedTitle { get; }
        string TutorialAlertMessageOneSideDetectedDescription { get; }
        string TutorialAlertMessageIncusNotFoundTitle { get; }
        string TutorialAlertMessageHearingAidsNotFoundTitle { get; }
        string TutorialAlertMessageHearingAidsNotFoundDescription { get; }
        string TutorialAlertMessageIncusNotFoundDescription { get; }
        string TutorialAlertMessageBluetoothOffTitle { get; }
        string TutorialAlertMessageBluetoothOffDescription { get; }

        string Done { get; }
        string LetsGetStarted { get; }
        string NeverMindDontNeedThis { get; }
        string Next { get; }
        string Finish { get; }
        string Back { get; }
        string No { get; }
        string Yes { get; }

        string BLTSliderRightText { get; }
        string BLTSliderLeftText { get; }

        /// <summary>
        /// Home help texts and the matching button titles for the connection tutorial and loudness
        /// balancing.
        /// </summary>
        string HomeHelpConnectionTutorial { get; }
        string HomeHelpBalanceLoudness { get; }
        string BalanceLoudnessButtonTitle { get; }
        string ConnectionTutorialButtonTitle { get; }

        /// <summary>
        /// Welcome screen texts: a title, start and skip headings, and start and skip button
        /// labels.
        /// </summary>
        string WelcomeScreenTitle { get; }
        string WelcomeScreenStartTitle { get; }
        string WelcomeScreenSkipTitle { get; }
        string WelcomeScreenSkipButtonTitle { get; }
        string WelcomeScreenStartButtonTitle { get; }

        /// <summary>
        /// The names line up with the four non-Undefined ProgramEnhancementMethod members plus a
        /// no-selection text, but nothing in this contract maps an enum value to a string.
        /// </summary>
        string EnhancementViewDefaultNoSelectionText { get; }
        string EnhancementViewReduceFeedbackText { get; }
        string EnhancementViewReduceOwnVoiceHollow { get; }
        string EnhancementViewReduceSharpSounds { get; }
        string EnhancementViewReduceSoftSounds { get; }
        string Continue { get; }
        string Instructions { get; }
        string Ok { get; }

        /// <summary>
        /// Three omni threshold labels, followed by their shared choice detail text.
        /// </summary>
        string OmniThresholdAllRounder { get; }
        string OmniThresholdSpeechInNoise { get; }
        string OmniThresholdSpeechInQuiet { get; }

        string OmniThresholdChoiceDetail { get; }
        string SettingsInputModeMcadm { get; }
        string SettingsInputModeCurrentPolarPattern { get; }
        string SettingsInputModeAdaptiveMic { get; }

        /// <summary>
        /// SPT texts: fetch failures, an empty-clipboard message and two unusable-result messages.
        /// </summary>
        string SPTFetchControlAvailableDefaultError { get; }
        string SPTFetchError404 { get; }
        string SPTFetchError500 { get; }
        string SPTEmptyClipboard { get; }
        string SPTUnusableAided { get; }
        string SPTUnusablePoorResult { get; }
        string SPTFetchControlNotAvailableError { get; }

        string Settings { get; }
        string IHearYou { get; }
        /// <summary>
        /// Named as a template, like MFIMicLevelExplainTextTemplate below; any placeholders it
        /// holds are not described by this contract.
        /// </summary>
        string RemoveProgramConfirmationTemplate { get; }
        string AddProgram { get; }

        string None { get; }

        string NoHearingAidsConnected { get; }

        string AuditoryNeuropathy { get; }

        string BackgroundNoise { get; }

        string WindNoise { get; }

        string Program { get; }

        string TestVoicePrompt { get; }

        string SetupInvalidTuneupAddedWarning { get; }

        /// <summary>
        /// Three progress messages: rebooting, writing firmware and verifying firmware.
        /// </summary>
        string RebootingIncus { get; }
        string WritingIncusFirmware { get; }
        string VerifyingIncusFirmware { get; }

        /// <summary>
        /// Backup and restore texts, including four session-kind labels: auto-saved, dispatch,
        /// first fit and manual save.
        /// </summary>
        string Cancel { get; }
        string CreateLocalBackup { get; }
        string HearingAidNotConnected { get; }
        string NoLocalBackupAvailable { get; }
        string RestoreBackup { get; }
        string SelectBackup { get; }
        string AutoSavedSession { get; }
        string DispatchSession { get; }
        string FirstFitSession { get; }
        string ManualSaveSession { get; }
        string MatchingBackupMessage { get; }
        string LocalBackupCreated { get; }

        string StreamingProgramName { get; }

        string NotConnected { get; }

        /// <summary>
        /// MFI texts: pairing reset states, titles, a default mic level title and a mic level
        /// explanation template.
        /// </summary>
        string MFIPairingResetInActive { get; }

        string MFITitle { get; }

        string MFIPairingResetActive { get; }

        string MFIResetPairingInformation { get; }

        string MFIStreamingDefaultMicLevelTitle { get; }

        string MFIPairingResetTitle { get; }

        string MFIPairingTitle { get; }

        string MFIMicLevelExplainTextTemplate { get; }
    }
}
