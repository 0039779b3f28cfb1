/*
 * Stores one name/value string pair of an autotracking rule as its own row, tied back to the rule
 * through RuleId and Rule.
 */
using System.ComponentModel.DataAnnotations;

namespace Weldeza.Storage.EntityFramework.Entities.Autotracking
{
    internal class AutotrackingRuleParameter
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public long RuleId { get; set; }
        public AutotrackingRule Rule { get; set; }
    }
}
