namespace BralaVik.Helpers
{
    /// <summary>
    /// Keys (by name) of values kept in Preferences or Application.Properties.
    /// </summary>
    public enum AppDataPersistenceKeys
    {
        AppStoreRatingDone,
        ApplianceCalculatorData,
        NotificationContinuationToken,
        ShowOutageForCurrentLocationOnly,
        TrackerRules,
        TutorialShownAlready
    }
}
