/*
 * Defines the enhancement state type, a model that applies a chosen enhancement to a hearing aid's
 * live profile, and extension methods that build each enhancement as per-frequency offsets. The
 * model's Preview removes any earlier enhancement and asks the live profile for the new one. It
 * then applies that enhancement, writes the profile to the aid's RAM and marks the aid dirty.
 * ReduceOwnVoiceHollow and ReduceSoftSounds use fixed offsets by frequency band. ReduceFeedback
 * and ReduceSharpSounds also read the program's current fitting values.
 */
using DORRAVEL.InfoPredict;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace DORRAVEL.IHearYou4.Core.Models {
	///<summary>Immutable struct to store the state of settings that relate to gain.</summary>
	public struct EnhancementState : System.IEquatable<EnhancementState> {
		public ProgramEnhancementMethod? SelectedEnhancement { get; }

		public EnhancementState(ProgramEnhancementMethod? SelectedEnhancement) {
			this.SelectedEnhancement = SelectedEnhancement;
		}

		/// <summary>
		/// Compares HasValue as well as the value, so null and the enum's default value are not
		/// equal even though GetValueOrDefault matches for both.
		/// </summary>
		public bool Equals(EnhancementState other) =>
			this.SelectedEnhancement.GetValueOrDefault() == other.SelectedEnhancement.GetValueOrDefault() &&
			this.SelectedEnhancement.HasValue == other.SelectedEnhancement.HasValue;
	}

	internal sealed class EnhancementModel : BaseModel<ProgramEnhancementMethod?> {
		/// <summary>
		/// The starting state is the method of the enhancement already applied to the live profile,
		/// or null when none is applied.
		/// </summary>
		public EnhancementModel(HearingAid aid, ITaskDoer taskDoer) : base(aid, taskDoer, GetStateFromHearingAid(aid)) { }

		private static ProgramEnhancementMethod? GetStateFromHearingAid(HearingAid ha) =>
			ha.LiveProfile.AppliedEnhancement?.Method;

		protected override void Preview(ProgramEnhancementMethod? oldState, ProgramEnhancementMethod? newState) {

			// Removal here depends only on a non-null old state. A null new state also reaches
			// RemovePrevEnhancement in the switch below.
			if (oldState != null) {
				Aid.LiveProfile.RemovePrevEnhancement();
			}

			switch (newState) {
				case ProgramEnhancementMethod.ReduceFeedback:
					Aid.LiveProfile.ApplyEnhancement(Aid.LiveProfile.ReduceFeedback());
					break;
				case ProgramEnhancementMethod.ReduceOwnVoiceHollow:
					Aid.LiveProfile.ApplyEnhancement(Aid.LiveProfile.ReduceOwnVoiceHollow());
					break;
				case ProgramEnhancementMethod.ReduceSharpSounds:
					Aid.LiveProfile.ApplyEnhancement(Aid.LiveProfile.ReduceSharpSounds());
					break;
				case ProgramEnhancementMethod.ReduceSoftSounds:
					Aid.LiveProfile.ApplyEnhancement(Aid.LiveProfile.ReduceSoftSounds());
					break;
				case null:
					Aid.LiveProfile.RemovePrevEnhancement();
					break;

			}
			// Runs for every new state, including null and any method not in the switch, so the
			// live profile is written and the aid marked dirty in each case.
			Aid.WriteProgramToRAM(Aid.LiveProfile);
			Aid.MakeDirty();
		}

	}

	public static class EnhancementExtensions {
		const int FEEDBACK_DOWN_dB = 5;
		const int BASS_REDUCTION_dB = 2;
		const int VERY_SMALL_GAIN_REDUCTION_SOFT_SOUNDS = 1;
		const int SMALL_GAIN_REDUCTION_SOFT_SOUNDS = 2;
		const int BIG_GAIN_REDUCTION_SOFT_SOUNDS = 4;
		/// <summary>
		/// Smallest gap in dB that ReduceSharpSounds keeps between the maximum output limit and the
		/// comfort target.
		/// </summary>
		const int MIN_MOL_CT_GAP = 11;
		const int VERY_SMALL_MOL_REDUCTION_LOUD_SOUNDS = 1;
		const int SMALL_MOL_REDUCTION_LOUD_SOUNDS = 2;
		const int BIG_MOL_REDUCTION_LOUD_SOUNDS = 3;
		const int VERY_BIG_MOL_REDUCTION_LOUD_SOUNDS = 4;

		public static ProgramEnhancement ReduceFeedback(this ProgramData prog) {
			var offsets = new Dictionary<int, int>();

			// First freq/point with the maximum maximum gain
			int maxMaxGain = prog.BiggestMaxGain;
			// Picks the first fitting point whose MaximumGain equals BiggestMaxGain; First throws
			// if no point matches.
			int maxMaxGainFreq = prog.Fitting.Values.First(p => p.MaximumGain == maxMaxGain).Frequency;
			offsets[maxMaxGainFreq] = -FEEDBACK_DOWN_dB;

			// All other freqs/points with maximum gain no more than 1 dB below the reduced maximum maximum gain
			int newMaxMaxGain = maxMaxGain - FEEDBACK_DOWN_dB;
			// Example: maximum gains are 40 at 1000 Hz, 36 at 2000, 34 at 3000 and 33 at 4000.
			// 1000 Hz gets -5, the target becomes 35 and the cut-off 34. So 2000 gets 35-36 = -1,
			// 3000 gets 35-34 = +1, and 4000 is left out. Any other point also at 40 would get -5.
			var nearMaxFreqs = prog.Fitting.Values
				.Where(p => p.MaximumGain >= (newMaxMaxGain - 1) && p.Frequency != maxMaxGainFreq)
				.Select(p => p.Frequency);

			foreach (int freq in nearMaxFreqs)
				offsets[freq] = newMaxMaxGain - prog.Fitting[freq].MaximumGain;

			return new ProgramEnhancement(
				ProgramEnhancementMethod.ReduceFeedback,
				offsets.Select(kv => new ProgramEnhancement.CasOffset {
					Frequency = kv.Key,
					GainOffset = kv.Value
				})
			);
		}

		public static ProgramEnhancement ReduceOwnVoiceHollow(this ProgramData prog) {
			// Frequencies up to 500 Hz get -4 dB on all four values, and those above 500 up to
			// 1000 Hz get -2. Higher frequencies get no offset.
			var firstBlockFreqs = Fitting.FittingFrequencies.Where(k => k <= 500);
			var secondBlockFreqs = Fitting.FittingFrequencies.Where(k => k > 500 && k <= 1000);

			return new ProgramEnhancement(
				ProgramEnhancementMethod.ReduceOwnVoiceHollow,
				firstBlockFreqs
					.Select(f => new ProgramEnhancement.CasOffset {
						Frequency = f,
						AudibilityTargetOffset = -BASS_REDUCTION_dB * 2,
						ComfortTargetOffset = -BASS_REDUCTION_dB * 2,
						GainOffset = -BASS_REDUCTION_dB * 2,
						MaximumOutputLimitOffset = -BASS_REDUCTION_dB * 2
					}).Concat(
						secondBlockFreqs
					.Select(f => new ProgramEnhancement.CasOffset {
						Frequency = f,
						AudibilityTargetOffset = -BASS_REDUCTION_dB,
						ComfortTargetOffset = -BASS_REDUCTION_dB,
						GainOffset = -BASS_REDUCTION_dB,
						MaximumOutputLimitOffset = -BASS_REDUCTION_dB
					})
				)
			);
		}

		public static ProgramEnhancement ReduceSoftSounds(this ProgramData prog) {
			// Changes gain only: -1 dB from 1500 up to below 2000 Hz, -2 at exactly 2000 and -4
			// above. Frequencies below 1500 are not changed.
			var firstBlockFreqs = Fitting.FittingFrequencies.Where(k => k >= 1500 && k < 2000);
			var secondBlockFreqs = Fitting.FittingFrequencies.Where(k => k == 2000);
			var thirdBlockFreqs = Fitting.FittingFrequencies.Where(k => k > 2000);

			return new ProgramEnhancement(
				ProgramEnhancementMethod.ReduceSoftSounds,
				firstBlockFreqs
					.Select(f => new ProgramEnhancement.CasOffset {
						Frequency = f,
						GainOffset = -VERY_SMALL_GAIN_REDUCTION_SOFT_SOUNDS,
					}).Concat(
						secondBlockFreqs
						.Select(f => new ProgramEnhancement.CasOffset {
							Frequency = f,
							GainOffset = -SMALL_GAIN_REDUCTION_SOFT_SOUNDS,
						})
					).Concat(
						thirdBlockFreqs
						.Select(f => new ProgramEnhancement.CasOffset {
							Frequency = f,
							GainOffset = -BIG_GAIN_REDUCTION_SOFT_SOUNDS,
						})
					)
			);
		}


		public static ProgramEnhancement ReduceSharpSounds(this ProgramData prog) {
			// MOL offsets step down by band: -1 below 1500 Hz, -2 from 1500 to below 2000, -3 at
			// 2000 and -4 above.
			var firstBlockFreqs = Fitting.FittingFrequencies.Where(f => f < 1500);
			var secondBlockFreqs = Fitting.FittingFrequencies.Where(f => f >= 1500 && f < 2000);
			var thirdBlockFreqs = Fitting.FittingFrequencies.Where(f => f == 2000);
			var fourthBlockFreqs = Fitting.FittingFrequencies.Where(f => f > 2000);

			var offsets = firstBlockFreqs
					.Select(f => new ProgramEnhancement.CasOffset {
						Frequency = f,
						MaximumOutputLimitOffset = -VERY_SMALL_MOL_REDUCTION_LOUD_SOUNDS
					})
					.Concat(
						secondBlockFreqs
						.Select(f => new ProgramEnhancement.CasOffset {
							Frequency = f,
							MaximumOutputLimitOffset = -SMALL_MOL_REDUCTION_LOUD_SOUNDS
						})
					)
					.Concat(
						thirdBlockFreqs
						.Select(f => new ProgramEnhancement.CasOffset {
							Frequency = f,
							MaximumOutputLimitOffset = -BIG_MOL_REDUCTION_LOUD_SOUNDS
						})
					)
					.Concat(
						fourthBlockFreqs
						.Select(f => new ProgramEnhancement.CasOffset {
							Frequency = f,
							MaximumOutputLimitOffset = -VERY_BIG_MOL_REDUCTION_LOUD_SOUNDS
						})
					).Select(a => {
						/// Calculate the difference in dB between MOL and CT for input argument
						IFittingPoint point = prog.Fitting[a.Frequency];
						// This is the gap left between the reduced MOL and the current comfort
						// target. The Select is lazy, so prog.Fitting is read whenever the offsets
						// are enumerated.
						int molCtDiff = point.MaximumOutputLimit + a.MaximumOutputLimitOffset - point.ComfortTarget;

						// Example: MOL 100 and CT 92 at 2000 Hz give 100-3-92 = 5, which is below
						// 11. So CT and AT both get 5-11 = -6, leaving MOL at 97 and CT at 86,
						// exactly 11 apart.
						if (molCtDiff >= MIN_MOL_CT_GAP) {
							// MOL is at least MIN_MOL_CT_GAP above CT, MOL reduction is acceptable
							return a;
						} else {
							// MOL is less than MIN_MOL_CT_GAP above CT, reduce exactly enough to bring MOL back down to MIN_MOL_CT_GAP above CT
							return new ProgramEnhancement.CasOffset {
								Frequency = a.Frequency,
								MaximumOutputLimitOffset = a.MaximumOutputLimitOffset,
								ComfortTargetOffset = molCtDiff - MIN_MOL_CT_GAP, // modify CT to allow the needed reduction
								AudibilityTargetOffset = molCtDiff - MIN_MOL_CT_GAP // modify AT to allow the needed reduction
							};
						}
					});

			return new ProgramEnhancement(
				ProgramEnhancementMethod.ReduceSharpSounds,
				offsets
			);
		}
	}
}
