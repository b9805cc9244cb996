/*
 * Reports whether the app runs on a real device.
 */
namespace DORRAVEL.IHearYou.Helpers
{
    public interface IVirtualDetector
    {
        bool IsRealDevice { get; }
    }
}
