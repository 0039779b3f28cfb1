/*
 * A candidate merge of two clusters, ordered by distance alone so the heap yields the closest pair
 * first.
 */
using System;

namespace Weldeza.Utils.HierarchicalClustering
{
    record LinkageValue<T>(AbstractCluster<T> Cluster1, AbstractCluster<T> Cluster2, double Distance) : IComparable<LinkageValue<T>>
    {
        public int CompareTo(LinkageValue<T> other)
        {
            return Distance.CompareTo(other.Distance);
          }
    }
}
