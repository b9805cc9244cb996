/*
 * Exposes a hearing aid pair's ENR settings as a preset choice plus one maximum attenuation. A
 * SideViewModel per aid reads and writes that aid's properties under the given root identifier.
 * The outer class passes Create to its base as a factory delegate and answers each binding by
 * handing per-side lambdas to ArbitrateGet and ArbitrateSet. Changing the preset or the
 * attenuation raises notices for both, because the closest preset is worked out again from the
 * stored data on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.Models.Consts;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR;
using DORRAVEL.IHearYou4.Core.Analytics;
using audEar = DORRAVEL.audEar;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    public class EnrViewModel : AdvancedModuleSettingsViewModel<EnrViewModel.SideViewModel>, IEnrViewModel
    {
        public static SideViewModel Create(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack)
        {
            return new SideViewModel(aid, programRoot, rootIdentifier, undoStack);
        }

        public EnrViewModel(HearingAidSet data, string propertyRootIdentifier, SettingsViewModel.UndoStacks undoStacks)
            : base(data, propertyRootIdentifier, undoStacks, Create)
        {
        }

        public class SideViewModel : SettingsViewModel.SideViewModel, IEnrViewModel
        {
            public SideViewModel(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack)
                : base(aid, programRoot, rootIdentifier, undoStack)
            {
            }

            public override bool IsAvailable => Defaults.ENRModule.IsModuleSupported;

            /// <summary>
            /// Zero when the module is unsupported; otherwise the aid's active channel count, read
            /// as a number and cast to int, which drops any fraction.
            /// </summary>
            private int ChannelCount => IsAvailable 
                ? (int)GetPropertyValue(EnrPropertyItemIds.EnrModule + "." + EnrPropertyItemIds.NumberOfActiveChannels, i => i.AsNumeric().Value)
                : 0;

            /// <summary>
            /// One property id per active channel, from 0 to ChannelCount - 1: a count of 3 yields
            /// ids for channels 0, 1 and 2, and a count of 0 yields none.
            /// </summary>
            private IEnumerable<string> ChannelMaxAttenuationIds => 
                from c in Enumerable.Range(0, ChannelCount)
                select $"{EnrPropertyItemIds.EnrModule}.{EnrPropertyItemIds.Channels}.{c}.{EnrPropertyItemIds.MaxAttenuation_dB}";

            public int MaxAttenuation
            {
                get
                {
                    // Take(2) is enough to tell whether every channel holds the same value.
                    // Channel values 6, 6, 6 give [6] and return 6, while 6, 8, 6 give [6, 8] and
                    // return 0.
                    var uniques = ChannelMaxAttenuationIds
                        .Select(c => GetPropertyValue(c, i => i.AsNumeric().Value))
                        .Distinct()
                        .Take(2)
                        .ToList();
                    // Zero also covers an unsupported module and the no-channel case, where the
                    // list is empty.
                    if (!IsAvailable || uniques.Count != 1)
                    {
                        return 0;
                    }
                    return (int) uniques[0];
                }
                set
                {
                    // Writes the same value to every active channel; with no channels nothing is
                    // written.
                    foreach (var c in ChannelMaxAttenuationIds)
                    {
                        SetProperty(c, i => i.SetDecimal(value));
                    }
                }
            }

            public bool CanSetMaxAttenuation
            {
                get
                {
                    return ChannelCount > 0;
                }
            }

            public EnrPresets Selected
            {
                get
                {
                    // Worked out from the current data and the live program code on every read;
                    // nothing is cached here.
                    return Defaults.ENRModule.CurrentClosestPreset(DataRoot, Aid.LiveProfile.ProgramCode);
                }
                set
                {
                    // Applies each name/value pair that Defaults lists for this preset and the
                    // live program, one SetProperty call per pair.
                    foreach (var nameAndValue in Defaults.ENRModule.GetDefaults(Aid.LiveProfile.ProgramCode, value))
                    {
                        SetProperty(nameAndValue);
                    }
                }
            }
        }

        /// <summary>
        /// Lists every EnrPresets value when the arbitrated availability is true and none
        /// otherwise, so the choice is empty for unsupported aids.
        /// </summary>
        public IEnumerable<EnrPresets> Options => ArbitrateGet(v => v.IsAvailable)
            ? ((EnrPresets[]) Enum.GetValues(typeof(EnrPresets)))
            : Enumerable.Empty<EnrPresets>();

        public EnrPresets Selected
        {
            get
            {
                return ArbitrateGet(v => v.Selected);
            }
            set
            {
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.ENRPresetUpdated.ToString());
                ArbitrateSet((v, x) => v.Selected = x, value);
                RaisePropertyChanged(nameof(Selected));
                // MaxAttenuation is raised as well, so bound views read the channel values again
                // after the preset's properties are written.
                RaisePropertyChanged(nameof(MaxAttenuation));
            }
        }

        public int MaxAttenuation
        {
            get
            {
                return ArbitrateGet(v => v.MaxAttenuation);
            }
            set
            {
                ArbitrateSet((v, x) => v.MaxAttenuation = x, value);
                // Selected is raised too, because the closest preset is recomputed from the data
                // this write changes.
                RaisePropertyChanged(nameof(Selected));
                RaisePropertyChanged(nameof(MaxAttenuation));
            }
        }

        public bool CanSetMaxAttenuation
        {
            get
            {
                return ArbitrateGet(v => v.CanSetMaxAttenuation);
            }
        }
    }
}
