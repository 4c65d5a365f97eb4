// Stand-in for the Em2s platform's argument checks: the forms called as plain static methods (through
// "using static FendaVia.Em2s.ValidationHelper", where extension methods are not seen) and the checks on
// strings, durations and intervals. Completes the entity model's ValidationHelper.
using System.Runtime.CompilerServices;

namespace FendaVia.Em2s
{
    public static partial class ValidationHelper
    {
        /// <summary>Requires a value (plain static form); returns it, so a field can be checked and set at once.</summary>
        public static T IsNotNull<T>(T value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (value is null)
            {
                throw new ArgumentNullException(parameterName);
            }
            return value;
        }

        /// <summary>Requires a text that is not empty nor blank (plain static form).</summary>
        public static T IsNotNullOrWhiteSpace<T>(T value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
            where T : IEnumerable<char>
        {
            if (value is null || string.IsNullOrWhiteSpace(value as string ?? new string(value.ToArray())))
            {
                throw new ArgumentException("The value must not be empty.", parameterName);
            }
            return value;
        }

        /// <summary>Requires a valid identifier: a non-empty Guid, a positive number; null is not one (plain static form).</summary>
        public static void IsValidId<T>(T id, [CallerArgumentExpression(nameof(id))] string parameterName = null)
        {
            bool valid = id switch
            {
                null => false,
                Guid guid => guid != Guid.Empty,
                int number => number > 0,
                long number => number > 0,
                short number => number > 0,
                _ => !EqualityComparer<T>.Default.Equals(id, default),
            };
            if (!valid)
            {
                throw new ArgumentException("The identifier is not valid.", parameterName);
            }
        }

        /// <summary>Requires the condition; throws a <typeparamref name="TException"/> carrying the message otherwise.</summary>
        public static void IsTrue<TException>(bool condition, string message)
            where TException : Exception
        {
            if (!condition)
            {
                throw (Exception)Activator.CreateInstance(typeof(TException), message);
            }
        }
    }

    /// <summary>Argument checks on strings, durations and intervals.</summary>
    public static partial class ValidationExtensions
    {
        /// <summary>Requires a text that is not null nor empty.</summary>
        public static void IsNotEmpty(this string value, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("The value must not be empty.", parameterName);
            }
        }

        /// <summary>Requires a text that is a Guid other than the empty one.</summary>
        public static void IsValidGuid(this string value, string parameterName = null)
        {
            if (!Guid.TryParse(value, out Guid guid) || guid == Guid.Empty)
            {
                throw new ArgumentException("'" + value + "' is not a valid identifier.", parameterName);
            }
        }

        /// <summary>Requires a value different from <paramref name="zero"/>.</summary>
        public static void IsNotZero<T>(this T value, T zero, [CallerArgumentExpression(nameof(value))] string parameterName = null)
        {
            if (EqualityComparer<T>.Default.Equals(value, zero))
            {
                throw new ArgumentOutOfRangeException(parameterName, value, "The value must not be zero.");
            }
        }

        /// <summary>Requires an end time that is not before the start time.</summary>
        public static void IsValidInterval(this DateTime endTime, DateTime startTime, [CallerArgumentExpression(nameof(endTime))] string parameterName = null)
        {
            if (endTime < startTime)
            {
                throw new ArgumentOutOfRangeException(parameterName, endTime, "The end time must not be before the start time " + startTime.ToString("o") + ".");
            }
        }
    }
}
