/*
 * Names five analytics save actions, from adding a program to previewing.
 */
namespace DORRAVEL.IHearYou.Core.DataModel
{
    internal enum AnalyticSaveType
    {
        AddProgram,
        RemoveProgram,
        VoicePrompts,
        MDAWrite,
        Previewed,
    }
}
