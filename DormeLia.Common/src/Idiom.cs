/*
 * Device form factor, from Unknown (0) through Watch (6).
 */
namespace DormeLia.Common
{
    public enum Idiom
    {
        Unknown = 0,
        Car = 1,
        Desktop = 2,
        Phone = 3,
        Tablet = 4,
        TV = 5,
        Watch = 6
    }
}
