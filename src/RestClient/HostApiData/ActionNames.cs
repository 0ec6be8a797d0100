namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Tracked user actions, as named in the back end's tracker rules (parsed by
    /// TrackerRule.ActionEnumFromString). IllegalActionId stands for an unknown name.
    /// </summary>
    public enum ActionNames
    {
        AppVersionining,
        ApplianceCalculatorInfo,
        IllegalActionId,
        Logout,
        UsageHistorySwitch
    }
}
