using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.InfoPredict.Platform;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    /// <summary>
    /// Wind-noise-reduction presets shared across both ears; setting a preset also switches the
    /// dual-microphone mode on each side.
    /// </summary>
    public class WnrViewModel : AdvancedModuleSettingsViewModel<WnrViewModel.SideViewModel>, IWnrViewModel
    {
        public static SideViewModel Create(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack)
        {
            return new SideViewModel(aid, programRoot, rootIdentifier, undoStack);
        }

        public WnrViewModel(HearingAidSet data, string propertyRootIdentifier, SettingsViewModel.UndoStacks undoStacks) :
            base(data, propertyRootIdentifier, undoStacks, Create) { }

        public IEnumerable<WnrPresets> Options
        {
            get
            {
                // With disagreeing or absent sides ArbitrateGet yields false and no options are
                // offered.
                if (!this.ArbitrateGet(vm => vm.IsAvailable))
                    return Enumerable.Empty<WnrPresets>();

                return (WnrPresets[])Enum.GetValues(typeof(WnrPresets));
            }
        }

        public WnrPresets Selected
        {
            get
            {
                // If the ears resolve to different presets this returns the enum's default value.
                return this.ArbitrateGet(vm => vm.Selected);
            }
            set
            {
                // Analytics are sent on every set, even when the value does not change.
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.WNRPresetUpdated.ToString());
                this.ArbitrateSet((vm, v) => vm.Selected = v, value);
                RaisePropertyChanged(nameof(Selected));
            }
        }

        public class SideViewModel : SettingsViewModel.SideViewModel, IWnrViewModel
        {
            public SideViewModel(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack) :
                base(aid, programRoot, rootIdentifier, undoStack) { }

            public override bool IsAvailable
            {
                get { return Defaults.WnrModule.IsModuleSupported; }
            }

            public WnrPresets Selected
            {
                get
                {
                    return Defaults.WnrModule.CurrentClosestPreset(this.DataRoot, this.Aid.LiveProfile.ProgramCode);
                }
                set
                {
                    var currentSelection = Defaults.WnrModule.CurrentClosestPreset(this.DataRoot, this.Aid.LiveProfile.ProgramCode);

                    // Dual-mic mode is touched only on a real transition: turned off when going to
                    // Off, turned on when leaving Off.
                    if (value != currentSelection)
                    {
                        // Turn off DualMic when disabling WNR
                        if (value == WnrPresets.Off && DualMicPropertyExists())
                        {
                            SetIsDualMicModeEnabled(false);
                        }

                        // Turn on DualMic WNR when enabling WNR if the user's current input mode allows it
                        if (currentSelection == WnrPresets.Off &&
                            DualMicPropertyExists() && InputModeAllowsWNRDualMicMode)
                        {
                            SetIsDualMicModeEnabled(true);
                        }
                    }

                    // Preset defaults are written even when the preset is unchanged, which
                    // reapplies its values.
                    foreach (var property in Defaults.WnrModule.GetDefaults(this.Aid.LiveProfile.ProgramCode, value))
                    {
                        this.SetProperty(property);
                    }

                    bool DualMicPropertyExists()
                    {
                        // Weird as it may seem, it is valid for the device to not push a value for the isDualMicEnabled property
                        // until the user has enabled WNR for the first time,
                        // at which point it must be pushed because the device's value is not allowed to be the implicit default.
                        // Therefore we cannot rely on the presence of this value as an indicator of whether WNR has been enabled,
                        // so we must explicitly prevent any modification of this property if it is not present.
                        return GetPropertyValue(WnrDualMicModeId, item => item.IsNotNull());
                    }
                }
            }

            private void SetIsDualMicModeEnabled(bool value)
            {
                this.SetProperty(WnrDualMicModeId, i => i.SetBool(value));
            }

            private InputModuleData CurrentInputPreset
            {
                get
                {
                    return Defaults.InputModule.CurrentClosestPreset(this.DataRoot, this.Aid.LiveProfile.ProgramCode);
                }
            }

            /// <summary>
            /// Dual, DualAdaptive and DirectionalEffect input modes allow dual-mic WNR; any other
            /// mode leaves it unchanged when WNR is enabled.
            /// </summary>
            private bool InputModeAllowsWNRDualMicMode
            {
                get
                {
                    // DualMic WNR is allowed when behind-the-ear microphones are enabled (ie in Dual mode)
                    if (CurrentInputPreset.InputMode == InputModePresets.Dual ||
                        CurrentInputPreset.InputMode == InputModePresets.DualAdaptive)
                    {
                        return true;
                    }

                    return CurrentInputPreset.InputMode == InputModePresets.DirectionalEffect;
                }
            }

            private static readonly string WnrDualMicModeId =
                WnrPropertyItemIds.WnrModule + "." + WnrPropertyItemIds.DualMicModeEnabled;
        }
    }
}
