/*
 * Holds a hearing aid's volume preview state. The constructor records the aid's volume range and
 * builds a Fitting from the live profile's values and purpose, and Preview applies each new volume
 * change against that stored fitting and marks the aid dirty.
 */
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Helpers.Extensions;
using DORRAVEL.InfoPredict;

namespace DORRAVEL.IHearYou4.Core.Models
{
	public sealed class VolumeModel : BaseModel<VolumeState>
	{
		public int MaxVolume { get; }

		public int MinVolume { get; }

		public bool HearingAidIsMute => Aid.HearingAidStatus == HAStatus.Mute;

		private IFitting BaseFitting;

		public VolumeModel(HearingAid baseHearingAid, ITaskDoer TaskDoer)
			: base(baseHearingAid, TaskDoer, new VolumeState(baseHearingAid.LiveProfile.Fitting.Volume(), 0))
		{
			MaxVolume = Aid.MaxVolume();
			MinVolume = Aid.MinVolume();

			BaseFitting = new Fitting(Aid.LiveProfile.Fitting.Values, Aid.LiveProfile.Fitting.FittingPurpose);
		}

		protected override void Preview(VolumeState oldState, VolumeState newState)
		{
            // Only the sums are compared, so value 5 with change 1 and value 6 with change 0 both
            // give 6 and skip the update.
            if(newState.VolumeValue + newState.VolumeChange != oldState.VolumeValue + oldState.VolumeChange)
            {
                Aid.MakeUpdatesToVolume(BaseFitting, newState.VolumeChange);
                Aid.MakeDirty();
            }
		}
	}
}
