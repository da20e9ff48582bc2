namespace DormeLia.Common
{
    /// <summary>
    /// Reset is 9, leaving a gap after End for added steps.
    /// </summary>
    public enum ProjectStep
    {
        OnBoarding = 0,
        OpenSurvey = 1,
        ClosedSurvey = 2,
        Tracking = 3,
        Validation = 4,
        End = 5,
        Reset = 9
    }
}
