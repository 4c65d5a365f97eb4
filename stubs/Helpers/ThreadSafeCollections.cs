// Stand-in for the Em2s platform's collection types: a list whose every access takes a lock, and a
// collection that refuses null items.
using System.Collections;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Collections
{
    /// <summary>
    /// Wraps a list so that every read and change takes the same lock; enumeration goes over a copy taken
    /// under the lock, so the list may change while it is being enumerated.
    /// </summary>
    public partial class ThreadSafeList<T> : IList<T>, IReadOnlyList<T>
    {
        private readonly IList<T> inner;
        private readonly object syncRoot = new object();

        public ThreadSafeList()
            : this(new List<T>())
        {
        }

        public ThreadSafeList(IList<T> inner)
        {
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        public T this[int index]
        {
            get
            {
                lock (syncRoot)
                {
                    return inner[index];
                }
            }
            set
            {
                lock (syncRoot)
                {
                    inner[index] = value;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (syncRoot)
                {
                    return inner.Count;
                }
            }
        }

        public bool IsReadOnly => inner.IsReadOnly;

        public void Add(T item)
        {
            lock (syncRoot)
            {
                inner.Add(item);
            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                inner.Clear();
            }
        }

        public bool Contains(T item)
        {
            lock (syncRoot)
            {
                return inner.Contains(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (syncRoot)
            {
                inner.CopyTo(array, arrayIndex);
            }
        }

        public int IndexOf(T item)
        {
            lock (syncRoot)
            {
                return inner.IndexOf(item);
            }
        }

        public void Insert(int index, T item)
        {
            lock (syncRoot)
            {
                inner.Insert(index, item);
            }
        }

        public bool Remove(T item)
        {
            lock (syncRoot)
            {
                return inner.Remove(item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (syncRoot)
            {
                inner.RemoveAt(index);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> copy;
            lock (syncRoot)
            {
                copy = new List<T>(inner);
            }
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A collection that refuses null items (adding or setting null throws).</summary>
    public partial class NonNullItemCollection<T> : Collection<T>
    {
        public NonNullItemCollection()
        {
        }

        public NonNullItemCollection(IList<T> list)
            : base(list)
        {
            foreach (T item in list)
            {
                ValidationHelper.IsNotNull(item, nameof(list));
            }
        }

        protected override void InsertItem(int index, T item)
        {
            ValidationHelper.IsNotNull(item, nameof(item));
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            ValidationHelper.IsNotNull(item, nameof(item));
            base.SetItem(index, item);
        }
    }
}
