namespace DormeLia.Common
{
    /// <summary>
    /// Zero means the setting could not be queried at all.
    /// </summary>
    public enum BatteryOptimizerState
    {
        notCallable = 0,
        On = 1,
        Off = 2
    }
}
