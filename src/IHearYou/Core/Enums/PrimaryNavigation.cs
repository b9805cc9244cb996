/*
 * Two navigation targets; Sidebar is zero and so is the default value.
 */
using DORRAVEL.InfoPredict.Platform;

namespace DORRAVEL.IHearYou.Core.Enums
{
    public enum PrimaryNavigation
    {
        Sidebar,
        ConnectionHelp,
    }
}
