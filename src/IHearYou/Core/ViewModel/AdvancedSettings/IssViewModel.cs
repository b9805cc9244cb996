/*
 * Exposes the ISS preset selection of a hearing-aid pair. The outer view model lists the presets
 * and reads or writes the selection through ArbitrateGet and ArbitrateSet over per-aid
 * SideViewModel instances built by Create. Each SideViewModel reads the closest ISS preset in its
 * aid's data and writes a choice by applying that preset's default properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.InfoPredict.IO;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.IHearYou.Core.DataModel;
using TorreVik.Eulear.EulearApi.PropertyItems;
using DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings.PropertyResolvers;
using DORRAVEL.IHearYou4.Core.Analytics;
using static TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.InputSoundSource;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
	public class IssViewModel : AdvancedModuleSettingsViewModel<IssViewModel.SideViewModel>, IIssViewModel
	{
		public static SideViewModel Create(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack)
			=> new SideViewModel(aid, programRoot, rootIdentifier, undoStack);

		public IssViewModel(HearingAidSet data, string propertyRootIdentifier, SettingsViewModel.UndoStacks undoStacks)
			: base(data, propertyRootIdentifier, undoStacks, Create)
		{

		}

		/// <summary>
		/// Offers every IssPresets value while the sides report the module available, otherwise an
		/// empty list; individual presets are not checked for support.
		/// </summary>
		public IEnumerable<IssPresets> Options => this.ArbitrateGet(vm => vm.IsAvailable) ? (IssPresets[])Enum.GetValues(typeof(IssPresets)) : Enumerable.Empty<IssPresets>();

		public IssPresets Selected
		{
			get { return this.ArbitrateGet(vm => vm.Selected); }
			set
			{
				AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.ISSPresetUpdated.ToString(),label:"Selected");
				this.ArbitrateSet((vm, v) => vm.Selected = v, value);
				// Only Selected is re-raised, since no other property here depends on it.
				RaisePropertyChanged(nameof(Selected));
			}
		}

		public class SideViewModel : SettingsViewModel.SideViewModel, IIssViewModel
		{
			public SideViewModel(HearingAid aid, PropertyGroup programRoot, string rootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack)
				: base(aid, programRoot, rootIdentifier, undoStack)
			{

			}

			/// <summary>
			/// Availability comes from whether the aid's defaults support the ISS module.
			/// </summary>
			public override bool IsAvailable => Defaults.ISSModule.IsModuleSupported;

			public IssPresets Selected
			{
				// Derived from the aid's current data for the live program on each read.
				get { return Defaults.ISSModule.CurrentClosestPreset(DataRoot, Aid.LiveProfile.ProgramCode); }
				set
				{
					// Applies every default property of the chosen preset for the live program.
					foreach (var property in Defaults.ISSModule.GetDefaults(Aid.LiveProfile.ProgramCode, value))
					{
						SetProperty(property);
					}
				}
			}
		}
	}
}
