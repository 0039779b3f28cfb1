/*
 * A tree leaf holding one input element; its leaf list is a fresh one-item list containing itself.
 */
using System.Collections.Generic;

namespace Weldeza.Utils.HierarchicalClustering
{
    public class LeafCluster<T> : AbstractCluster<T>
    {
        public T Object { get; }

        public LeafCluster(int id, T obj)
            : base(id) => Object = obj;

        public override List<LeafCluster<T>> LeafClusters() => new List<LeafCluster<T>> { this };
    }
}
