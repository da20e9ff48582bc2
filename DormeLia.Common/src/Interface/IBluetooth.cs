/*
 * Exposes only a Bluetooth state getter, so callers cannot set it here.
 */
namespace DormeLia.Common.Interface
{
    public interface IBluetooth
    {
        BluetoothState State { get; }
    }
}
