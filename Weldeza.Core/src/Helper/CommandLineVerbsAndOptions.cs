/*
 * String and char constants for the command-line interface: four verbs (start, stop, continue,
 * autostart) and the options that describe a time entry, each long name paired with a one-letter
 * short form.
 */
namespace Weldeza.Core.Helper;

public static class CommandLineVerbsAndOptions
{
    public const string Start = "start";
    public const string Stop = "stop";
    public const string Continue = "continue";
    public const string Autostart = "autostart";

    public const string Description = "description";
    public const char DescriptionShort = 'd';
    public const string Project = "project";
    public const char ProjectShort = 'p';
    public const string Client = "client";
    public const char ClientShort = 'c';
    public const string Task = "task";
    /// <summary>
    /// Task's short letter is 'k' because 't' is already TagShort; all nine short letters here are
    /// distinct and must stay so.
    /// </summary>
    public const char TaskShort = 'k';
    public const string Workspace = "workspace";
    public const char WorkspaceShort = 'w';
    public const string Organization = "organization";
    public const char OrganizationShort = 'g';
    public const string Tag = "tag";
    public const char TagShort = 't';
    /// <summary>
    /// Tags has no short form.
    /// </summary>
    public const string Tags = "tags";
    public const string Billable = "billable";
    public const char BillableShort = 'b';
    public const string Origin = "origin";
    public const char OriginShort = 'o';
}
