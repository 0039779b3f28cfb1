/*
 * Defines an autotracking rule made of a keyword and a matching mode. It sets both in its
 * constructor and copies them in its clone hook. In equality it compares them before deferring to
 * the shared base comparison.
 */
using System;
using Weldeza.Shared;
using Weldeza.Shared.Extensions;

namespace Weldeza.Shared.Models.Autotracking
{
    public sealed class AppTitleKeywordRule : AutotrackingRule
    {
        public override AutotrackingRuleType Type => AutotrackingRuleType.AppTitleKeyword;

        public string Keyword { get; set; }

        public AutotrackingKeywordMode KeywordMode { get; set; }

        public AppTitleKeywordRule(long id, string keyword, AutotrackingKeywordMode keywordMode)
            : base(id)
        {
            Keyword = keyword;
            KeywordMode = keywordMode;
        }

        protected override AutotrackingRule CloneRule()
            => new AppTitleKeywordRule(Id, Keyword, KeywordMode);

        public override bool Equals(AutotrackingRule? rule)
        {
            // A null argument or any other rule type fails this pattern test, so rules of
            // different kinds never compare equal.
            if (rule is not AppTitleKeywordRule appTitleRule)
                return false;

            return Keyword == appTitleRule.Keyword
                && KeywordMode == appTitleRule.KeywordMode
                && base.Equals(rule);
        }
    }
}
