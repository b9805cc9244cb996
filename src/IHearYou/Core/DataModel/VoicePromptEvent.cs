/*
 * Voice prompt events for programs and for the device, numbered from 1.
 */
namespace DORRAVEL.IHearYou.Core.DataModel
{
    public enum VoicePromptEvent
    {
        /// <summary>
        /// Starting at 1 leaves zero, the default value, with no named member.
        /// </summary>
        ProgEveryday = 1,
        ProgNoisy,
        ProgWind,
        ProgTelephone,
        ProgTelecoil,
        ProgMusic,
        ProgCustom,
        ProgTheatre,
        ProgQuiet,

        // Device Events
        FlatBattery,
        ShuttingDown
    }
}
