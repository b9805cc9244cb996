/*
 * Drives the Switch programs screen through HostSession commands and checks both the view model
 * and the simulated aids behind the adapter. The screen's AllPrograms is zero-based, a hearing
 * aid's AllPrograms is keyed from 1, CurrentLiveProfileNumber counts from 1, and the adapter's
 * LiveProgramIndex is zero-based. So screen entry 1, profile number 2, aid key 2 and live index 1
 * all name the same program. The dialogAnswers lines are consumed in order, one per confirmation
 * question.
 */
using System.IO;
using System.Linq;
using DORRAVEL.Comms;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.Simulation;
using Xunit;

namespace DORRAVEL.IHearYou.Tests
{
    /// <summary>The program list (Switch programs) and the save pipeline, run as a user would from the host.</summary>
    public class ProgramsAndSaveTests
    {
        [Fact]
        public void ActivateMakesTheProgramLiveOnBothAids()
        {
            using var session = new HostSession().Connected();

            session.Run("go SwitchPrograms", "run AllPrograms[1].Activate");

            var programs = Assert.IsType<CreateProgramViewModel>(session.Screen);
            Assert.Equal(2, programs.CurrentLiveProfileNumber);
            Assert.Equal(ProgramState.Selected, programs.AllPrograms[1].ProgramState);
            // Both aids report the zero-based live index of the program activated on screen entry
            // 1.
            Assert.Equal(1, session.Setup.Adapter.Aid(ProgrammerCable.Left).LiveProgramIndex);
            Assert.Equal(1, session.Setup.Adapter.Aid(ProgrammerCable.Right).LiveProgramIndex);
        }

        [Fact]
        public void NextAndPreviousWrapOverEmptySlots()
        {
            using var session = new HostSession().Connected();
            session.Run("go SwitchPrograms");
            var programs = Assert.IsType<CreateProgramViewModel>(session.Screen);

            // Programs 1 and 2 exist; slots 3 and 4 are empty.
            session.Run("run NextProfile", "run NextProfile");
            // Program 1 is live at the start. The first NextProfile goes to 2, and the second
            // skips empty slots 3 and 4 and wraps back to 1.
            Assert.Equal(1, programs.CurrentLiveProfileNumber);

            session.Run("run PreviousProfile");
            // PreviousProfile from 1 wraps backwards past the empty slots to 2.
            Assert.Equal(2, programs.CurrentLiveProfileNumber);
        }

        [Fact]
        public void CreateFillsAnEmptySlotWithProgramOnesFitting()
        {
            using var session = new HostSession().Connected();

            session.Run("go SwitchPrograms");
            // Screen entry 0 already holds a program, so Create is refused there. Create works
            // only on an empty slot such as entry 2.
            Assert.Contains("cannot execute now", session.Run("run AllPrograms[0].Create Music"));
            session.Run("run AllPrograms[2].Create Music");

            var programs = Assert.IsType<CreateProgramViewModel>(session.Screen);
            Assert.Equal(ProgramCode.Music, programs.AllPrograms[2].ProgramCode);
            var aid = session.Setup.HearingAids[audEar.Left];
            // Screen entry 2 is aid key 3.
            Assert.Equal(ProgramCode.Music, aid.AllPrograms[3].ProgramCode);
            // The new Music program starts from a copy of program 1's fitting values.
            Assert.Equal(aid.AllPrograms[1].Fitting.Values, aid.AllPrograms[3].Fitting.Values);
        }

        [Fact]
        public void RemoveTakesTheProgramAwayOnlyAfterYes()
        {
            // The answers decline the first Remove and confirm the second.
            using var session = new HostSession(dialogAnswers: "n\ny\n").Connected();
            session.Run("go SwitchPrograms");
            var programs = Assert.IsType<CreateProgramViewModel>(session.Screen);

            session.Run("run AllPrograms[1].Remove");
            Assert.Equal(ProgramCode.Telecoil, programs.AllPrograms[1].ProgramCode);

            session.Run("run AllPrograms[1].Remove");
            Assert.Equal(ProgramCode.OFF, programs.AllPrograms[1].ProgramCode);
            // The confirmed removal is checked on the right aid, so it applies to both aids, not
            // only the left one.
            Assert.False(session.Setup.HearingAids[audEar.Right].AllPrograms.ContainsKey(2));
        }

        [Fact]
        public void SaveWritesTheAidsAndTheProgramsReadBackAfterReconnect()
        {
            // "n" declines the online backup question asked by the first save.
            using var session = new HostSession(dialogAnswers: "n\n").Connected();
            session.Run("go SwitchPrograms", "run AllPrograms[2].Create Music", "run SaveCommand");

            var programs = Assert.IsType<CreateProgramViewModel>(session.Screen);
            Assert.True(programs.SavedSuccessfully);
            // Every entry in the Busy map has returned to NotBusy once the save completes.
            Assert.All(programs.Busy.Values, b => Assert.Equal(BusyState.NotBusy, b));
            var left = session.Setup.Adapter.Aid(ProgrammerCable.Left);
            var sent = left.Sent.Select(a => a.ActionId).ToList();
            var write = sent.LastIndexOf("WriteProgramAndStartupDelay");
            // The last occurrence of each action is used because connecting sends actions too. On
            // the left aid the save must mute, then write, then activate.
            Assert.True(sent.LastIndexOf("Mute") < write && write < sent.LastIndexOf("Activate"));
            Assert.Equal(SimulatedAidStatus.Active, left.Status);
            // The save leaves two files in the backups folder under the session's data folder.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(session.DataFolder, "backups")).Length);
            // Declining the question leaves the online backup setting off.
            Assert.False(session.Setup.Settings.IsOnlineBackupEnabled);

            session.Run("run SaveCommand");
            // Splitting the output on "[question]" and skipping the first part counts the
            // questions asked. After one refusal, the second save does not ask again.
            Assert.Single(session.Output.Split("[question]").Skip(1));

            // The disconnect and connect make the screen read the programs back from the aids, so
            // the Music program has to have been written there.
            session.Run("go Home", "run ToggleConnection", "run ToggleConnection", "go SwitchPrograms");
            programs = Assert.IsType<CreateProgramViewModel>(session.Screen);
            Assert.Equal(
                new[] { ProgramCode.QuietProgram, ProgramCode.Telecoil, ProgramCode.Music, ProgramCode.OFF },
                programs.AllPrograms.Select(p => p.ProgramCode));
        }
    }
}
