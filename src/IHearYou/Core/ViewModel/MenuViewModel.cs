/*
 * Represents one sidebar menu entry tied to a navigation Section. Assigning Section fills in the
 * localized title, the view model type to open and an Id equal to the enum's numeric value,
 * raising change notifications. Group files the entry under one of four categories through a
 * static table. IsVisible can be changed only from inside the assembly.
 */
using System;
using System.Collections.Generic;
using DORRAVEL.InfoPredict;
using DORRAVEL.IHearYou.Core.Helpers;
using MvvmCross.Core.ViewModels;
using static DORRAVEL.IHearYou.Core.ViewModel.NavigationViewModel;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class MenuViewModel : DorravelViewModel
    {
        public enum MenuGroup
        {
            Common,
            Occasional,
            Maintanance,
            Application,
        }

        /// <summary>
        /// Allows us to sort the menu items into groups without
        /// imposing any ordering at runtime.
        /// </summary>
        private static readonly Dictionary<Section, MenuGroup> MenuItemGroup = new Dictionary<Section, MenuGroup>()
        {
            { Section.Home, MenuGroup.Common },
            { Section.Volume, MenuGroup.Common },
            { Section.Stimulate, MenuGroup.Occasional },
            { Section.Enhancement, MenuGroup.Occasional },
            { Section.AdvancedFineTuning, MenuGroup.Occasional },
            { Section.BackupRestore, MenuGroup.Maintanance },
            { Section.ChangingTubes, MenuGroup.Maintanance },
            { Section.Diagnostic, MenuGroup.Maintanance },
            { Section.SwitchPrograms, MenuGroup.Maintanance },
            { Section.GlobalSettings, MenuGroup.Occasional },
            { Section.ProgramSettings, MenuGroup.Occasional },
            { Section.About, MenuGroup.Application },
            { Section.SetUp, MenuGroup.Application },
        };

        /// <summary>
        /// Sections missing from MenuItemGroup, such as Status or GettingStarted, make Group throw
        /// KeyNotFoundException.
        /// </summary>
        private Section m_Section;
        private long m_Id;
        private string m_Title = ""; 
        private bool isVisible = true; 
        /// <summary>
        /// A public field set by the Section setter; NavigationViewModel's select command hosts
        /// this type.
        /// </summary>
        public Type ViewModelType;
 
        public MenuViewModel(IStringResources stringResources) : base(stringResources)
        {
        }

        public Section Section
        {
            get => m_Section;
            set
            {
                m_Section = value;
                Title = value.GetDisplayText(StringResources);
                // Throws ArgumentException for a section with no view model, such as Status.
                ViewModelType = value.GetViewModelTypesForSection();
                // Id mirrors the enum's numeric value, e.g. Volume gives 3.
                Id = (long)m_Section;
                RaisePropertyChanged(() => Section);
            }
        }

        public long Id
        {
            get => m_Id;
            set
            {
                m_Id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public string Title
        {
            get => m_Title;
            set
            {
                m_Title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsVisible
        {
            get => isVisible;
            // The internal setter is used by NavigationViewModel to show or hide the tube-changing
            // entry.
            internal set
            {
                isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }
        public MenuGroup Group => MenuItemGroup[Section];
    }
}
