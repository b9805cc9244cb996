// Stand-in for the maker's DORRAVEL.Models library (not served): the program codes (the purpose of a hearing-aid program).
namespace DORRAVEL.Models.Fitting
{
    /// <summary>
    /// The purpose of a program. Values are fixed because they are stored in the MDA record and
    /// in tune-up files. Two spellings used by the app name the same value: <see cref="OFF"/> =
    /// <see cref="Off"/> and <see cref="Tcoil"/> = <see cref="Telecoil"/>. No member takes the
    /// value 48034, which the app reserves for an uncreatable code.
    /// </summary>
    public enum ProgramCode
    {
        /// <summary>No program in the slot (a removed program).</summary>
        NA = 0,
        /// <summary>No hearing aid to ask.</summary>
        NotKnown = 1,
        /// <summary>An empty program slot.</summary>
        Off = 2,
        OFF = Off,
        Undefined = 3,
        Fit = 10,
        RealEar = 11,
        P2aO = 12,
        QuietProgram = 20,
        Everyday = 21,
        BackgroundNoise = 22,
        SpeechInNoise = 23,
        Restaurant = 24,
        Car = 25,
        WindNoise = 26,
        Music = 27,
        Phone = 28,
        Telecoil = 29,
        Tcoil = Telecoil,
        StreamingProgram = 30,
        SceneClassSpeechInQuiet = 31,
        SceneClassSpeechInWind = 32,
        AuditoryNeuropathy = 33,
        EFBI = 34,
        PHonak = 35,
        MuteProgram = 36
    }
}
