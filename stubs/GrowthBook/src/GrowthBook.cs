// Stands in for GrowthBook.GrowthBook (GrowthBook C# SDK): runs experiments locally.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrowthBook
{
    public class GrowthBook : IDisposable
    {
        private readonly Context context;
        private readonly HashSet<string> tracked = new HashSet<string>();

        public GrowthBook(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Places the user deterministically: the hash of the hash attribute's value and the experiment key
        /// falls into [0, 1), which is cut into one range per variation by weight, each shrunk by coverage.
        /// A user outside every range, without that attribute, or in an inactive experiment gets variation 0.
        /// </summary>
        public ExperimentResult Run(Experiment experiment)
        {
            var hashAttribute = experiment.HashAttribute ?? "id";
            var hashValue = context.Attributes?[hashAttribute]?.ToString() ?? "";
            var variationCount = experiment.Variations?.Count ?? 0;

            var variation = -1;
            if (variationCount >= 2 && experiment.Active && hashValue != "")
                variation = chooseVariation(hash(hashValue + experiment.Key), bucketRanges(variationCount, experiment.Coverage, experiment.Weights));

            var result = new ExperimentResult
            {
                InExperiment = variation >= 0,
                VariationId = Math.Max(variation, 0),
                Value = variationCount > 0 ? experiment.Variations[Math.Max(variation, 0)] : null,
                HashAttribute = hashAttribute,
                HashValue = hashValue
            };

            if (result.InExperiment && tracked.Add($"{hashAttribute}|{hashValue}|{experiment.Key}|{variation}"))
                context.TrackingCallback?.Invoke(experiment, result);

            return result;
        }

        public void Dispose() => tracked.Clear();

        /// <summary>32-bit FNV-1a of the text, reduced to a bucket in [0, 1) in steps of 0.001.</summary>
        private static double hash(string text)
        {
            var value = 2166136261u;
            foreach (var character in text)
                value = unchecked((value ^ character) * 16777619u);
            return value % 1000 / 1000.0;
        }

        private static IReadOnlyList<(double Start, double End)> bucketRanges(int count, double coverage, IList<double> weights)
        {
            coverage = Math.Clamp(coverage, 0, 1);
            var total = weights?.Sum() ?? 0;
            if (weights == null || weights.Count != count || total < 0.99 || total > 1.01)
                weights = Enumerable.Repeat(1.0 / count, count).ToList();

            var ranges = new List<(double, double)>();
            var start = 0.0;
            foreach (var weight in weights)
            {
                ranges.Add((start, start + coverage * weight));
                start += weight;
            }
            return ranges;
        }

        private static int chooseVariation(double bucket, IReadOnlyList<(double Start, double End)> ranges)
        {
            for (var i = 0; i < ranges.Count; i++)
            {
                if (bucket >= ranges[i].Start && bucket < ranges[i].End)
                    return i;
            }
            return -1;
        }
    }
}
