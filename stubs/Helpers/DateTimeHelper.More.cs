// Stand-in for the Em2s platform's time helpers: the forms on optional times (a missing time stays missing).
namespace FendaVia.Em2s
{
    public static partial class DateTimeHelper
    {
        /// <summary>The time marked with <paramref name="kind"/>; null stays null.</summary>
        public static DateTime? SpecifyKind(DateTime? time, DateTimeKind kind)
            => time.HasValue ? DateTime.SpecifyKind(time.Value, kind) : null;
    }
}
