/*
 * Top-level analytics categories: launch, user interface and connection.
 */
namespace DORRAVEL.IHearYou4.Core.Analytics
{
    public enum AnalyticEventCategory
    {
        Launch,
        UserInterface,
        Connection
    }
}
