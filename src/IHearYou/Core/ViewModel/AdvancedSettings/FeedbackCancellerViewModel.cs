/*
 * Exposes a hearing aid's feedback-cancellation settings (AFS switch, DFBC preset, fast-mode speed
 * exponent) to a settings view. The outer view model forwards each property to per-side
 * SideViewModel instances through the base class's ArbitrateGet and ArbitrateSet. Its setters,
 * except FastSpeedExponent, also send an analytics event, and every setter raises change
 * notification for all properties. Each SideViewModel reads the closest matching
 * feedback-reduction preset from its program data and writes a change by applying that preset's
 * default property values. SetDfbcCommand lets the view pick a DFBC preset given as the command
 * parameter, and it is enabled only while DFBC is on.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using PropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou4.Core.Analytics;
using System.Windows.Input;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    public class FeedbackCancellerViewModel : SettingsViewModel<FeedbackCancellerViewModel.SideViewModel>, IFeedbackCancellerViewModel
    {
        /// <summary>
        /// Passed to the base constructor as the factory that builds side view models.
        /// </summary>
        public static SideViewModel Create(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack) => new SideViewModel(aid, programRoot, rootIdentifier, undoStack);
        
        /// <summary>
        /// Off is not offered here; DFBC is switched off through IsDfbcEnabled instead.
        /// </summary>
        public IReadOnlyList<DfbcPresets> AvailableFeedbackModes { get; } = new DfbcPresets[] { DfbcPresets.AfstvVtaDfbc, DfbcPresets.SlowStrongDfbc };

        public FeedbackCancellerViewModel(HearingAidSet data, string propertyRootIdentifier, SettingsViewModel.UndoStacks undoStacks) : base(data, propertyRootIdentifier, undoStacks, Create)
        {
            SetDfbc = new SetDfbcCommand(this);
        }

        public bool IsFeedbackManagementEnabled
        {
            get => ArbitrateGet(vm => vm.IsFeedbackManagementEnabled);
            set
            {
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.FeedbackManagementUpdated.ToString());
                ArbitrateSet((vm, v) => vm.IsFeedbackManagementEnabled = v, value);
                // All properties are refreshed because one switch changes others: turning DFBC off
                // also changes DfbcMode, DisplayMode and, through the command's PropertyChanged
                // subscription, SetDfbc's CanExecute.
                RaiseAllPropertiesChanged();
            }
        }

        public ICommand SetDfbc { get; }
        public DfbcPresets DfbcMode
        {
            get => ArbitrateGet(vm => vm.DfbcMode);
            set
            {
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.DFBCPresetUpdated.ToString());
                ArbitrateSet((vm, v) => vm.DfbcMode = v, value);
                RaiseAllPropertiesChanged();
            }
        }
        /// <summary>
        /// Fixed values for the view to compare against DfbcMode when showing the fast/slow choice.
        /// </summary>
        public DfbcPresets FastStrongChoice => DfbcPresets.AfstvVtaDfbc;
        public DfbcPresets SlowStrongChoice => DfbcPresets.SlowStrongDfbc;

        public bool IsAFSEnabled
        {
            get => ArbitrateGet(vm => vm.IsAFSEnabled);
            set
            {
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.AFSUpdated.ToString());
                ArbitrateSet((vm, v) => vm.IsAFSEnabled = v, value);
                RaiseAllPropertiesChanged();
            }
        }
        public bool IsDfbcEnabled
        {
            get => ArbitrateGet(vm => vm.IsDfbcEnabled);
            set
            {
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.DFBCUpdated.ToString());
                ArbitrateSet((vm, v) => vm.IsDfbcEnabled = v, value);
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Read-only, so it changes only through the notifications raised by the other setters.
        /// </summary>
        public DfbcDisplayMode DisplayMode => ArbitrateGet(vm => vm.DisplayMode);

        public int FastSpeedExponent
        {
            get => ArbitrateGet(vm => vm.FastSpeedExponent);
            set
            {
                ArbitrateSet((vm, v) => vm.FastSpeedExponent = v, value);
                RaiseAllPropertiesChanged();
            }
        }

        public class SideViewModel : SettingsViewModel.SideViewModel, IFeedbackCancellerViewModel
        {
            /// <summary>
            /// Built once as the module id, a dot, then the exponent-limit id; used both to test
            /// whether the exponent exists and to read or write it.
            /// </summary>
            private readonly String FastSpeedExponentProperty = String.Concat(
                PropertyItemIds.DFBC.DfbcPropertyItemIds.DfbcModule, ".", 
                PropertyItemIds.DFBC.DfbcPropertyItemIds.FastModeAdaptationExponentLimit);

            public SideViewModel(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack) : base(aid, programRoot, rootIdentifier, undoStack)
            {

            }

            /// <summary>
            /// The getter maps the current data to the nearest preset. The setter writes every
            /// default key-value pair for the program and preset, so any individually tuned values
            /// it covers are overwritten.
            /// </summary>
            private FeedbackReductionPreset FeedbackPreset
            {
                get => Defaults.FeedbackReductionModule.CurrentClosestPreset(DataRoot, Aid.LiveProfile.ProgramCode);
                set
                {
                    foreach (var kvp in Defaults.FeedbackReductionModule.GetDefaults(Aid.LiveProfile.ProgramCode, value))
                    {
                        SetProperty(kvp);
                    }
                }
            }

            public override bool IsAvailable => Defaults.FeedbackReductionModule.IsModuleSupported;

            public bool IsAFSEnabled
            {
                get => FeedbackPreset.AfsEnabled;
                // Keeps the current DFBC preset and changes only the AFS flag.
                set => FeedbackPreset = new FeedbackReductionPreset(value, FeedbackPreset.DfbcPreset);
            }
            public bool IsDfbcEnabled
            {
                get => FeedbackPreset.DfbcPreset != DfbcPresets.Off;
                // Enabling always selects AfstvVtaDfbc, so a slow preset chosen earlier is not
                // restored after switching off and on.
                set => FeedbackPreset = new FeedbackReductionPreset(IsAFSEnabled, value ? DfbcPresets.AfstvVtaDfbc : DfbcPresets.Off);
            }

            public bool IsFeedbackManagementEnabled
            {
                // True if either part is on; setting it true turns on AFS and AfstvVtaDfbc.
                get => IsAFSEnabled || IsDfbcEnabled;
                set
                {
                    // DFBC is written first so that the AFS setter, which rebuilds the preset,
                    // reads back the DFBC preset just written.
                    IsDfbcEnabled = value;
                    IsAFSEnabled = value;
                }
            }

            public DfbcPresets DfbcMode
            {
                get => FeedbackPreset.DfbcPreset;
                set => FeedbackPreset = new FeedbackReductionPreset(IsAFSEnabled, value);
            }

            /// <summary>
            /// Whether the aid holds the exponent property decides between the slider and the
            /// fast/slow choice.
            /// </summary>
            private bool SpeedExponentsAvailable => GetPropertyValue(FastSpeedExponentProperty, PropertyItemExtensions.IsNotNull);
            private bool ShouldShowModeOptions => !SpeedExponentsAvailable && DfbcMode != DfbcPresets.Off;
            public bool FastModeSliderVisible => SpeedExponentsAvailable && DfbcMode == DfbcPresets.AfstvVtaDfbc;
            /// <summary>
            /// For example, exponent present with AfstvVtaDfbc gives the slider; exponent absent
            /// with SlowStrongDfbc gives the fast/slow choice; exponent present with
            /// SlowStrongDfbc, or any case with Off, gives None.
            /// </summary>
            public DfbcDisplayMode DisplayMode
            {
                get
                {
                    if (ShouldShowModeOptions)
                    {
                        return DfbcDisplayMode.FastSlowChoice;
                    }
                    else if (FastModeSliderVisible)
                    {
                        return DfbcDisplayMode.FastSpeedExponentSlider;
                    }
                    else
                    {
                        return DfbcDisplayMode.None;
                    }
                }
            }

            public int FastSpeedExponent
            {
                // Returns 0 when the property is missing instead of reading it.
                get => SpeedExponentsAvailable ? (Int32)GetPropertyValue(FastSpeedExponentProperty, i => i.AsNumeric().Value) : 0;
                set => SetProperty(FastSpeedExponentProperty, i => i.SetDecimal(value));
            }
        }

        private class SetDfbcCommand : ICommand
        {
            private FeedbackCancellerViewModel Parent;

            public SetDfbcCommand(FeedbackCancellerViewModel parent)
            {
                Parent = parent;
                // Every property change is forwarded as CanExecuteChanged, so bound controls
                // re-query CanExecute after IsDfbcEnabled changes.
                Parent.PropertyChanged += (sender, e) => CanExecuteChanged?.Invoke(this, e);
            }
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return Parent.ArbitrateGet(vm => vm.IsDfbcEnabled);
            }

            public void Execute(object parameter)
            {
                // The parameter must be a boxed DfbcPresets value; another type throws
                // InvalidCastException and null throws NullReferenceException when unboxed.
                Parent.DfbcMode = (DfbcPresets)parameter;
            }
        }
    }
}
