/*
 * Scores two clusters by reducing each one's elements to a single representative with the supplied
 * aggregation function, then measuring the distance between the two representatives.
 */
using System;
using System.Collections.Generic;

namespace Weldeza.Utils.HierarchicalClustering
{
    public class CentroidLinkage<T> : AbstractLinkage<T>
    {
        private readonly Func<List<T>, T> aggregationFunction;

        public CentroidLinkage(Func<T, T, double> distanceFunction, Func<List<T>, T> aggregationFunction)
            : base(distanceFunction) => this.aggregationFunction = aggregationFunction;

        public override double Calculate(AbstractCluster<T> c1, AbstractCluster<T> c2)
        {
            // Aggregation runs again on every call; nothing is cached between calls.
            var centroid1 = aggregationFunction(c1.ClusterElements());
            var centroid2 = aggregationFunction(c2.ClusterElements());

            return DistanceFunction(centroid1, centroid2);
        }
    }
}
