/*
 * Looks up a GrowthBook Experiment by its experiment key.
 */
using GrowthBook;

namespace Weldeza.Core.Services.AbTesting
{
    public interface IGrowthBookExperimentsProvider
    {
        Experiment GetExperiment(string experimentKey);
    }
}
