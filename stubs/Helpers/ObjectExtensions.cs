// Stand-in for the Em2s platform's single-value helpers: a value seen as a sequence of one item.
namespace FendaVia.Em2s
{
    public static partial class ObjectExtensions
    {
        /// <summary>
        /// The value as a sequence holding only it. Limited to value types (identifiers, times, numbers), so that
        /// <c>AsEnumerable()</c> on a list or an array still goes to <see cref="Enumerable.AsEnumerable{TSource}"/>.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
            where T : struct
        {
            yield return item;
        }
    }
}
