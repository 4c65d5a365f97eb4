/*
 * Wraps a delegate that computes a time series of double samples for an entity object, so callers
 * can request data without knowing the entity's type. The constructor is private, so instances
 * come only from the Create overloads. Each overload sets a StandardQuantity, a Quantity or
 * neither. The generic overloads adapt a strongly typed function to the untyped delegate by
 * casting the object to T when it runs. GetDataAsync invokes the stored delegate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Name and ObjectType come from the base Indicator and label the object in the debugger.
    /// </summary>
    [DebuggerDisplay("{Name} : {ObjectType}")]
    public sealed class ScalarIndicator : Indicator
    {
        private readonly IndicatorPeriodicComputeContextDelegate indicatorMethod;

        /// <summary>
        /// A null delegate is rejected here, so GetDataAsync can invoke it without a check.
        /// </summary>
        private ScalarIndicator(Type objectType, string identifier, LocalizableString title, IndicatorPeriodicComputeContextDelegate indicatorMethod)
            : base(objectType, identifier, title)
        {
            ValidationHelper.IsNotNull(indicatorMethod);
            this.indicatorMethod = indicatorMethod;
        }

        public IndicatorPeriodicComputeContextDelegate IndicatorMethodIndicator
        {
            get { return indicatorMethod; }
        }

        /// <summary>
        /// Create a simple indicator
        /// </summary>
        public static ScalarIndicator Create(
            Type entityType, string identifier, LocalizableString title, StandardQuantities? standardQuantity, IndicatorPeriodicComputeContextDelegate method)
        {
            // The non-generic overloads take the entity Type and an already untyped delegate, so
            // no cast wrapper is added.
            return new ScalarIndicator( entityType, identifier, title, method)
            {
                StandardQuantity = standardQuantity
            };
        }

        /// <summary>
        /// Create a simple indicator
        /// </summary>
        public static ScalarIndicator Create(
            Type entityType, string identifier, LocalizableString title, Quantity quantity, IndicatorPeriodicComputeContextDelegate method)
        {
            return new ScalarIndicator( entityType, identifier, title, method)
            {
                Quantity = quantity
            };
        }

        /// <summary>
        /// Create a simple indicator
        /// </summary>
        public static ScalarIndicator Create<T>(
            string identifier, LocalizableString title, Quantity quantity, Func<T, IIndicatorComputeContext, Task<IEnumerable<DataSample<double>>>> method)
        {
            // The cast to T runs on each call, not at creation. Passing an instance of another
            // type to GetDataAsync throws InvalidCastException at that point.
            return new ScalarIndicator(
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
        public static ScalarIndicator Create<T>(
            string identifier, LocalizableString title, Func<T, IIndicatorComputeContext, Task<IEnumerable<DataSample<double>>>> method)
        {
            // No quantity is set, so the base default is kept.
            return new ScalarIndicator(
                typeof(T),
                identifier,
                title,
                ( o, context ) => method.Invoke( ( T )o, context ) );
        }

        /// <summary>
        /// Create a simple indicator
        /// </summary>
        public static ScalarIndicator Create<T>(
            string identifier, LocalizableString title, StandardQuantities quantity, Func<T, IIndicatorComputeContext, Task<IEnumerable<DataSample<double>>>> method)
        {
            return new ScalarIndicator(
                typeof(T),
                identifier,
                title,
                ( o, context ) => method.Invoke( ( T )o, context ) )
            {
                StandardQuantity = quantity
            };
        }

        /// <summary>
        /// Returns the delegate's task directly without awaiting it, so exceptions surface when the
        /// caller awaits.
        /// </summary>
        public Task<IEnumerable<DataSample<double>>> GetDataAsync(object instance, IIndicatorComputeContext context)
        {
            return indicatorMethod.Invoke(instance, context);
        }
    }
}
