/*
 * Base for nodes of a clustering tree: each node has an integer id and exposes its leaves, from
 * which element ids, elements and size are all derived.
 */
using System.Collections.Generic;
using System.Linq;

namespace Weldeza.Utils.HierarchicalClustering
{
    public abstract class AbstractCluster<T>
    {
        public int Id { get; private set; }

        protected AbstractCluster(int id)
        {
            Id = id;
        }

        public List<int> ClusterElementIds() => LeafClusters().Select(e => e.Id).ToList();

        public List<T> ClusterElements() => LeafClusters().Select(e => e.Object).ToList();

        public abstract List<LeafCluster<T>> LeafClusters();

        public int Size() => LeafClusters().Count;
    }
}
