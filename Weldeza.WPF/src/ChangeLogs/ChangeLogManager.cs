/*
 * Builds the changelog HTML once, in the static constructor. It reads the embedded changelog text,
 * parses it into versions with their entries, serializes them to JSON and puts that JSON in place
 * of $DATA$ in the embedded HTML template. A "[x.y.z]" or "[x.y.z/yyyy-mm-dd]" line starts a
 * version, and the lines after it starting with F:, I: or B: become its entries. Any other
 * non-blank line that doesn't start with "--" throws, and because this runs in the static
 * constructor, it surfaces when Html is first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Collections.Immutable;
using Weldeza.Shared.Extensions;

namespace Weldeza.WPF.ChangeLogs;

public static class ChangeLogManager
{
    private const string manifestRoot = "Weldeza.WPF.Changelogs";
    private const string changeLogPath = $"{manifestRoot}.changelog";
    private const string templatePath = $"{manifestRoot}.template.html";

    private static readonly Regex versionTagRegex
        = new Regex(@"^\[(?<version>\d+\.\d+\.\d+)(\/(?<date>\d{4}-\d{2}-\d{2}))?]$");

    /// <summary>
    /// The pattern is not anchored, so it can match in the middle of a line. For example, "f: Added
    /// export" gives type f and content "Added export".
    /// </summary>
    private static readonly Regex entryRegex = new Regex(@"(?<type>[BbFfIi])\:\s+(?<content>.*)");

    public static string Html { get; }

    static ChangeLogManager()
    {
        var changelogEntries = parseChangelog(getEmbeddedResourceFile(changeLogPath));
        Html = getEmbeddedResourceFile(templatePath).Replace("$DATA$", JsonConvert.SerializeObject(changelogEntries));
    }

    private static string getEmbeddedResourceFile(string path)
    {
        // If a resource name is missing, the stream is null and the StreamReader constructor
        // throws.
        using var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path);
        using var reader = new StreamReader(resourceStream);

        return reader.ReadToEnd();
    }

    private static ImmutableList<ChangeLogVersion> parseChangelog(string changelog)
    {
        var lines =
            changelog
                .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)
                .Select(line => line.Trim())
                .WhereNotNullOrEmpty()
                .Where(isNotComment);

        // An entry line before the first version tag looks up the key "", which was never added,
        // so it throws KeyNotFoundException.
        var currentVersion = "";
        var versionMap = new Dictionary<string, List<ChangelogEntry>>();
        var releaseDates = new Dictionary<string, string>();
        foreach (var line in lines)
        {
            if (tryGetVersion(line, out var version, out var date))
            {
                currentVersion = version;
                // A repeated version tag replaces the earlier list and discards its entries.
                versionMap[currentVersion] = new List<ChangelogEntry>();
                releaseDates[currentVersion] = date;
            }
            else if (tryGetContent(line, out var entry))
            {
                versionMap[currentVersion].Add(entry);
            }
            else
            {
                throw new InvalidOperationException($"Unable to parse a changelog line: {line}");
            }
        }

        // Sorting by Version puts releases newest first by number, so 1.10.0 comes before 1.9.0,
        // which plain string order would reverse.
        return versionMap
            .OrderByDescending(versionEntries => Version.Parse(versionEntries.Key))
            .Select(entry => new ChangeLogVersion(entry.Key, releaseDates[entry.Key], entry.Value.ToImmutableList()))
            .ToImmutableList();
    }

    /// <summary>
    /// The test runs on trimmed lines, so indented "--" lines are also skipped.
    /// </summary>
    private static bool isNotComment(string line)
        => !line.StartsWith(@"--");

    private static bool tryGetVersion(string line, out string version, out string releaseDate)
    {
        version = "";
        releaseDate = "";
        var match = versionTagRegex.Match(line);
        if (!match.Success)
            return false;

        version = match.Groups["version"].Value;
        string date = match.Groups["date"].Value.Trim();
        if (!string.IsNullOrEmpty(date))
        {
            // Normalizes the date to yyyy-MM-dd. A value that the regex accepts but the calendar
            // does not, such as month 13, makes Parse throw.
            releaseDate = DateTime.Parse(date).ToString("yyyy-MM-dd");
        }

        return true;
    }

    private static bool tryGetContent(string line, out ChangelogEntry entry)
    {
        entry = null;
        var match = entryRegex.Match(line);
        if (!match.Success)
            return false;

        // Upper-casing lets lower-case prefixes map to the same entry types.
        var type = match.Groups["type"].Value.ToUpper();
        var entryType =
            type switch
            {
                "F" => ChangelogEntry.EntryType.Feature,
                "I" => ChangelogEntry.EntryType.Improvement,
                "B" => ChangelogEntry.EntryType.BugFix,
                _ => throw new InvalidOperationException($"Invalid type {type} in changelog.")
            };

        var content = match.Groups["content"].Value;

        entry = new ChangelogEntry(entryType, content);

        return true;
    }
}
