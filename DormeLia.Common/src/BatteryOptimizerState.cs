/*
 * Battery optimizer states; most names are aliases, so NotOptimized and NotNeverCharging equal On
 * and Optimized equals Off.
 */
namespace DormeLia.Common
{
    public enum BatteryOptimizerState
    {
        notCallable = 0,
        On = 1,
        Off = 2,
        NotDefind = notCallable,
        NotOptimized = On,
        NotNeverCharging = On,
        Optimized = Off,
        Settings = 3
    }
}
