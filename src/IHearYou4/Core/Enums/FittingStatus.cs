/*
 * Fitting progress: none, chimes played, or chimes done.
 */
namespace DORRAVEL.IHearYou4.Core.Enums
{
    public enum FittingStatus
    {
        NoFitting,
        FittingChimesPlayed,
        FittingChimesDone
    }
}
