/*
 * Stages a user's project can be in, one integer per stage and with no aliases, so each stored
 * ProjectState value maps back to exactly one name.
 */
namespace DormeLia.Common
{
    /// <summary>
    /// Values run 0 to 28 without gaps: the admin picker uses the index as the value.
    /// </summary>
    public enum ProjectStep
    {
        OnBoarding = 0,
        OpenSurvey = 1,
        ClosedSurvey = 2,
        Tracking = 3,
        Validation = 4,
        End = 5,
        NoProject = 6,
        NotStarted = 7,
        GameOver = 8,
        Reset = 9,
        Login = 10,
        Registration = 11,
        ProjectCreated = 12,
        GpsFinished = 13,
        Started = 14,
        NoActivityCheck = 15,
        ActivityCheckSuitable = 16,
        ActivityCheckUnSuitable = 17,
        NoAlternative = 18,
        TrackingUploaded = 19,
        PeriodStarted = 20,
        Participate = 21,
        SurveyClosed = 22,
        ReferenceDay = 23,
        AfterReferenceDay = 24,
        Launched = 25,
        Disabled = 26,
        Finish = 27,
        /// <summary>
        /// A new stage goes after this one as 29, which keeps the sequence gapless.
        /// </summary>
        Finished = 28
    }
}
