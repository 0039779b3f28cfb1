/*
 * Agglomerative clustering. The constructor wraps each input in a leaf and scores every pair with
 * the linkage. Cluster then repeatedly takes the closest pair from a min-heap and merges it until
 * one root remains. Heap entries are not removed when a cluster is merged away, so stale pairs are
 * skipped on pop by checking that both sides are still live.
 */
using System.Collections.Generic;
using System.Linq;

namespace Weldeza.Utils.HierarchicalClustering
{
    public class HierarchicalClustering<T>
    {
        private readonly List<AbstractCluster<T>> clusters;
        private readonly AbstractLinkage<T> linkage;
        private readonly ClusterFactory<T> clusterFactory;
        private readonly List<LinkageValue<T>> linkageValues;

        public HierarchicalClustering(List<T> objects, AbstractLinkage<T> linkage)
        {
            clusterFactory = new ClusterFactory<T>();
            this.linkage = linkage;
            clusters = objects.Select(e => (AbstractCluster<T>)clusterFactory.CreateLeafCluster(e)).ToList();
            linkageValues = new List<LinkageValue<T>>();
            initializeLinkageValues();
        }

        public AbstractCluster<T> Cluster()
        {
            var heap = new MinHeap<LinkageValue<T>>(linkageValues);

            // At least one input is needed: with none the loop is skipped and indexing clusters[0]
            // throws.
            while (clusters.Count > 1)
            {
                LinkageValue<T> top;

                do
                {
                    top = heap.Pop();
                }
                while (top == null || !clusters.Contains(top.Cluster1) || !clusters.Contains(top.Cluster2));

                var (c1, c2, distance) = top;
                var mergedCluster = clusterFactory.CreateMergedCluster(c1, c2, distance);

                // Ids are unique within the factory, so this drops exactly the two merged
                // clusters.
                clusters.RemoveAll(e => e.Id == c1.Id || e.Id == c2.Id);
                foreach (var cluster in clusters)
                {
                    // Only the new node is scored against each survivor, because pairs between
                    // survivors are still in the heap from earlier.
                    heap.Push(new LinkageValue<T>(cluster, mergedCluster, linkage.Calculate(cluster, mergedCluster)));
                }

                clusters.Add(mergedCluster);
            }

            return clusters[0];
        }

        private void initializeLinkageValues()
        {
            for (int firstIndex = 0; firstIndex < clusters.Count; firstIndex++)
            {
                for (int secondIndex = firstIndex + 1; secondIndex < clusters.Count; secondIndex++)
                {
                    var cluster1 = clusters[firstIndex];
                    var cluster2 = clusters[secondIndex];
                    var distance = linkage.Calculate(cluster1, cluster2);
                    linkageValues.Add(new LinkageValue<T>(cluster1, cluster2, distance));
                }
            }
        }
    }
}
