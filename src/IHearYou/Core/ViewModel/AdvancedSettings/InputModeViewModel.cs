/*
 * Exposes a hearing-aid pair's input-mode settings to the UI: microphone mode (directional,
 * telecoil, omni), the adaptive and multichannel switches, polar pattern, omni threshold, and
 * telecoil mixing and AGC. The outer view model reads and writes each value through ArbitrateGet
 * and ArbitrateSet over per-aid SideViewModel instances, which the base constructor receives
 * through Create. A SideViewModel reads its state as the closest matching input-module preset in
 * the aid's data. It writes by building a new InputModuleData with one field changed and applying
 * that preset's default properties. Outer setters then raise notifications for every dependent
 * property, since one preset write can change many of them.
 */
using System.Collections.Generic;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.Models.Fitting;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings.PropertyResolvers;
using TorreVik.Eulear.EulearApi.PropertyItems;
using DORRAVEL.IHearYou4.Core.Analytics;
using MixedMode = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MixedMode;
using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemExtensions;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
	public class InputModeViewModel : SettingsViewModel<InputModeViewModel.SideViewModel>, IInputView
	{
		public InputModeViewModel(HearingAidSet data, string propertyRootIdentifier, SettingsViewModel.UndoStacks undoStacks) : base(data, propertyRootIdentifier, undoStacks, Create)
		{
			// Fixed lists offered to the UI; they are built once here and are not narrowed by what
			// either aid supports.
			DirectionalityChoices = new[] { PolarPattern.Cardioid, PolarPattern.SuperCardioid, PolarPattern.HyperCardioid, PolarPattern.Bidirectional };
			AvailableOmniThresholdChoices = new[] { OmniThreshold.SpeechInQuiet, OmniThreshold.AllRounder, OmniThreshold.SpeechInNoise };
		}

		/// <summary>
		/// A null value is ignored entirely, with no analytics event, no write and no change
		/// notifications.
		/// </summary>
		public UIChoice? SelectedInputMode
		{
			get { return this.ArbitrateGet(s => s.SelectedInputMode); }
			set
			{
				if (value != null)
				{
					AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.InputModeUpdated.ToString(),label:"SelectedInputMode");
					this.ArbitrateSet((s, v) => s.SelectedInputMode = v, value);
					RaisePropertiesChanged();
				}
			}
		}

		/// <summary>
		/// Yields Directional, then Telecoil only when the aid reports a telecoil, then Omni, so
		/// the UI order stays the same with or without a telecoil.
		/// </summary>
		public IEnumerable<UIChoice> AvailableModes
		{
			get
			{
				yield return UIChoice.Directional;
				if (this.ArbitrateGet(s => s.HasTelecoil))
				{
					yield return UIChoice.Telecoil;
				}
				yield return UIChoice.Omni;
			}
		}

		private bool IsMcadmAvailable => this.ArbitrateGet(s => s.IsMcadmAvailable);

		private bool IsDDMAvailable => this.ArbitrateGet(s => s.IsDDMAvailable);

		public bool IsSelectedModeDirectional => SelectedInputMode == UIChoice.Directional;
		public bool IsSelectedModeAdaptable => SelectedInputMode == UIChoice.Directional;

		public bool IsAdaptiveMic
		{
			get { return this.ArbitrateGet(s => s.IsAdaptiveMic); }
			set
			{
				AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.AdaptiveMicUpdated.ToString(),label:"IsAdaptiveMic");
				this.ArbitrateSet((s, v) => s.IsAdaptiveMic = v, value);
				RaisePropertiesChanged();
			}
		}

        /// <summary>
        /// Multichannel can be chosen only in directional mode with the adaptive microphone on; the
        /// SelectedModeMultiChannel setter checks only the adaptive half.
        /// </summary>
        public bool IsMultichannelSelectable => IsSelectedModeDirectional && IsAdaptiveMic;
        public bool CanSwitchMcadmDDM => IsMcadmAvailable && IsDDMAvailable;

		public bool SelectedModeMultiChannel
		{
			get { return this.ArbitrateGet(s => s.SelectedModeMultiChannel); }
			set
			{
				// Writes are dropped while the adaptive microphone is off, so no analytics event
				// or notification follows.
				if (IsAdaptiveMic)
				{
					AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.MCADM_DDMModeToggled.ToString(),label:"SelectedModeMultiChannel");
					this.ArbitrateSet((s, v) => s.SelectedModeMultiChannel = v, value);
					RaisePropertiesChanged();
				}
			}
		}

		/// <summary>
		/// A manual polar pattern is offered only for a directional setup with the adaptive
		/// microphone off.
		/// </summary>
		public bool IsPatternChoiceAvailable => SelectedInputMode == UIChoice.Directional && !this.ArbitrateGet(s => s.IsAdaptiveMic);

		public PolarPattern CurrentPolarPattern
		{
			get { return this.ArbitrateGet(s => s.CurrentPolarPattern); }
			set
			{
				AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.PolarPatternUpdated.ToString(),label:"CurrentPolarPattern");
				this.ArbitrateSet((s, v) => s.CurrentPolarPattern = v, value);
				RaisePropertiesChanged();
			}
		}

		public IReadOnlyCollection<PolarPattern> DirectionalityChoices { get; }

		/// <summary>
		/// The omni threshold is offered only while the preset uses AdvanceMcadmDescProg and is
		/// adaptive.
		/// </summary>
		public bool IsOmniThresholdChoiceAvailable => SelectedModeMultiChannel && IsAdaptiveMic;

		public OmniThreshold? CurrentOmniThresholdValue
		{
			get { return this.ArbitrateGet(s => s.CurrentOmniThreshold); }
			set
			{
				this.ArbitrateSet((s, v) => s.CurrentOmniThreshold = v, value);
				RaisePropertiesChanged();
			}
		}

		public IReadOnlyCollection<OmniThreshold> AvailableOmniThresholdChoices { get; }

		/// <summary>
		/// Mixing is offered only while the current preset is a telecoil mode (TeleAgcOff or
		/// MixedMode) and the aid's defaults support MixedMode.
		/// </summary>
		public bool IsTelecoilMixingAvailable =>
			this.ArbitrateGet(s => s.CurrentPreset.InputMode == InputModePresets.TeleAgcOff ||
			                       s.CurrentPreset.InputMode == InputModePresets.MixedMode)
			&& this.ArbitrateGet(s => s.IsMixedModeAvailable);

		public bool IsTelecoilMixingEnabled
		{
			get { return this.ArbitrateGet(s => s.IsMixedModeEnabled); }
			set
			{
				AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.TelecoilMixingUpdated.ToString(), label:"IsTelecoilMixingEnabled");
				this.ArbitrateSet((s, v) => s.IsMixedModeEnabled = v, value);
				RaisePropertiesChanged();
			}
		}

		public decimal TelecoilMixingRatio
		{
			get { return this.ArbitrateGet(s => s.MixedModeRatio); }
			set { this.ArbitrateSet((s, v) => s.MixedModeRatio = v, value); RaisePropertiesChanged(); }
		}

		/// <summary>
		/// Uses the same telecoil-mode test as IsTelecoilMixingAvailable, but also requires the
		/// aid's defaults to support the telecoil AGC module.
		/// </summary>
		public bool IsTelecoilAgcAvailable =>
			this.ArbitrateGet(s => s.CurrentPreset.InputMode == InputModePresets.TeleAgcOff ||
			                       s.CurrentPreset.InputMode == InputModePresets.MixedMode)
			&& this.ArbitrateGet(s => s.IsTelecoilAgcAvailable);

		public bool IsTelecoilAgcEnabled
		{
			get { return this.ArbitrateGet(s => s.IsTelecoilAgcEnabled); }
			set
			{
				AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.TelecoilAGCUpdated.ToString(), label:"IsTelecoilAgcEnabled");
				this.ArbitrateSet((s, v) => s.IsTelecoilAgcEnabled = v, value);
				RaisePropertiesChanged();
			}
		}

		/// <summary>
		/// Any setter can change the mode, the availability flags and the pattern at once, so each
		/// of these is re-raised; a dependent property left out here would show a stale value after
		/// a write.
		/// </summary>
		private void RaisePropertiesChanged()
		{
			RaisePropertyChanged(nameof(SelectedInputMode));
			RaisePropertyChanged(nameof(IsMultichannelSelectable));
			RaisePropertyChanged(nameof(IsSelectedModeDirectional));
            RaisePropertyChanged(nameof(IsTelecoilMixingAvailable));
            RaisePropertyChanged(nameof(IsTelecoilAgcAvailable));
            RaisePropertyChanged(nameof(IsTelecoilAgcEnabled));
            RaisePropertyChanged(nameof(IsTelecoilMixingEnabled));
			RaisePropertyChanged(nameof(IsSelectedModeAdaptable));
			RaisePropertyChanged(nameof(IsAdaptiveMic));
			RaisePropertyChanged(nameof(SelectedModeMultiChannel));
            RaisePropertyChanged(nameof(IsPatternChoiceAvailable));
			RaisePropertyChanged(nameof(CurrentPolarPattern));
            RaisePropertyChanged(nameof(TelecoilMixingRatio));
            RaisePropertyChanged(nameof(CurrentOmniThresholdValue));
			RaisePropertyChanged(nameof(IsOmniThresholdChoiceAvailable));
		}

		/// <summary>
		/// Factory handed to the base constructor to build one SideViewModel per aid.
		/// </summary>
		public static SideViewModel Create(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack)
			=> new SideViewModel(aid, programRoot, rootIdentifier, undoStack);

		public class SideViewModel : SettingsViewModel.SideViewModel, IInputView
		{
			/// <summary>
			/// Fixed probe preset: IsInputModeSupported varies only the input mode and asks the
			/// defaults whether that combination is a supported preset.
			/// </summary>
			private const bool AllModelSupportedAdaptive = true;
			private const PolarPattern AllModelSupportedPattern = PolarPattern.MediumCardioid;
			private const InputModePresets AllModelSupportedInputMode = InputModePresets.OmniSmaDescProg;
			/// <summary>
			/// ActivedDelayed10sec when the probe preset with that threshold is supported,
			/// otherwise null; set once in the constructor, before any support check runs.
			/// </summary>
			private readonly OmniThreshold? SupportedOmniThreshold;

			public SideViewModel(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack)
				: base(aid, programRoot, rootIdentifier, undoStack)
			{
				// Probes with OmniSmaDescProg, adaptive and MediumCardioid to test whether this
				// threshold is accepted.
				bool IsOmniThresholdSupported(OmniThreshold omniThreshold) => Defaults.InputModule.IsPresetSupported(
					new InputModuleData(AllModelSupportedAdaptive, AllModelSupportedInputMode, AllModelSupportedPattern, omniThreshold));

				SupportedOmniThreshold = IsOmniThresholdSupported(OmniThreshold.ActivedDelayed10sec) ? OmniThreshold.ActivedDelayed10sec : default(OmniThreshold?);
			}

			public bool IsMcadmAvailable => IsInputModeSupported(InputModePresets.AdvanceMcadmDescProg);
			public bool IsDDMAvailable => IsInputModeSupported(InputModePresets.AdvanceSmaDescProg);
			public bool HasTelecoil => Aid.PlatformModel.HasTelecoil;

			public UIChoice? SelectedInputMode
			{
				get
				{
					// An unavailable side reports no mode, which the UI shows as no selection.
					if (!IsAvailable)
					{
						return null;
					}

					var currentPreset = CurrentPreset;
					switch (currentPreset.InputMode)
					{
						case InputModePresets.AdvanceMcadmDescProg:
						case InputModePresets.AdvanceSmaDescProg:
							// Example: AdvanceMcadmDescProg with adaptive off and an Omni pattern
							// reads as Omni; the same mode with adaptive on, or with
							// MediumCardioid, reads as Directional.
							return !currentPreset.IsAdaptive && currentPreset.PolarPattern == PolarPattern.Omni
								? UIChoice.Omni
								: UIChoice.Directional;
						case InputModePresets.OmniSmaDescProg:
						case InputModePresets.OmniSmaProg:
							return UIChoice.Omni;
						case InputModePresets.TeleAgcOff:
						case InputModePresets.MixedMode:
							return UIChoice.Telecoil;
						// Input modes not listed above map to no UI choice.
						default:
							return null;
					}
				}
				set
				{
					if (value.HasValue)
					{
						// Directional and Telecoil are written adaptive with MediumCardioid; Omni
						// is written non-adaptive with the Omni pattern, which the getter maps
						// back to Omni.
						var isAdaptive = value.Value != UIChoice.Omni;
						var polarPattern = value.Value == UIChoice.Omni ? PolarPattern.Omni : PolarPattern.MediumCardioid;
						InputModePresets mode;
						switch (value.Value)
						{
							case UIChoice.Directional:
							case UIChoice.Omni:
								// Both Directional and Omni use the multichannel mode when the aid
								// supports it, otherwise AdvanceSmaDescProg.
								mode = IsMcadmAvailable ? InputModePresets.AdvanceMcadmDescProg : InputModePresets.AdvanceSmaDescProg;
								break;
							case UIChoice.Telecoil:
								mode = InputModePresets.TeleAgcOff;
								break;
							default:
								mode = InputModePresets.OmniSmaDescProg;
								break;
						}

						// The input preset is written first, keeping the current omni threshold;
						// then telecoil AGC is switched On for Telecoil and Off for the other
						// choices.
						CurrentPreset = new InputModuleData(isAdaptive, mode, polarPattern, CurrentOmniThreshold);
						CurrentTelecoilPreset = value.Value == UIChoice.Telecoil
							? TelecoilAGCPresets.On
							: TelecoilAGCPresets.Off;
					}
				}
			}

			public bool IsMixedModeAvailable => IsInputModeSupported(InputModePresets.MixedMode);
			private bool IsInputModeSupported(InputModePresets mode) => Defaults.InputModule.IsPresetSupported(new InputModuleData(
				AllModelSupportedAdaptive,
				mode,
				AllModelSupportedPattern,
				SupportedOmniThreshold));
			public bool IsMixedModeEnabled
			{
				get { return CurrentPreset.InputMode == InputModePresets.MixedMode; }
				// Turning mixing off falls back to TeleAgcOff, not to the mode used before mixing
				// was enabled; adaptive flag, pattern and threshold are kept.
				set { CurrentPreset = new InputModuleData(IsAdaptiveMic, value ? InputModePresets.MixedMode : InputModePresets.TeleAgcOff, CurrentPreset.PolarPattern, CurrentOmniThreshold); }
			}
            public decimal MixedModeRatio
            {
                // The property id joins the module id and the item id with a dot; a missing value
                // reads as 0.
                get { return GetPropertyValue(MixedMode.MixedModePropertyItemIds.MixedModeModule + "." + MixedMode.MixedModePropertyItemIds.MicInputScale_dB, i => i.GetOptionalDecimal() ?? default(decimal)); }
                set { SetProperty(MixedMode.MixedModePropertyItemIds.MixedModeModule + "." + MixedMode.MixedModePropertyItemIds.MicInputScale_dB, i => i.SafeSetDecimal(value)); }
            }

			public TelecoilAGCPresets CurrentTelecoilPreset
			{
				// Derived from the aid's current data for the live program on each read, not from
				// a stored field.
				get { return Defaults.TelecoilAgcModule.CurrentClosestPreset(DataRoot, Aid.LiveProfile.ProgramCode); }
				set
				{
					// Applies every default property of the chosen preset for the live program.
					foreach (var property in Defaults.TelecoilAgcModule.GetDefaults(Aid.LiveProfile.ProgramCode, value))
					{
						SetProperty(property);
					}
				}
			}

			public bool IsTelecoilAgcAvailable => Defaults.TelecoilAgcModule.IsModuleSupported;

			public bool IsTelecoilAgcEnabled
			{
				get { return CurrentTelecoilPreset == TelecoilAGCPresets.On; }
				set { CurrentTelecoilPreset = value ? TelecoilAGCPresets.On : TelecoilAGCPresets.Off; }
			}

			public InputModuleData CurrentPreset
			{
				// Recomputed from the aid's data on every read, so each setter below starts from
				// what was last written.
				get { return Defaults.InputModule.CurrentClosestPreset(DataRoot, Aid.LiveProfile.ProgramCode); }
				set
				{
					// Each setter below rebuilds a preset from this value with one field changed
					// and writes it back here.
					foreach (var property in Defaults.InputModule.GetDefaults(Aid.LiveProfile.ProgramCode, value))
					{
						SetProperty(property);
					}
				}
			}

			public bool IsAdaptiveMic
			{
				get { return CurrentPreset.IsAdaptive; }
				set
				{
					// Turning adaptive off also moves to an advance mode (MCADM when available,
					// else SMA); turning it on keeps the current mode, so OmniSmaProg stays
					// OmniSmaProg.
					CurrentPreset = new InputModuleData(
						value,
						value
							? CurrentPreset.InputMode
							: (IsMcadmAvailable ? InputModePresets.AdvanceMcadmDescProg : InputModePresets.AdvanceSmaDescProg),
						CurrentPreset.PolarPattern,
						CurrentPreset.OmniThreshold);
				}
			}

			public bool SelectedModeMultiChannel
			{
				get { return CurrentPreset.InputMode == InputModePresets.AdvanceMcadmDescProg; }
				set
				{
					// Only the mode changes: true selects AdvanceMcadmDescProg, false
					// AdvanceSmaDescProg.
					CurrentPreset = new InputModuleData(CurrentPreset.IsAdaptive, value ? InputModePresets.AdvanceMcadmDescProg : InputModePresets.AdvanceSmaDescProg, CurrentPreset.PolarPattern,
						CurrentPreset.OmniThreshold);
				}
			}

			public PolarPattern CurrentPolarPattern
			{
				// Example: a stored BroadLobe is shown as EndFireBidirectional.
				get { return AdjustedPolarPatternToShowOnUI(CurrentPreset.PolarPattern); }
				set
				{
					CurrentPreset = new InputModuleData(
						CurrentPreset.IsAdaptive, CurrentPreset.InputMode, AdjustedPolarPatternToSetDefaults(value), CurrentPreset.OmniThreshold);
				}
			}

			public OmniThreshold? CurrentOmniThreshold
			{
				get { return CurrentPreset.OmniThreshold; }
				set
				{
					CurrentPreset = new InputModuleData(CurrentPreset.IsAdaptive, CurrentPreset.InputMode, CurrentPreset.PolarPattern, value);
				}
			}

			private PolarPattern AdjustedPolarPatternToSetDefaults(PolarPattern selectedPattern)
			{
				// Only on the EFBI program is EndFireBidirectional stored as BroadLobe; elsewhere
				// it is stored as chosen, while the display mapping turns BroadLobe back into
				// EndFireBidirectional on any program.
				if (selectedPattern == PolarPattern.EndFireBidirectional && Aid.LiveProfile.ProgramCode == ProgramCode.EFBI)
				{
					return PolarPattern.BroadLobe;
				}

				return selectedPattern;
			}

			private PolarPattern AdjustedPolarPatternToShowOnUI(PolarPattern selectedPattern)
			{
				if (selectedPattern == PolarPattern.BroadLobe)
				{
					return PolarPattern.EndFireBidirectional;
				}

				return selectedPattern;
			}
		}
	}
}
