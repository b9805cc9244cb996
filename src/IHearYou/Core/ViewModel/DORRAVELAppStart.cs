/*
 * App start for MvvmCross: opens the home screen with a bundle selecting sidebar primary
 * navigation, whatever hint is passed.
 */
using MvvmCross.Core.ViewModels;

using System.Xml.Serialization;
using MvvmCross.Platform;

using D = System.Diagnostics.Debug;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou.Core.Enums;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class DORRAVELAppStart : MvxNavigatingObject, IMvxAppStart
    {
		public void Start(object hint = null)
		{
			ShowViewModel<HomeViewModel>(DORRAVELBundle.GetBundle(PrimaryNavigation.Sidebar));
		}
    }
}
