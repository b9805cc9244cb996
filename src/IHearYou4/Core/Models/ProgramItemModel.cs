using System.Collections.Generic;
using DORRAVEL.InfoPredict;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.Models.Fitting;
using System;


namespace DORRAVEL.IHearYou4.Core.Models {
	/// <summary>
	/// Immutable struct to hold the state of the settings on the program item pane (customise here, don't forget to update the IEquatable implementation!)
	/// </summary>
	public struct HearingAidProgramState : IEquatable<HearingAidProgramState> {
		/// <summary>
		/// ProgramCode.Off marks a program slot with no program in it.
		/// </summary>
		public ProgramCode Code { get; }
		public bool IsActive { get; }
		public int ProgramNumber { get; }

		public HearingAidProgramState(ProgramCode code, int currentProgramNumber, bool isActive) {
			this.Code = code;
			this.ProgramNumber = currentProgramNumber;
			this.IsActive = isActive;
		}

		/// <summary>
		/// IsActive is left out of equality, so a change in focus alone compares equal to the old
		/// state.
		/// </summary>
		public bool Equals(HearingAidProgramState other) {
			return this.Code == other.Code
				&& this.ProgramNumber == other.ProgramNumber;
		}
	}

	public sealed class ProgramItemModel : BaseModel<HearingAidProgramState> {
		public IEnumerable<ProgramCode> AvailableProgramCodes => Aid.PlatformModel.AvailableProgramCodes;

		public ProgramItemModel( int programNumber, HearingAid baseHearingAid, ITaskDoer TaskDoer) : base(baseHearingAid, TaskDoer, BaseState(baseHearingAid, programNumber)) {
			this.Aid.LiveProgramChanged += LiveProgramUpdated;
		}

		public static HearingAidProgramState BaseState(HearingAid Aid, int programNumber) =>
			new HearingAidProgramState(
					code: Aid.AllPrograms.ContainsKey(programNumber) ? Aid.AllPrograms[programNumber].ProgramCode : ProgramCode.Off,
					currentProgramNumber: programNumber,
					isActive: programNumber == Aid.LiveProgramNumber);

		/// <summary>
		/// The state has been modified through the View, so the Model should be updated to reflect this.
		/// </summary>
		protected override void Preview(HearingAidProgramState oldState, HearingAidProgramState newState) {
			// if the change gave this program focus, then activate it
			if (!oldState.IsActive && newState.IsActive) {
				// Gaining focus only activates the program; any code change made in the same step
				// is not applied.
				Aid.ActivateProgram(newState.ProgramNumber);
				Aid.Activate();
			}
			// if the change doesn't have to do with state, make the change, because we're not being asked to turn off
			else if (newState.Code != ProgramCode.Off) {
				// the gain settings for the program are defined by what the audiologist selected when fitting.
				// We select that program as the base, which has those gain settings.
				var baseProgram = Aid.AllPrograms[1].Fitting;

				// We have to pass the telecoil sensitivity because this program might not have a 3rd CAS
				var baseProgramWithCode = baseProgram.AsDifferentPurpose(newState.Code, Aid.TelecoilSensitiviy);

				// Some info is also stored on a separate object to AHP_Data. We create a new one with the new code, then update the Aid.
				ProgramData newProgram = ProgramData.CreateProgram(Aid, newState.ProgramNumber, baseProgramWithCode);
				Aid.SetProgram(newProgram);
			}
			else if (newState.Code == ProgramCode.Off) {
				Aid.UnsetProgram(newState.ProgramNumber);
			}

			// Runs on every path, including a pure activation.
			Aid.MakeDirty();    // ensure the program state is captured in any Aid_Backup
		}

		private void LiveProgramUpdated(object sender, EventArgs args) {
			// Rebuilds the state from the aid so the pane follows program changes made elsewhere.
			PreviewedState = BaseState(Aid, PreviewedState.ProgramNumber);
			OnPreviewCompleted();
		}

		public override void ViewIsHiding() {
			base.ViewIsHiding();
			// Unsubscribes so the aid's event does not keep this model alive after the view hides.
			Aid.LiveProgramChanged -= LiveProgramUpdated;
		}
	}
}
