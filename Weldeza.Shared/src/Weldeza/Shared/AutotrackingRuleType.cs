namespace Weldeza.Shared
{
    public enum AutotrackingRuleType
    {
        AppTitleKeyword,
        AtSpecificTime
    }
}
