/*
 * Bundles the six limits for time entry suggestions into one immutable record, with a Default set
 * of values.
 */
namespace Weldeza.Core.Services.TimeEntrySuggestions.Providers
{
    public record SuggestionsThresholds(
        int MinimalNumberOfCases,
        float MinimalConversionConsistency,
        float MinimalConversionProbability,
        float MinimalPastSuccessRate,
        int MinimalNumberOfCasesForPastSuccessRate,
        int MaxDaysBack
    )
    {
        /// <summary>
        /// Created once and shared by every caller. A with-expression gives an adjusted copy
        /// without changing it.
        /// </summary>
        public static SuggestionsThresholds Default { get; } = new SuggestionsThresholds(
            MinimalNumberOfCases: 2,
            MinimalConversionConsistency: 0.4f,
            MinimalConversionProbability: 0.2f,
            MinimalPastSuccessRate: 0.5f,
            MinimalNumberOfCasesForPastSuccessRate: 3,
            MaxDaysBack: 30);
    }
}
