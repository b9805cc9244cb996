/*
 * A program action: none, create, remove or activate.
 */
namespace DORRAVEL.IHearYou4.Core.Models
{  
    public enum ProgramActionState
    {
        NoAction,
        Create,
        Remove,
        Activate
    }
}
