/*
 * Cuts a finished cluster tree at a threshold by walking down from the root. Any merged node whose
 * merge distance is below the cutoff becomes one group holding all its leaves; otherwise its
 * children are visited. A leaf reached on its own forms a single-item group. Both extract methods
 * reset the groups before walking, so repeated calls don't accumulate results.
 */
using System.Collections.Generic;
using System.Linq;

namespace Weldeza.Utils.HierarchicalClustering
{
    public class Dendrogram<T>
    {
        public AbstractCluster<T> Cluster { get; }
        public double CutOffValue { get; }
        private List<List<LeafCluster<T>>> groups;

        public Dendrogram(AbstractCluster<T> cluster, double cutOffValue)
        {
            Cluster = cluster;
            CutOffValue = cutOffValue;
            groups = new List<List<LeafCluster<T>>>();
        }

        public List<List<T>> ExtractClustersAsRefs()
        {
            groups = new List<List<LeafCluster<T>>>();
            extractClustersRecursively(Cluster);
            return groups.Select(g => g.Select(c => c.Object).ToList()).ToList();
        }

        public List<List<int>> ExtractClustersAsIds()
        {
            groups = new List<List<LeafCluster<T>>>();
            extractClustersRecursively(Cluster);
            return groups.Select(g => g.Select(c => c.Id).ToList()).ToList();
        }

        private void extractClustersRecursively(AbstractCluster<T> curr)
        {
            if (curr is LeafCluster<T> leaf)
            {
                groups.Add(leaf.LeafClusters());
            }
            else if (curr is MergedCluster<T> merged)
            {
                // The comparison is strict, so a merge exactly at the cutoff is split: with cutoff
                // 10 and distance 10 the walk recurses into the children.
                if (merged.Distance < CutOffValue)
                {
                    groups.Add(curr.LeafClusters());
                }
                else
                {
                    extractClustersRecursively(merged.LeftChild);
                    extractClustersRecursively(merged.RightChild);
                }
            }
        }
    }
}
