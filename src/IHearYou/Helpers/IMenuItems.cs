/*
 * Supplies the navigation menu as a sequence of NavigationViewModel sections.
 */
using DORRAVEL.IHearYou.Core.ViewModel;
using System.Collections.Generic;

namespace DORRAVEL.IHearYou.Helpers
{
    public interface IMenuItems
    {
        IEnumerable<NavigationViewModel.Section> MenuItems { get; }
    }
}
