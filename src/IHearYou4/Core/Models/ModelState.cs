/*
 * A model is either ready or previewing.
 */
namespace DORRAVEL.IHearYou4.Core.Models
{
    public enum ModelState
    {
        Ready,
        Previewing
    }
}
