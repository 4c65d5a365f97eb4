using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Runtime;

namespace FendaVia.Influx.EquipmentConstraint;

/// <summary>
/// Equipment constraint extender extensions.
/// </summary>
[ExcludeFromCodeCoverage]
public static class EquipmentConstraintExtenderExtensions
{
    /// <summary>
    /// Register an equipment constraint extender.
    /// </summary>
    /// <param name="context">Runtime initialization context.</param>
    /// <typeparam name="T">Type of the equipment constraint extender</typeparam>
    /// <returns>The same runtime initialization context.</returns>
    public static RuntimeInitializationContext RegisterEquipmentConstraintExtender<T>(this RuntimeInitializationContext context)
        where T : EquipmentConstraintExtender
    {
        // Transient registration under the base type: every call adds another extender, resolving
        // all of them yields one fresh instance of each, and registering the same type twice
        // yields it twice.
        context.Services.AddTransient<EquipmentConstraintExtender, T>();
        // Returned so registrations can be chained.
        return context;
    }
}
