// Stand-in for the maker's DORRAVEL.Models library (not served): the kind of a fitting session.
namespace DORRAVEL.Models.Fitting
{
    /// <summary>
    /// Why a session (a save) happened. Sent to the server with each fitting.
    /// </summary>
    public enum SessionTypeID
    {
        SessionType = 0,
        ManualSave,
        Dispatch,
        FirstFit,
        AutoSave,
        InitialFit,
        RestoreDevice,
        BackupDevice,
        Fitting,
        SetupSessionType,
        LoudnessBalancing
    }
}
