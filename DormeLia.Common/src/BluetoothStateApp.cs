/*
 * Whether the app's Bluetooth permission is undecided, granted or denied.
 */
namespace DormeLia.Common
{
    public enum BluetoothStateApp
    {
        NotDetermined = 0,
        Authorized = 1,
        Denied = 2
    }
}
