/*
 * Analytics screen identifiers, each given an explicit number so inserting a member leaves the
 * logged values unchanged.
 */
namespace DORRAVEL.IHearYou4.Core.Analytics
{
	public enum AnalyticScreenNames
	{
		/// <summary>
		/// Zero, so an uninitialised AnalyticScreenNames value reads as UnknownScreen.
		/// </summary>
		UnknownScreen = 0,
		WelcomeScreen = 1,
		VolumeScreen = 2,
		HomeScreen = 3,
		BalanceLoudnessScreen = 4,
		EnhancementsScreen = 5,
		FineTuningScreen = 6,
		SwitchProgramScreen = 7,
		ChangeTubeScreen = 8,
		AboutScreen = 9,
		SetupScreen = 10,
		NavigationScreen = 11,
		AdvancedSettingsScreen = 12,
		ProgramSettingsScreen = 13,
		GlobalSettingsScreen = 14,
		BluetoothManagementScreen = 15,
		SettingsScreen = 16,
		BluetoothInstructionScreen = 17,
		/// <summary>
		/// Values 18 through 31 are the connection tutorial screens, numbered in the order listed.
		/// </summary>
		ConnectionTutorialGetStartedScreen = 18,
		ConnectionTutorialIncusDescribeScreen = 19,
		ConnectionTutorialIncusGreenLightScreen = 20,
		ConnectionTutorialBluetoothInstructionScreen = 21,
		ConnectionTutorialBluetoothAndIncusPairedScreen = 22,
		ConnectionTutorialSelectCableTypeScreen = 23,
		ConnectionTutorialMagnetCableVideoScreen = 24,
		ConnectionTutorialRibbonCableVideoScreen = 25,
		ConnectionTutorialMagnetCableIncusLightOnScreen = 26,
		ConnectionTutorialRibbonIncusLightOnScreen = 27,
		ConnectionTutorialMagneticCableFlipScreen = 28,
		ConnectionTutorialRibbonCableFlipScreen = 29,
		ConnectionTutorialHAConnectedScreen = 30,
		ConnectionTutorialHearingAidOnHeadScreen = 31,
		BackupScreen = 32,

	}
}
