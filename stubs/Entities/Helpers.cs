// Stand-in for the Em2s platform's argument checks (ValidationHelper) and string formatting helpers (StringHelper).
using System.Globalization;
using System.Runtime.CompilerServices;

namespace FendaVia.Em2s
{
    public static partial class ValidationHelper
    {
        public static void IsNotNull(this object value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        public static string IsNotNullOrWhiteSpace(this string value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("The value must not be empty.", parameterName);
            }
            return value;
        }

        public static DateTime IsUtcDateTime(this DateTime value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("The time must be UTC.", parameterName);
            }
            return value;
        }

        public static DateTime? IsUtcDateTime(this DateTime? value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (value.HasValue)
            {
                IsUtcDateTime(value.Value, parameterName);
            }
            return value;
        }

        public static void HasNoMillisecond(this DateTime value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (value.Ticks % TimeSpan.TicksPerSecond != 0)
            {
                throw new ArgumentException("The time must have no fraction of a second.", parameterName);
            }
        }

        public static void HasNoMillisecond(this DateTime? value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (value.HasValue)
            {
                HasNoMillisecond(value.Value, parameterName);
            }
        }

        public static void HasNoMillisecond(this TimeSpan value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (value.Ticks % TimeSpan.TicksPerSecond != 0)
            {
                throw new ArgumentException("The duration must have no fraction of a second.", parameterName);
            }
        }

        public static void IsValidId(this Guid id, [CallerArgumentExpression(nameof(id))] string parameterName = null)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException("The identifier must not be empty.", parameterName);
            }
        }

        public static void IsValidId(this Guid? id, [CallerArgumentExpression(nameof(id))] string parameterName = null)
        {
            if (!id.HasValue || id.Value == Guid.Empty)
            {
                throw new ArgumentException("The identifier must not be empty.", parameterName);
            }
        }

        public static void IsValidId(this int id, [CallerArgumentExpression(nameof(id))] string parameterName = null)
        {
            if (id <= 0)
            {
                throw new ArgumentException("The identifier must be positive.", parameterName);
            }
        }

        public static void IsValidId(this long id, [CallerArgumentExpression(nameof(id))] string parameterName = null)
        {
            if (id <= 0)
            {
                throw new ArgumentException("The identifier must be positive.", parameterName);
            }
        }

        public static void AllItemsAreNotNull<T>(this IEnumerable<T> items, [CallerArgumentExpression(nameof(items))] string parameterName = null)
        {
            IsNotNull(items, parameterName);
            if (items.Any(item => item == null))
            {
                throw new ArgumentException("The collection must not contain null items.", parameterName);
            }
        }

        public static void IsGreaterThan<T>(this T value, T minimum, [CallerArgumentExpression(nameof(value))] string parameterName = null)
            where T : IComparable<T>
        {
            if (value.CompareTo(minimum) <= 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"The value must be greater than {minimum}.");
            }
        }

        public static void IsGreaterOrEqualThan<T>(this T value, T minimum, [CallerArgumentExpression(nameof(value))] string parameterName = null)
            where T : IComparable<T>
        {
            if (value.CompareTo(minimum) < 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"The value must be greater than or equal to {minimum}.");
            }
        }

        public static void IsLessOrEqualThan<T>(this T value, T maximum, [CallerArgumentExpression(nameof(value))] string parameterName = null)
            where T : IComparable<T>
        {
            if (value.CompareTo(maximum) > 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"The value must be less than or equal to {maximum}.");
            }
        }

        public static void IsBetween<T>(this T value, T minimum, T maximum, [CallerArgumentExpression(nameof(value))] string parameterName = null)
            where T : IComparable<T>
        {
            if (value.CompareTo(minimum) < 0 || value.CompareTo(maximum) > 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, $"The value must be between {minimum} and {maximum}.");
            }
        }

        public static void IsDefined<TEnum>(this TEnum value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
            where TEnum : struct, Enum
        {
            if (!Enum.IsDefined(value))
            {
                throw new ArgumentOutOfRangeException(parameterName, value, "The value is not defined.");
            }
        }

        public static void IsTrue(this bool condition, [CallerArgumentExpression(nameof(condition))] string parameterName = null)
        {
            if (!condition)
            {
                throw new ArgumentException("The condition is not met: " + parameterName);
            }
        }

        public static void AreEqual<T>(this T value, T expected, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(value, expected))
            {
                throw new ArgumentException($"The value must be {expected}.", parameterName);
            }
        }

        public static void IsLatitude(this double value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
            => IsBetween(value, -90.0, 90.0, parameterName);

        public static void IsLongitude(this double value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
            => IsBetween(value, -180.0, 180.0, parameterName);

        /// <summary>Requires a UTC time.</summary>
        public static void IsUtc(this DateTime value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
            => IsUtcDateTime(value, parameterName);

        public static void IsDirectory(this Uri uri, [CallerArgumentExpression(nameof(uri))] string parameterName = null)
        {
            IsNotNull(uri, parameterName);
            if (uri.IsFile ? !Directory.Exists(uri.LocalPath) && File.Exists(uri.LocalPath) : !uri.AbsolutePath.EndsWith("/", StringComparison.Ordinal))
            {
                throw new ArgumentException("The address must be a directory.", parameterName);
            }
        }

        public static void IsDirectory(this string path, [CallerArgumentExpression(nameof(path))] string parameterName = null)
        {
            IsNotNullOrWhiteSpace(path, parameterName);
            if (File.Exists(path))
            {
                throw new ArgumentException("The path must be a directory.", parameterName);
            }
        }
    }

    /// <summary>Time helpers: whole-second UTC times.</summary>
    public static partial class DateTimeHelper
    {
        public static DateTime UtcNowInSeconds => DateTime.UtcNow.RoundToSeconds();

        public static DateTime UtcMaxValue => DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);

        public static DateTime UtcMaxValueInSeconds => UtcMaxValue.RoundToSeconds();

        public static DateTime UtcMinValueInSeconds => DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

        /// <summary>Drops the fraction of a second (keeps the kind).</summary>
        public static DateTime RoundToSeconds(this DateTime time)
            => new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);

        /// <summary>The start of the step the time is in (steps counted from the start of the time scale).</summary>
        public static DateTime Round(DateTime time, TimeSpan step)
        {
            if (step <= TimeSpan.Zero)
            {
                return time;
            }
            return new DateTime(time.Ticks - time.Ticks % step.Ticks, time.Kind);
        }

        public static DateTime SpecifyKind(DateTime time, DateTimeKind kind) => DateTime.SpecifyKind(time, kind);

        /// <summary>Reads an ISO 8601 time as UTC; null when the text is empty or not a time.</summary>
        public static DateTime? TryParseFromIso8601Format(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime time)
                ? DateTime.SpecifyKind(time, DateTimeKind.Utc)
                : null;
        }
    }

    public static partial class StringHelper
    {
        public static string FormatCurrentCulture(string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format ?? string.Empty, args);

        public static string FormatCurrentUICulture(string format, params object[] args) => string.Format(CultureInfo.CurrentUICulture, format ?? string.Empty, args);

        public static string FormatInvariantCulture(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format ?? string.Empty, args);

        /// <summary>Formats a value with the invariant culture (times in round-trip format).</summary>
        public static string ToString(object value)
        {
            return value switch
            {
                null => string.Empty,
                DateTime time => time.ToString("o", CultureInfo.InvariantCulture),
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString(),
            };
        }
    }
}
