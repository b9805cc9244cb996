/*
 * Analytics actions on the about screen: visit, email and call clicks.
 */
namespace DORRAVEL.IHearYou4.Core.Analytics
{
    public enum AboutScreenAnalyticActions
    {
        VisitUsClicked,
        EmailUsClicked,
        CallUsClicked
    }
}
