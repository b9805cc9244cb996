/*
 * Enhancement choices; Undefined sits at zero, so an unset field holds it.
 */
namespace DORRAVEL.IHearYou.Core.DataModel
{
    public enum ProgramEnhancementMethod
    {
        Undefined,
        ReduceFeedback,
        ReduceOwnVoiceHollow,
        ReduceSharpSounds,
        ReduceSoftSounds
    }
}
