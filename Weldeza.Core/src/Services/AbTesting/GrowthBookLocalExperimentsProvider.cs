/*
 * Looks up GrowthBook experiment definitions by key in an in-memory dictionary and returns null
 * for keys it does not hold, which the A/B testing service treats as no experiment.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using GrowthBook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Weldeza.Core.Services.AbTesting
{
    public class GrowthBookLocalExperimentsProvider : IGrowthBookExperimentsProvider
    {
        private readonly Dictionary<string, Experiment> experiments =
            new Dictionary<string, Experiment>();

        public GrowthBookLocalExperimentsProvider()
        {
        }

        public Experiment GetExperiment(string experimentKey)
        {
            if (experiments.ContainsKey(experimentKey) == false)
                return null;

            return experiments[experimentKey];
        }
    }
}
