/*
 * Bluetooth adapter states, numbered 0 to 5 starting with PoweredOn.
 */
namespace DormeLia.Common
{
    public enum BluetoothState
    {
        PoweredOn = 0,
        PoweredOff = 1,
        Resetting = 2,
        Unauthorized = 3,
        Unknown = 4,
        Unsupported = 5
    }
}
