/*
 * Motion activity categories; the Ic-prefixed names and Driving are aliases with the same numbers
 * as Still, OnFoot, Running, OnBicycle and InVehicle.
 */
namespace DormeLia.Common
{
    public enum ActivityType
    {
        NotDetermined = -1,
        Unknown = 0,
        Still = 1,
        OnFoot = 2,
        Walking = 3,
        Running = 4,
        OnBicycle = 5,
        InVehicle = 6,
        IcStill = Still,
        IcOnFoot = OnFoot,
        IcOnRun = Running,
        IcOnBicycle = OnBicycle,
        IcInVehicle = InVehicle,
        Driving = InVehicle
    }
}
