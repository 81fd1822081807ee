using System;

namespace Utility
{
    /// <summary>
    /// Keeps a set of reusable items so that none are allocated while the game runs. The items
    /// in use come first, 0 to ValidCount - 1; CleanUp takes back the ones the predicate no
    /// longer holds valid.
    /// </summary>
    public sealed class Pool<T> where T : class, new()
    {
        private T[] items;
        private readonly Predicate<T> isValid;

        public Pool(int initialSize, Predicate<T> isValid)
        {
            items = new T[initialSize];
            for (int i = 0; i < items.Length; i++)
                items[i] = new T();
            this.isValid = isValid;
        }

        public int ValidCount { get; private set; }

        public T this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Hands out a free item, doubling the pool when every item is in use.
        /// </summary>
        public T New()
        {
            if (ValidCount == items.Length)
            {
                int oldLength = items.Length;
                Array.Resize(ref items, Math.Max(oldLength * 2, 1));
                for (int i = oldLength; i < items.Length; i++)
                    items[i] = new T();
            }
            return items[ValidCount++];
        }

        /// <summary>
        /// Moves the items that are no longer valid behind the valid ones, keeping the order of
        /// those still in use.
        /// </summary>
        public void CleanUp()
        {
            int kept = 0;
            for (int i = 0; i < ValidCount; i++)
            {
                if (isValid(items[i]))
                {
                    T item = items[kept];
                    items[kept++] = items[i];
                    items[i] = item;
                }
            }
            ValidCount = kept;
        }
    }
}
