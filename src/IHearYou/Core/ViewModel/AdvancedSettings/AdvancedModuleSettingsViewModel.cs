/*
 * Provides a settings base class whose IsSupported flag is computed once, at construction, from
 * the platform of the connected hearing aids. Per-side view models are created through the
 * property-root constructor of SettingsViewModel.
 */
using DORRAVEL.IHearYou.Core.DataModel;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using System;
using System.Linq;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    public abstract class AdvancedModuleSettingsViewModel<TImplementation> : SettingsViewModel<TImplementation>
        where TImplementation : SettingsViewModel.SideViewModel
    {
        // Constructor for WNR, which only has one set of Presets that are smeared across both Left and Right HA's through ArbitrateSet
        public AdvancedModuleSettingsViewModel(HearingAidSet data, string propertyRootIdentifier, SettingsViewModel.UndoStacks undoStacks, Func<HearingAid, PropertyGroup, string, SettingsViewModel.UndoStacks.UndoStack, TImplementation> implementationFactory) :
            base(data, propertyRootIdentifier, undoStacks, implementationFactory)
        {
            // IsSupported is true only if no connected aid is on the Adonis DSP platform and none
            // is at the CosiSoundmagicAndAdonis downgrade level. With no connected aids, All
            // returns true.
            IsSupported = data.ConnectedHearingAids.All(ha => ha.PlatformModel.DspPlatform != HearingAidPlatform.Adonis && ha.PlatformModel.DowngradeLevel != DORRAVEL.Models.Device.DowngradeLevel.CosiSoundmagicAndAdonis);
        }

        /// <summary>
        /// Read-only, so later connection changes do not update it.
        /// </summary>
        public bool IsSupported { get; }
    }
}
