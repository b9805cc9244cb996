using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.Logger;
using MvvmCross.Platform;
using System;

namespace DORRAVEL.IHearYou4.Core.Models {
	/// <summary>
	/// Immutable struct to store the state of settings that relate to gain.
	/// </summary>
	public struct VolumeState : IEquatable<VolumeState> {
		public int VolumeValue { get; }
		public int VolumeChange { get; }

		/// <summary>
		/// VolumeChange defaults to 0, and both fields must match for two states to be equal.
		/// </summary>
		public VolumeState(int volume, int volumeChange = 0) {
			VolumeValue = volume;
			VolumeChange = volumeChange;
		}

		public bool Equals(VolumeState other) =>
			  VolumeValue == other.VolumeValue && VolumeChange == other.VolumeChange;
	}
}
