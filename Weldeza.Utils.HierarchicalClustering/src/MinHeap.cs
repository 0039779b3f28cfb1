/*
 * Binary min-heap stored in a list, where the children of index i sit at 2i+1 and 2i+2 and no
 * child is smaller than its parent. Push appends and sifts up. Pop moves the last item to the root
 * and sifts down. The bulk constructor heapifies in place.
 */
using System;
using System.Collections.Generic;

namespace Weldeza.Utils.HierarchicalClustering
{
    public class MinHeap<T> where T : IComparable<T>
    {
        private readonly List<T> items;

        public MinHeap()
        {
            items = new List<T>();
        }

        public MinHeap(IEnumerable<T> initialItems)
        {
            items = new List<T>(initialItems);
            // Sifts down from the last parent toward the root, which builds the heap in linear
            // time; for 7 items it starts at index 2.
            for (int i = items.Count / 2 - 1; i >= 0; i--)
            {
                bubbleDownFromIndex(i);
            }
        }

        public int Count => items.Count;

        public void Push(T item)
        {
            items.Add(item);
            bubbleUp();
        }

        public T Pop()
        {
            if (items.Count == 0)
                throw new InvalidOperationException("Heap is empty");

            var top = items[0];
            // Moving the last item to the root keeps the list contiguous. With one item this
            // copies it onto itself and then removes it.
            items[0] = items[items.Count - 1];
            items.RemoveAt(items.Count - 1);
            bubbleDown();

            return top;
        }

        private void bubbleUp()
        {
            int idx = items.Count - 1;
            while (idx > 0)
            {
                int parentIdx = (idx - 1) / 2;
                if (items[idx].CompareTo(items[parentIdx]) >= 0)
                    break;

                swap(idx, parentIdx);
                idx = parentIdx;
            }
        }

        private void bubbleDown()
        {
            bubbleDownFromIndex(0);
        }

        private void bubbleDownFromIndex(int idx)
        {
            while (2 * idx + 1 < items.Count)
            {
                int leftIdx = 2 * idx + 1;
                int rightIdx = 2 * idx + 2;
                int smallerChildIdx = leftIdx;

                // Picks the smaller child; on a tie the left child is kept.
                if (rightIdx < items.Count && items[rightIdx].CompareTo(items[leftIdx]) < 0)
                {
                    smallerChildIdx = rightIdx;
                }

                if (items[idx].CompareTo(items[smallerChildIdx]) <= 0)
                    break;

                swap(idx, smallerChildIdx);
                idx = smallerChildIdx;
            }
        }

        private void swap(int i, int j)
        {
            var temp = items[i];
            items[i] = items[j];
            items[j] = temp;
        }
    }
}
