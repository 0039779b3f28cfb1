/*
 * Hands out clusters with ids from one shared counter, so leaves and merged nodes made by the same
 * factory get distinct, increasing ids starting at 0.
 */
namespace Weldeza.Utils.HierarchicalClustering
{
    public class ClusterFactory<T>
    {
        private int idCounter;

        public ClusterFactory()
        {
            idCounter = 0;
        }

        public LeafCluster<T> CreateLeafCluster(T obj) => new LeafCluster<T>(idCounter++, obj);

        public MergedCluster<T> CreateMergedCluster(AbstractCluster<T> c1, AbstractCluster<T> c2, double distance)
            => new MergedCluster<T>(idCounter++, c1, c2, distance);
    }
}
