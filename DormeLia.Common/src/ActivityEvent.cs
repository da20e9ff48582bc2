/*
 * Marks whether a motion activity starts or stops; -1 means not determined.
 */
namespace DormeLia.Common
{
    public enum ActivityEvent
    {
        Start = 0,
        Stop = 1,
        NotDetermined = -1
    }
}
