/*
 * Drives the app's sidebar navigation. It maps each Section to the view model type that shows it,
 * builds one MenuViewModel per entry supplied by IMenuItems, and hosts the chosen type when an
 * item is selected. It listens to the hearing aid set: busy and status changes refresh Busy and
 * LiveProgramCode, and status changes also re-check whether the tube-changing entry should be
 * visible. When the hosted child changes, it records the matching Section and shows the view model
 * in the sidebar. SectionEnumExtensions offers the same section lookup as an extension method,
 * plus a localized title for each section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.InfoPredict;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.Models.Fitting;
using DORRAVEL.Models.Response;
using DORRAVEL.InfoPredict.Core;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.Models;
using DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings;
using DORRAVEL.IHearYou4.Core.Helpers;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using static DORRAVEL.IHearYou.Core.ViewModel.NavigationViewModel.Section;
using static DORRAVEL.IHearYou.Core.ViewModel.NavigationViewModel;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class NavigationViewModel : DORRAVELHostViewModel
    {
        public enum Section
        {
            Unknown,
            Home,
            Stimulate,
            Volume,
            Status,
            Enhancement,
            ChangingTubes,
            SwitchPrograms,
            Diagnostic,
            GettingStarted,
            AdvancedFineTuning,
            HelpWire,
            HelpPair,
            HelpIncus,
            SetUp,
            About,
            AdvancedSettings,
            BackupRestore,
            GlobalSettings,
            ProgramSettings
        }


        /// <summary>
        /// Reverse lookups search this table by value. AdvancedSettingsViewModel is listed for both
        /// AdvancedSettings and ProgramSettings, so it resolves back to only one of them. Sections
        /// with no entry, such as Status, Diagnostic, GettingStarted, the help sections and
        /// Unknown, have no view model to host.
        /// </summary>
        public static readonly Dictionary<Section, Type> sectionVM = new Dictionary<Section, Type>() {
            { Home, typeof(HomeViewModel) },
            { Section.AdvancedFineTuning, typeof(AdvancedFineTuning) },
            { Stimulate, typeof(StimulateViewModel) },
            { Volume, typeof(VolumeViewModel) },
            { ChangingTubes, typeof(ChangeTubeViewModel) },
            { Enhancement, typeof(EnhancementViewModel) },
            { About, typeof(AboutViewModel) },
            { SwitchPrograms, typeof(CreateProgramViewModel) },
            { SetUp, typeof(SetupViewModel)},
            {Section.AdvancedSettings, typeof(AdvancedSettingsViewModel)},
            { GlobalSettings, typeof(DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings.GlobalSettingsWrapperViewModel)},
            { ProgramSettings, typeof(AdvancedSettingsViewModel)},
            {BackupRestore, typeof(BackupRestoreViewModel)},
        };

        public NavigationViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources, IMenuItems listMenuItems)
            : base(data, taskDoer, dialogPresenter, stringResources)
        {
            _hearingAidSet.BusyChanged += BusyPropertyChanged;
            // Assigning Section in the initializer sets each item's title, type and Id. ToList
            // fixes the items, so visibility updates reach the same objects the view binds to; a
            // bare Select would build new items on every enumeration.
            MenuItems = listMenuItems.MenuItems.Select(item => new MenuViewModel(StringResources) { Section = item }).ToList();
            _hearingAidSet.StatusChanged += HearingAidStatusChanged;

            // Runs once at construction because the status event only reports later changes.
            EnsureMenuItemVisibility();

            // Selecting an item hosts that item's ViewModelType.
            SelectMenuItemCommand = new MvxCommand<MenuViewModel>(m => HostNewChildViewModel(m.ViewModelType));
        }

        private void BusyPropertyChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(Busy));
            RaisePropertyChanged(nameof(LiveProgramCode));
        }

        /// <summary>
        /// True when any connected aid has at least two tube choices. Skip(1).Any() asks for a
        /// second element, so a single option does not count.
        /// </summary>
        internal bool HearingAidSetNeedsTubes => _hearingAidSet.ConnectedHearingAids.Any(ha => ChangeTubeViewModel.GetAvailableTubes(ha).Skip(1).Any());
        
        private void HearingAidStatusChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(LiveProgramCode));
            EnsureMenuItemVisibility();
        }

        private void EnsureMenuItemVisibility()
        {
            foreach (var item in MenuItems.Where(i => i.Section == Section.ChangingTubes))
                item.IsVisible = HearingAidSetNeedsTubes;
        }

        public IEnumerable<MenuViewModel> MenuItems { get; }

        public Section ChildSection { get; private set; }
        protected override void OnViewModelChanged(Type changedViewModel)
        {
            // First throws InvalidOperationException for a type missing from sectionVM, before
            // anything is shown.
            this.ChildSection = sectionVM.First(arg => arg.Value == changedViewModel).Key;
            Mvx.Trace(MvxTraceLevel.Diagnostic, "Change view model to {0}", changedViewModel.ToString());
            // Logs the heap size without forcing a collection.
            Mvx.Trace(MvxTraceLevel.Diagnostic, "Memory used: {0:D2}", GC.GetTotalMemory(false));
            this.ShowViewModel(changedViewModel, PrimaryNavigation.Sidebar, HostParameters);
        }

        public System.Windows.Input.ICommand SelectMenuItemCommand { get; }

        /// <summary>
        /// Turns a missing key into an ArgumentException that names the problem.
        /// </summary>
        public static Type GetViewModelTypes(Section s)
        {
            try
            {
                return sectionVM[s];
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                throw new ArgumentException("No view model specified for the given Section value", e);
            }
        }

        /// <summary>
        /// Unlike OnViewModelChanged, an unmapped type yields default(Section), which is Unknown,
        /// instead of throwing.
        /// </summary>
        public Section GetSectionForViewModelType(Type type) => sectionVM.FirstOrDefault(kv => kv.Value == type).Key;
    }

    public static class SectionEnumExtensions
    {
        /// <summary>
        /// Same lookup as GetViewModelTypes. MenuViewModel calls it when its Section is set.
        /// </summary>
        public static Type GetViewModelTypesForSection(this Section s)
        {
            try
            {
                return NavigationViewModel.sectionVM[s];
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                throw new ArgumentException("No view model specified for the given Section value", e);
            }
        }

        /// <summary>
        /// Sections without a case, such as Status or Unknown, fall back to the enum name, which is
        /// not localized.
        /// </summary>
        public static string GetDisplayText(this Section s, IStringResources stringResources)
        {
            switch (s)
            {
                case Section.Home:
                    return stringResources.ScreenTitleHome;
                case Section.AdvancedFineTuning:
                    return stringResources.ScreenTitleFineTuning;
                case Section.BackupRestore:
                    return stringResources.ScreenTitleBackupRestore;
                case Section.Stimulate:
                    return stringResources.ScreenTitleBalanceLoudness;
                case Section.Volume:
                    return stringResources.ScreenTitleVolume;
                case Section.Enhancement:
                    return stringResources.ScreenTitleEnhancements;
                case Section.ChangingTubes:
                    return stringResources.ScreenTitleChangeTubes;
                case Section.GettingStarted:
                    return stringResources.ScreenTitleGettingStarted;
                case Section.Diagnostic:
                    return stringResources.ScreenTitleDiagnosticFeature;
                case Section.HelpWire:
                    return stringResources.ScreenTitleHelpWire;
                case Section.HelpPair:
                    return stringResources.ScreenTitleHelpPair;
                case Section.HelpIncus:
                    return stringResources.ScreenTitleHelpIncus;
                case Section.About:
                    return stringResources.ScreenTitleAbout;
                case Section.SetUp:
                    return stringResources.ScreenTitleSetUp;
                case Section.AdvancedSettings:
                    return stringResources.AdvancedSettingsMenuTitle;
                case Section.SwitchPrograms:
                    return stringResources.SwitchProgramsViewTitle;
                case Section.GlobalSettings:
                    return stringResources.GlobalSettings;
                case Section.ProgramSettings:
                    return stringResources.ProgramSettings;
                default:
                    return s.ToString();
            }
        }
    }
}
