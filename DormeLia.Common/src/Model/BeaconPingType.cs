/*
 * Numbers beacon ping kinds explicitly; Unknown is -1, so default 0 is Enter.
 */
namespace DormeLia.Common.Model
{
    public enum BeaconPingType
    {
        Unknown = -1,
        Enter = 0,
        Exit = 1,
        Enterwithoutminor = 2,
        Exitwithoutminor = 3

    }
}
