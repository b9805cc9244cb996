/*
 * Launches Bluetooth settings or the internet, with an optional string parameter.
 */
namespace DORRAVEL.IHearYou.Helpers
{
    public enum IntentType
    {
        BluetoothSettings,
        Internet
    }

    public interface IIntentLauncher
    {
        void LaunchIntent(IntentType intent);
        void LaunchIntent(IntentType intent, string parameter);
    }
}
