/*
 * Analytics action names shared by base models: saving and switching the ear.
 */
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.InfoPredict.Platform.Core;
using DORRAVEL.InfoPredict.Platform.Core.Actions;
using DORRAVEL.InfoPredict.Platform.DataSyncers;
using DORRAVEL.IHearYou.Analytics;
using DORRAVEL.IHearYou.Core.Analytics;
using DORRAVEL.IHearYou.Core.AppState;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModels;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Models;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
	/// <summary>
	/// Internal by default, so code in other assemblies cannot refer to these values.
	/// </summary>
	enum BaseModelAnalyticActions
	{
		Save,
		ToggleEar
	}
}
