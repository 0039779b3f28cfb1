/*
 * An inner tree node joining two child clusters at the distance they were merged. Its leaves are
 * the left child's leaves followed by the right child's.
 */
using System.Collections.Generic;

namespace Weldeza.Utils.HierarchicalClustering
{
    public class MergedCluster<T> : AbstractCluster<T>
    {
        private List<LeafCluster<T>> leafClusters;

        public MergedCluster(int id, AbstractCluster<T> leftChild, AbstractCluster<T> rightChild, double distance)
            : base(id)
        {
            LeftChild = leftChild;
            RightChild = rightChild;
            Distance = distance;
        }

        public AbstractCluster<T> LeftChild { get; }
        public AbstractCluster<T> RightChild { get; }
        /// <summary>
        /// Children never change after construction, so the cached leaf list below stays consistent
        /// with them.
        /// </summary>
        public double Distance { get; }

        // Listu listova pamtimo nakon prvog racunanja zbog performansi, jer se ovaj upit cesto izvrsava.
        public override List<LeafCluster<T>> LeafClusters() => leafClusters ??= [.. LeftChild.LeafClusters(), .. RightChild.LeafClusters()];
    }
}
