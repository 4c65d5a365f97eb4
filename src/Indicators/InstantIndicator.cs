/*
 * Defines an indicator kind whose computation returns named double values for one entity. It wraps
 * a delegate that takes the entity as an untyped object plus a compute context, and GetDataAsync
 * simply invokes it. The generic Create overloads take a typed function, set the object type to T
 * and cast the entity to T on each call. The Type-based overloads take the delegate and entity
 * type as given. Each overload sets either Quantity directly or StandardQuantity, which
 * IndicatorManager.Register later resolves into Quantity.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Indicators;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

/// <summary>
/// The debugger shows the indicator as its name followed by its object type.
/// </summary>
[DebuggerDisplay("{Name} : {ObjectType}")]
public sealed class InstantIndicator : Indicator
{
    private readonly IndicatorInstantComputeContextDelegate indicatorMethod;

    private InstantIndicator(Type objectType, string identifier, LocalizableString title, IndicatorInstantComputeContextDelegate indicatorMethod)
        : base(objectType, identifier, title)
    {
        // A null computation delegate is rejected before it is stored.
        ValidationHelper.IsNotNull(indicatorMethod, null);
        this.indicatorMethod = indicatorMethod;
    }

    /// <summary>
    /// The delegate is left out of the output of both System.Text.Json and Newtonsoft.Json.
    /// </summary>
    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    public IndicatorInstantComputeContextDelegate IndicatorMethodIndicator => indicatorMethod;

    public static InstantIndicator Create<T>(string identifier, LocalizableString title, Quantity quantity, Func<T, IIndicatorComputeContext, Task<IEnumerable<DoubleNamedValue>>> method)
    {
        // The cast throws InvalidCastException for an entity that is not a T. The manager passes
        // only entities whose type T is assignable from, so the cast holds on that path.
        return new InstantIndicator(typeof(T), identifier, title, (o, context) => method((T)o, context)) { Quantity = quantity };
    }

    public static InstantIndicator Create<T>(string identifier, LocalizableString title, Func<T, IIndicatorComputeContext, Task<IEnumerable<DoubleNamedValue>>> method)
    {
        return new InstantIndicator(typeof(T), identifier, title, (o, context) => method((T)o, context));
    }

    public static InstantIndicator Create<T>(string identifier, LocalizableString name, StandardQuantities quantity, Func<T, IIndicatorComputeContext, Task<IEnumerable<DoubleNamedValue>>> method)
    {
        // Quantity stays unset here until Register resolves the standard quantity.
        return new InstantIndicator(typeof(T), identifier, name, (o, context) => method((T)o, context)) { StandardQuantity = quantity };
    }

    public static InstantIndicator Create(Type entityType, string identifier, LocalizableString name, StandardQuantities? standardQuantity, IndicatorInstantComputeContextDelegate method)
    {
        // A null standard quantity makes Register leave Quantity as it is.
        return new InstantIndicator(entityType, identifier, name, method) { StandardQuantity = standardQuantity };
    }

    public static InstantIndicator Create(Type entityType, string identifier, LocalizableString name, Quantity quantity, IndicatorInstantComputeContextDelegate method)
    {
        return new InstantIndicator(entityType, identifier, name, method) { Quantity = quantity };
    }

    public Task<IEnumerable<DoubleNamedValue>> GetDataAsync(object instance, IIndicatorComputeContext context)
    {
        // The instance is not checked here. Whether a failure surfaces as an exception from this
        // call or as a faulted task depends on how the delegate is written.
        return this.indicatorMethod.Invoke(instance, context);
    }
}
