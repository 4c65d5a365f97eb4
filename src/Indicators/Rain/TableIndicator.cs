/*
 * Wraps a delegate that builds TableValues for an entity object, following the same pattern as the
 * scalar indicator but producing a table instead of a series. The constructor is private and
 * rejects a null delegate. The three generic Create overloads cast the untyped object to T when
 * the delegate runs and optionally set Quantity or StandardQuantity. GetDataAsync forwards to the
 * stored delegate.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using FendaVia.Em2s;
using FendaVia.Influx.Client;

namespace FendaVia.Influx.Indicators
{
    [DebuggerDisplay("{Name} : {ObjectType}")]
    public sealed class TableIndicator : Indicator
    {
        private readonly IndicatorTableComputeContextDelegate indicatorMethod;

        /// <summary>
        /// The constructor is only reachable through Create, which guarantees the delegate wraps a
        /// typed function.
        /// </summary>
        private TableIndicator(Type objectType, string identifier, LocalizableString title, IndicatorTableComputeContextDelegate indicatorMethod)
            : base(objectType, identifier, title)
        {
            ValidationHelper.IsNotNull(indicatorMethod);
            this.indicatorMethod = indicatorMethod;
        }

        public IndicatorTableComputeContextDelegate IndicatorMethodIndicator
        {
            get { return indicatorMethod; }
        }

        /// <summary>
        /// Create a simple indicator
        /// </summary>
        public static TableIndicator Create<T>(
            string identifier, LocalizableString title, Quantity quantity, Func<T, IIndicatorComputeContext, Task<TableValues>> method)
        {
            // An instance that is not a T makes the wrapped call throw InvalidCastException when
            // GetDataAsync runs, not here.
            return new TableIndicator(
                typeof(T),
                identifier,
                title,
                ( o, context ) => method.Invoke( ( T )o, context ) )
            {
                Quantity = quantity
            };
        }

        /// <summary>
        /// Create a simple indicator
        /// </summary>
        public static TableIndicator Create<T>(
            string identifier, LocalizableString title, Func<T, IIndicatorComputeContext, Task<TableValues>> method)
        {
            return new TableIndicator(
                typeof(T),
                identifier,
                title,
                ( o, context ) => method.Invoke( ( T )o, context ) );
        }

        /// <summary>
        /// Create a simple indicator
        /// </summary>
        public static TableIndicator Create<T>(
            string identifier, LocalizableString name, StandardQuantities quantity, Func<T, IIndicatorComputeContext, Task<TableValues>> method)
        {
            // The parameter named name is passed as the indicator's title.
            return new TableIndicator(
                typeof(T),
                identifier,
                name,
                ( o, context ) => method.Invoke( ( T )o, context ) )
            {
                StandardQuantity = quantity
            };
        }

        /// <summary>
        /// Returns the delegate's task as is, so errors from the table computation appear when the
        /// caller awaits.
        /// </summary>
        public Task<TableValues> GetDataAsync(object instance, IIndicatorComputeContext context)
        {
            return indicatorMethod.Invoke(instance, context);
        }
    }
}
