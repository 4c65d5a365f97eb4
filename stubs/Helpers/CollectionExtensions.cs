// Stand-in for the Em2s platform's collection helpers (ForEach, SelectNonNull, read-only copies, recursive selection...).
using System.Collections;
using System.Collections.ObjectModel;
using System.Reflection;

namespace FendaVia.Em2s
{
    /// <summary>Enumerable and collection extension methods of the platform helper library.</summary>
    public static partial class EnumerableExtensions
    {
        /// <summary>Runs the action on every item, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            foreach (T item in source)
            {
                action(item);
            }
        }

        /// <summary>Adds the items to the collection, in order.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            if (items == null)
            {
                return;
            }
            foreach (T item in items.ToList())
            {
                collection.Add(item);
            }
        }

        /// <summary>The items that are not null.</summary>
        public static IEnumerable<T> SelectNonNull<T>(this IEnumerable<T> source)
            => source == null ? Enumerable.Empty<T>() : source.Where(item => item != null);

        /// <summary>The projections that are not null.</summary>
        public static IEnumerable<TResult> SelectNonNull<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
            => source == null ? Enumerable.Empty<TResult>() : source.Select(selector).Where(item => item != null);

        /// <summary>The values of the projections that have one.</summary>
        public static IEnumerable<TResult> SelectNonNull<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult?> selector)
            where TResult : struct
            => source == null ? Enumerable.Empty<TResult>() : source.Select(selector).Where(item => item.HasValue).Select(item => item.Value);

        /// <summary>A new <see cref="Collection{T}"/> holding the items.</summary>
        public static Collection<T> ToCollection<T>(this IEnumerable<T> source)
            => new Collection<T>(source == null ? new List<T>() : source.ToList());

        /// <summary>A read-only copy of the items.</summary>
        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source)
            => new ReadOnlyCollection<T>(source == null ? new List<T>() : source.ToList());

        /// <summary>A read-only view of the list (no copy).</summary>
        public static ReadOnlyCollection<T> AsReadOnlyCollection<T>(this IList<T> source)
            => new ReadOnlyCollection<T>(source ?? new List<T>());

        /// <summary>A read-only copy of the items of a collection that is not a list.</summary>
        public static ReadOnlyCollection<T> AsReadOnlyCollection<T>(this ICollection<T> source)
            => source is IList<T> list ? new ReadOnlyCollection<T>(list) : ToReadOnlyCollection(source);

        /// <summary>The items and, depth first, all the items reached through <paramref name="childrenSelector"/>.</summary>
        public static IEnumerable<T> RecursiveSelect<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> childrenSelector)
        {
            if (source == null)
            {
                yield break;
            }
            var stack = new Stack<IEnumerator<T>>();
            stack.Push(source.GetEnumerator());
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator<T> current = stack.Peek();
                    if (!current.MoveNext())
                    {
                        stack.Pop().Dispose();
                        continue;
                    }
                    T item = current.Current;
                    yield return item;
                    IEnumerable<T> children = item == null ? null : childrenSelector(item);
                    if (children != null)
                    {
                        stack.Push(children.GetEnumerator());
                    }
                }
            }
            finally
            {
                while (stack.Count > 0)
                {
                    stack.Pop().Dispose();
                }
            }
        }

        /// <summary><see cref="Queryable.OfType{TResult}(IQueryable)"/> with a type known only at run time.</summary>
        public static IQueryable DynamicOfType(this IQueryable source, Type type)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            MethodInfo ofType = typeof(Queryable).GetMethod(nameof(Queryable.OfType)).MakeGenericMethod(type);
            return (IQueryable)ofType.Invoke(null, new object[] { source });
        }

        /// <summary>The items of the given type.</summary>
        public static IEnumerable<T> GetAll<T>(this IEnumerable source) => source == null ? Enumerable.Empty<T>() : source.OfType<T>();

        /// <summary>The items that are instances of <paramref name="type"/>.</summary>
        public static IEnumerable<TSource> GetAll<TSource>(this IEnumerable<TSource> source, Type type)
            => source == null ? Enumerable.Empty<TSource>() : source.Where(item => type.IsInstanceOfType(item));

        /// <summary>Removes the given items (the list of items to remove is read first, so it may be a query on the collection).</summary>
        public static int RemoveItems<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            if (items == null)
            {
                return 0;
            }
            int removed = 0;
            foreach (T item in items.ToList())
            {
                if (collection.Remove(item))
                {
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>The single item; an <see cref="InvalidOperationException"/> with the given message when there is none or more than one.</summary>
        public static T SingleOrException<T>(this IEnumerable<T> source, string message)
        {
            if (source == null)
            {
                throw new InvalidOperationException(message);
            }
            using IEnumerator<T> enumerator = source.GetEnumerator();
            if (!enumerator.MoveNext())
            {
                throw new InvalidOperationException(message);
            }
            T result = enumerator.Current;
            if (enumerator.MoveNext())
            {
                throw new InvalidOperationException(message);
            }
            return result;
        }
    }
}
