using System;
using System.Linq;
using Weldeza.Shared.Models.Autotracking;

namespace Weldeza.Core.Services.Autotracking;

public sealed partial class AppTitleKeywordRuleModule
{
    private static readonly char[] wordSeparators = { ' ', '\t' };

    /// <summary>
    /// Contains matches the keyword anywhere in the title; AllWords needs every word of the
    /// keyword somewhere in the title, in any order. Letter case is ignored.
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
            _ => windowTitle.Contains(keyword, StringComparison.OrdinalIgnoreCase)
        };
    }
}
