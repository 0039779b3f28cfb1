/*
 * Base for strategies that score how far apart two clusters are, built on a pairwise element
 * distance function that subclasses apply.
 */
using System;

namespace Weldeza.Utils.HierarchicalClustering
{
    public abstract class AbstractLinkage<T>
    {
        protected Func<T, T, double> DistanceFunction { get; }

        protected AbstractLinkage(Func<T, T, double> distanceFunction)
        {
            DistanceFunction = distanceFunction;
        }

        public abstract double Calculate(AbstractCluster<T> c1, AbstractCluster<T> c2);
    }
}
