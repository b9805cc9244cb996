/*
 * Three ways the DFBC control can be presented: none, a fast/slow choice, or an exponent slider.
 */
namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    public enum DfbcDisplayMode
    {
        None,
        FastSlowChoice,
        FastSpeedExponentSlider
    }
}
