using System.Collections.Generic;
using System.Threading.Tasks;
using CommandLine;
using Weldeza.Core;
using Weldeza.Networking.Exceptions;
using Weldeza.Core.Services;
using Weldeza.Shared;
using Weldeza.Shared.Models.Analytics;
using Weldeza.WPF.Startup;
using Weldeza.WPF.Services;
using Weldeza.Core.Analytics;

/// <summary>
/// Helpers that share one parser configuration, so text produced for a verb can be parsed back with
/// the same rules.
/// </summary>
internal static class CommandLineManagerExtensions
{
    /// <summary>
    /// Builds command-line text for a verb. For example, a StartOptions with only Description set
    /// is written with the short -d name, and defaulted options such as origin are left out.
    /// </summary>
    public static string ToCommandText(this CommandLineInterface.ICliOptions options)
        => new Parser(DefaultParserSettings).FormatCommandLine(options, DefaultUnParserSettings);

    public static void DefaultParserSettings(ParserSettings settings)
    {
        settings.CaseSensitive = false;
        // Lets an option such as -t appear more than once in one command line.
        settings.AllowMultiInstance = true;
        settings.AutoHelp = true;
        settings.CaseInsensitiveEnumValues = true;
        // An unrecognised option makes parsing fail instead of being dropped.
        settings.IgnoreUnknownArguments = false;
    }

    public static void DefaultUnParserSettings(UnParserSettings settings)
    {
        settings.ShowHidden = true;
        // Options equal to their declared default are omitted from formatted text.
        settings.SkipDefault = true;
        settings.PreferShortName = true;
    }
}

namespace CommandLineInterface
{
    [Verb("continue")]
    public class ContinueOptions : ICliOptions
    {
        [Option('o', "origin", Default = ContinueTimeEntryMode.CommandLine, Hidden = true)]
        public ContinueTimeEntryMode Origin { get; set; }
    }

    [Verb("start")]
    public class StartOptions : ICliOptions
    {
        [Option('d', "description", Default = "")]
        public string Description { get; set; }

        [Option('p', "project", Default = null)]
        public string Project { get; set; }

        [Option('c', "client", Default = null)]
        public string Client { get; set; }

        [Option('k', "task", Default = null)]
        public string Task { get; set; }

        [Option('w', "workspace", Default = null)]
        public string Workspace { get; set; }

        [Option('g', "organization", Default = null)]
        public string Organization { get; set; }

        /// <summary>
        /// The "individual-tags" and "tags-colletion" sets are exclusive, so -t and --tags cannot
        /// be combined in one command.
        /// </summary>
        [Option('t', "tag", Default = null, SetName = "individual-tags")]
        public IEnumerable<string> IndividualTags { get; set; }

        /// <summary>
        /// Split on commas, so "--tags a,b" yields the two tags "a" and "b".
        /// </summary>
        [Option("tags", Default = null, SetName = "tags-colletion", Separator = ',')]
        public IEnumerable<string> Tags { get; set; }

        [Option('b', "billable", Default = null)]
        public bool? Billable { get; set; }

        [Option('o', "origin", Default = TimeEntryStartOrigin.CommandLine, Hidden = true)]
        public TimeEntryStartOrigin Origin { get; set; }
    }

    [Verb("stop")]
    public class StopOptions : ICliOptions
    {
        [Option('o', "origin", Default = TimeEntryStopOrigin.CommandLine, Hidden = true)]
        public TimeEntryStopOrigin Origin { get; set; }
    }
}
