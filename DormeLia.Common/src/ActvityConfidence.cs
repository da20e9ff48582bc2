/*
 * Confidence level of a detected activity, with Missing (-1) when none is present.
 */
namespace DormeLia.Common
{
    public enum ActvityConfidence
    {
        Low = 0,
        Medium = 1,
        High = 2,
        Missing = -1
    }
}
