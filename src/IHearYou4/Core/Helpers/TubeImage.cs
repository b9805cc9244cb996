/*
 * Left and right image variants for each of four tube types: acoustic, facett, receiver and
 * maestro.
 */
namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public enum TubeImage
    {
        AcousticLeft,
        AcousticRight,
        FacettLeft,
        FacettRight,
        ReceiverLeft,
        ReceiverRight,
        MaestroLeft,
        MaestroRight
    }
}
