/*
 * Records a stream of tick values as X (nonzero) or O (zero). It counts each pattern seen in a
 * sliding window of windowSize consecutive values, and exposes the counts for the eight
 * three-letter patterns as coarse range strings. Add must be called in input order.
 */
using System.Collections.Generic;
using System.Linq;
using Weldeza.Shared.Analytics;
using Weldeza.Shared.Extensions;

namespace Weldeza.Core.Analytics.Events;

public sealed class IdleDetectionLastInputEvent : IAnalyticsEvent
{
    public string XXX => getFormattedRange("XXX");
    public string OOO => getFormattedRange("OOO");
    public string XOO => getFormattedRange("XOO");
    public string XXO => getFormattedRange("XXO");
    public string OXO => getFormattedRange("OXO");
    public string OOX => getFormattedRange("OOX");
    public string XOX => getFormattedRange("XOX");
    public string OXX => getFormattedRange("OXX");

    private readonly int windowSize;

    private readonly Dictionary<string, int> occurrences = new();
    private readonly List<string> window = new();

    public IdleDetectionLastInputEvent(int windowSize)
    {
        this.windowSize = windowSize;
    }

    public void Add(uint ticks)
    {
        window.Add(ticks == 0 ? "O" : "X");
        if (window.Count != windowSize)
            return;

        var key = window.Join("");
        if (!occurrences.ContainsKey(key))
            occurrences[key] = 0;
        occurrences[key]++;
        // Dropping the oldest entry slides the window one step; with size 3, ticks 5,0,0,7 count
        // XOO then OOX.
        window.RemoveAt(0);
    }

    /// <summary>
    /// Missing keys read as 0; a count of 42 reports as "10 - 99".
    /// </summary>
    private string getFormattedRange(string key) => occurrences.ContainsKey(key)
        ? occurrences[key] switch
        {
            <= 0 => "0",
            1 => "1",
            <= 9 => "2 - 9",
            <= 99 => "10 - 99",
            <= 999 => "100 - 999",
            _ => "1000 +"
        }
        : "0";
}
