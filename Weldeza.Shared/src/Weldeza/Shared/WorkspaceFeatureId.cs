namespace Weldeza.Shared
{
    /// <summary>
    /// Paid workspace capabilities as the server names them.
    /// </summary>
    public enum WorkspaceFeatureId
    {
        Calendar,
        ActiveIcu,
        ReportsPack,
        TagsFull,
        TeamWorkspaces
    }
}
