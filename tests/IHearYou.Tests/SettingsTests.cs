/*
 * Drives the Program settings and Global settings screens and compares three places. These are the
 * screen's view model, the app-side values in EulearDevice.Properties, and the simulated aid's
 * Memory, which only changes when something is written. An edit changes the app-side value at
 * once. A save writes it to the aids, and leaving without a save puts the old app-side value back.
 * Reconnect then shows what the aids actually hold. Property paths are dotted, and Programs.0 is
 * the program these screens edit.
 */
using System.Linq;
using DORRAVEL.Comms;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings;
using DORRAVEL.InfoPredict.Platform;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>
    /// Program settings (AdvancedSettingsViewModel and its sections) and Global settings
    /// (GlobalSettingsWrapperViewModel), run from the host's side menu after a connect.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>Disconnects and connects again from Home, so the screens read what the aids hold.</summary>
        private static void Reconnect(HostSession session) =>
            session.Run("go Home", "run ToggleConnection", "run ToggleConnection");

        /// <summary>
        /// Reads the value the simulated aid holds after writes, not the app-side copy that edits
        /// change directly.
        /// </summary>
        private static string Stored(HostSession session, ProgrammerCable cable, string path) =>
            session.Setup.Adapter.Aid(cable).Memory[path].ValueAsString();

        [Fact]
        public void ProgramSettingsSaveWritesTheLiveProgramOfBothAidsAndAReconnectReadsItBack()
        {
            // "n" declines the online backup question asked by the save.
            using var session = new HostSession(dialogAnswers: "n\n").Connected();

            // PropertyList.SearchTerm filters the raw property rows, and SearchResults[0] is the
            // first match. Each ear's value is set separately.
            session.Run("go ProgramSettings",
                "set Input.SelectedInputMode Telecoil",
                "set Input.IsTelecoilMixingEnabled true",
                "set Feedback.DfbcMode SlowStrongDfbc",
                "set Iss.Selected Strong",
                "set Wnr.Selected Off",
                "set Enr.Selected Moderate",
                "set PropertyList.SearchTerm NoiseReductionRatio",
                "set PropertyList.SearchResults[0].LeftData.InputValue 0.75",
                "set PropertyList.SearchResults[0].RightData.InputValue 0.75",
                "run SaveCommand");

            foreach (var cable in new[] { ProgrammerCable.Left, ProgrammerCable.Right })
            {
                // Each aid receives a write of program index 0.
                Assert.Contains(session.Setup.Adapter.Aid(cable).Sent, a => a.ToString() == "WriteProgramAndStartupDelay ProgramIndexToWrite=0");
                Assert.Equal("0.75", Stored(session, cable, "Programs.0.EnrModule.NoiseReductionRatio_dB_Per_dBSPL"));
            }
            Reconnect(session);
            session.Run("go ProgramSettings");
            var screen = Assert.IsType<AdvancedSettingsViewModel>(session.Screen);
            Assert.Equal((UIChoice?)UIChoice.Telecoil, screen.Input.SelectedInputMode);
            Assert.True(screen.Input.IsTelecoilMixingEnabled);
            Assert.Equal(DfbcPresets.SlowStrongDfbc, screen.Feedback.DfbcMode);
            Assert.Equal(IssPresets.Strong, screen.Iss.Selected);
            Assert.Equal(WnrPresets.Off, screen.Wnr.Selected);
            // The Moderate noise reduction preset reads back together with a maximum attenuation
            // of 10.
            Assert.Equal((EnrPresets.Moderate, 10), (screen.Enr.Selected, screen.Enr.MaxAttenuation));
        }

        [Fact]
        public void LeavingEitherSettingsScreenWithoutSavingPutsTheOldValuesBack()
        {
            using var session = new HostSession().Connected();
            // The left aid's app-side properties, which change as soon as a screen value is set.
            var left = session.Setup.HearingAids[audEar.Left].EulearDevice.Properties;

            session.Run("go ProgramSettings", "set Iss.Selected Strong", "set Input.SelectedInputMode Directional");
            // Before any save, the app-side values have already moved off the stored ISS strength
            // of 4 and the OmniModule input.
            Assert.NotEqual("4", left["Programs.0.IssModule.Strength_dB"].ValueAsString());
            Assert.NotEqual("OmniModule", left["Programs.0.InputModule"].ValueAsString());
            session.Run("go GlobalSettings", "set Global.VolumeMaximum 2", "set Global.StartupDelay 7");
            // The global edits also reach the app-side values immediately.
            Assert.Equal(("2", "7"), (left["Programs.0.ProgramConfigModule.VolumeMax_dB"].ValueAsString(), left["Programs.StartupDelay_s"].ValueAsString()));
            session.Run("go Home");

            // Going Home without saving restores every edited value from both screens, including
            // the stored 6 and 2 for volume maximum and startup delay.
            Assert.Equal("4", left["Programs.0.IssModule.Strength_dB"].ValueAsString());
            Assert.Equal("OmniModule", left["Programs.0.InputModule"].ValueAsString());
            Assert.Equal("6", left["Programs.0.ProgramConfigModule.VolumeMax_dB"].ValueAsString());
            Assert.Equal("2", left["Programs.StartupDelay_s"].ValueAsString());
            // Nothing was written to the aid.
            Assert.DoesNotContain(session.Setup.Adapter.Aid(ProgrammerCable.Left).Sent, a => a.ActionId.StartsWith("Write"));
        }

        [Fact]
        public void GlobalSettingsSaveResetsThePairingAndAReconnectReadsTheLevelsBack()
        {
            using var session = new HostSession(dialogAnswers: "n\n").Connected();
            // Read from the left aid and compared below with the right aid, so both aids are
            // expected to hold the same pairing value.
            var pairingBefore = Stored(session, ProgrammerCable.Left, "GlobalModules.MfiModule.PairingVersionIdentifierPart1");

            session.Run("go GlobalSettings",
                "set Global.StartupDelay 6",
                "set Global.VolumeMaximum 4",
                "set Global.VolumeMinimum -8",
                "set Global.ProgramBeepLevel -4",
                "set Global.GeneralBeepLevel 1",
                "set Global.VoicePromptLevel -10",
                "set Global.MFIMicLevel 2",
                "set Global.NeedsToResetPairing true",
                "run SaveCommand");

            // Asking for a pairing reset makes the save raise PairingVersionIdentifierPart1 by
            // one.
            Assert.Equal(int.Parse(pairingBefore) + 1, int.Parse(Stored(session, ProgrammerCable.Right, "GlobalModules.MfiModule.PairingVersionIdentifierPart1")));
            Reconnect(session);
            session.Run("go GlobalSettings");
            var global = Assert.IsType<GlobalSettingsWrapperViewModel>(session.Screen).Global;
            // GeneralBeepLevel is read back through the nullable TuneAlertLevel; StartupDelay and
            // MFIMicLevel are decimals.
            Assert.Equal((6m, 4, -8, -4, 1, -10, 2m), (global.StartupDelay, global.VolumeMaximum, global.VolumeMinimum,
                global.ProgramBeepLevel, global.TuneAlertLevel.Value, global.VoicePromptLevel, global.MFIMicLevel));
            // The pairing reset request reads back as not pending after reconnecting.
            Assert.False(global.NeedsToResetPairing);
        }

        [Fact]
        public void PlayingAVoicePromptUsesTheUnsavedLevelAndLeavesTheSavedOneOnTheAid()
        {
            using var session = new HostSession().Connected();

            session.Run("go GlobalSettings", "set Global.VoicePromptLevel -12", "run Global.PlayVoicePromptCommand",
                "run Global.PlaySampleTuneCommand", "run Global.RewriteVoicePromptCommand");

            var aid = session.Setup.Adapter.Aid(ProgrammerCable.Left);
            var sent = aid.Sent.Select(a => a.ToString()).ToList();
            // Playing the voice prompt names the Program1 event, and the sample tune names the
            // PowerupRamp event.
            Assert.Contains($"{VoicePromptsPlayActionIds.Action} {VoicePromptsPlayActionIds.EventNameToPlay}=Program1", sent);
            Assert.Contains($"{TuneAlertsPlayActionIds.Action} {TuneAlertsPlayActionIds.EventNameToPlay}={TuneAlertsPropertyItemIds.PowerupRamp}", sent);
            Assert.Contains(aid.Sent, a => a.ActionId == VoicePromptsWriteActionIds.Action && a.Parameters[VoicePromptsWriteActionIds.EventNameToWrite] == "Program1");
            // The aid's stored level stays at the saved -6 while the app-side value holds the
            // unsaved -12. The rewrite action for Program1 was still sent.
            Assert.Equal("-6", aid.Memory["VoicePromptsModule.Program1.Volume_dB"].ValueAsString());
            Assert.Equal("-12", session.Setup.HearingAids[audEar.Left].EulearDevice.Properties["VoicePromptsModule.Program1.Volume_dB"].ValueAsString());
        }

        [Fact]
        public void AnUnparsableRawValueShowsItsErrorAndLeavesTheProperty()
        {
            using var session = new HostSession().Connected();

            // The search term matches exactly one row, which Single relies on below.
            session.Run("go ProgramSettings", "set PropertyList.SearchTerm IssModule.Strength",
                "set PropertyList.SearchResults[0].LeftData.InputValue abc");

            var row = Assert.IsType<AdvancedSettingsViewModel>(session.Screen).PropertyList.SearchResults.Single().LeftData;
            Assert.False(string.IsNullOrEmpty(row.Error));
            // The row shows an error and its serialised value stays at the stored 4.
            Assert.Equal("4", row.SerialisedValue);
        }

        [Fact]
        public void TurningWindNoiseReductionOffTurnsDualMicWnrOff()
        {
            using var session = new HostSession().Connected();
            // The property object is taken once and read again after each change.
            var dualMic = session.Setup.HearingAids[audEar.Left].EulearDevice.Properties["Programs.0.WnrModule.DualMicModeEnabled"];

            session.Run("go ProgramSettings", "set PropertyList.SearchTerm DualMic",
                "set PropertyList.SearchResults[0].LeftData.InputValue True");
            Assert.Equal("True", dualMic.ValueAsString());
            // Choosing Off for wind noise reduction also clears DualMicModeEnabled, which had just
            // been set to True.
            session.Run("set Wnr.Selected Off");

            Assert.Equal("False", dualMic.ValueAsString());
        }

        [Fact]
        public void TheFastSpeedSliderShowsOnlyForTheFastFeedbackCanceller()
        {
            using var session = new HostSession().Connected();
            session.Run("go ProgramSettings");
            var feedback = Assert.IsType<AdvancedSettingsViewModel>(session.Screen).Feedback;
            // The default feedback canceller shows the fast-speed slider; switching to
            // SlowStrongDfbc hides it.
            Assert.Equal(DfbcDisplayMode.FastSpeedExponentSlider, feedback.DisplayMode);

            session.Run("set Feedback.DfbcMode SlowStrongDfbc");

            Assert.Equal(DfbcDisplayMode.None, feedback.DisplayMode);
        }

        [Fact]
        public void TelecoilMixingKeepsTheStoredPolarPattern()
        {
            using var session = new HostSession().Connected();

            // The polar pattern is changed while Telecoil is selected, and only then is mixing
            // enabled.
            session.Run("go ProgramSettings", "set Input.SelectedInputMode Telecoil",
                "set PropertyList.SearchTerm MicrophoneModule.PolarPattern",
                $"set PropertyList.SearchResults[0].LeftData.InputValue {(int)PolarPattern.BroadLobe}",
                "set Input.IsTelecoilMixingEnabled true");

            // Enabling mixing leaves the polar pattern that was just stored in place.
            Assert.Equal(((int)PolarPattern.BroadLobe).ToString(),
                session.Setup.HearingAids[audEar.Left].EulearDevice.Properties["Programs.0.MicrophoneModule.PolarPattern"].ValueAsString());
        }
    }
}
