// Stand-in for the maker's DORRAVEL.Models library (not served): marketing models, model codes, makers,
// downgrade levels and the model interface.
namespace DORRAVEL.Models.Device
{
    /// <summary>
    /// The name a hearing aid is sold under. Values are sent to the server as numbers; -1 is not a
    /// value (the app uses it for "unknown"). <see cref="IHearYouApp"/>, <see cref="ElrotoFacett"/>
    /// and <see cref="ElrotoVirto"/> are the names the app also spells as other enums.
    /// </summary>
    public enum MarketingModel
    {
        Harmony = 1,
        Harmony_DCM301 = 2,
        HarmonyFlex2 = 3,
        HarmonyFlex2_DCM401 = 4,
        Tinnitus = 5,
        YawiL330 = 6,
        E10 = 7,
        E32 = 8,
        E64 = 9,
        E64Plus = 10,
        X3A = 11,
        X6A_Retail = 12,
        IHearYouApp = 13,
        ElrotoFacett = 14,
        ElrotoVirto = 15
    }

    /// <summary>
    /// The model code stored in the MDA record: one per marketing model and group of tube
    /// families (open or power fit). <see cref="Unknown"/> marks a blank record.
    /// </summary>
    public enum HltModelCode
    {
        Unknown = 0,
        HarmonyOpen = 101,
        HarmonyPower = 102,
        Harmony301 = 201,
        HarmonyFlex2 = 301,
        HarmonyFlex2Dcm401 = 401,
        TinnitusOpen = 501,
        YawiL330Open = 601,
        YawiL330Power = 602,
        E10 = 701,
        E32Open = 801,
        E32Power = 802,
        E64Open = 901,
        E64Power = 902,
        E64PlusOpen = 1001,
        E64PlusPower = 1002,
        X3A = 1101,
        X6ARetail = 1201,
        IHearYouApp = 1301,
        ElrotoFacett = 1401,
        ElrotoVirto = 1501
    }

    /// <summary>
    /// Features a model has switched off.
    /// </summary>
    public enum DowngradeLevel
    {
        None = 0,
        /// <summary>No voice prompts.</summary>
        NoVP,
        /// <summary>No advanced program modules.</summary>
        CosiSoundmagicAndAdonis
    }

    /// <summary>
    /// Who makes the hearing aid (decides the voice-prompt sound set).
    /// </summary>
    public enum Manufacturer
    {
        Unspecified = 0,
        GN,
        Widex
    }

    /// <summary>
    /// A hearing-aid model.
    /// </summary>
    public interface IModel
    {
    }
}

namespace DORRAVEL.Models.Device.Errors
{
}
