/*
 * Which reference-day screen to show, if any; None and NoChange alias No, while ZeroLeft and Hide
 * alias value 2.
 */
namespace DormeLia.Common
{
    public enum ReferenceDayChange
    {
        No = 0,
        ShowNewReferenceDay = 1,
        ShowNoReferenceDayLeftScreen = 2,
        None = No,
        NoChange = No,
        Show = ShowNewReferenceDay,
        ZeroLeft = ShowNoReferenceDayLeftScreen,
        Hide = ShowNoReferenceDayLeftScreen
    }
}
