using System;
using System.Linq;
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Core.Services.Autotracking;

public sealed partial class AppTitleKeywordRuleModule
{
    private static readonly char[] wordSeparators = { ' ', '\t' };

    /// <summary>
    /// Contains matches the keyword as written; CaseInsensitive ignores letter case; AllWords
    /// needs every word of the keyword somewhere in the title, in any order and letter case.
    /// </summary>
    private bool isRuleMatching(string windowTitle, AutotrackingRule rule)
    {
        if (rule is not AppTitleKeywordRule keywordRule || string.IsNullOrWhiteSpace(keywordRule.Keyword))
            return false;

        var keyword = keywordRule.Keyword.Trim();
        return keywordRule.KeywordMode switch
        {
            AutotrackingKeywordMode.AllWords => keyword
                .Split(wordSeparators, StringSplitOptions.RemoveEmptyEntries)
                .All(word => windowTitle.Contains(word, StringComparison.OrdinalIgnoreCase)),
            AutotrackingKeywordMode.CaseInsensitive => windowTitle.Contains(keyword, StringComparison.OrdinalIgnoreCase),
            _ => windowTitle.Contains(keyword, StringComparison.Ordinal)
        };
    }
}
