/*
 * A view that reports which analytics screen it is.
 */
using DORRAVEL.IHearYou.Core.AppState;
using MvvmCross.Platform;

namespace DORRAVEL.IHearYou4.Core.Analytics
{
    public interface IAnalyticView
    {
        AnalyticScreenNames ScreenName { get; }
    }
}
