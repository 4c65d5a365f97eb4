/*
 * Shortcuts that open groups on a FormMetadataBuilder. Each passes a group name from
 * EntitiesResources, true, and a fixed number (50, 60 or 80), then returns the same builder so
 * calls can be chained.
 */
using FendaVia.Influx.Entities;

namespace Lordetro.Em2s.Configuration.Services;

public static class FormMetadataBuilderExtensions
{
    public static FormMetadataBuilder<T> BeginModeledGroup<T>(this FormMetadataBuilder<T> builder) where T : class
    {
        builder.BeginGroup(EntitiesResources.DataEditModeledTimeSeriesGroupName, true, 50);
        return builder;
    }

    public static FormMetadataBuilder<T> BeginComputedSeriesGroup<T>(this FormMetadataBuilder<T> builder) where T : class
    {
        builder.BeginGroup(EntitiesResources.DataEditComputedTimeSeriesGroupName, true, 60);
        return builder;
    }

    public static FormMetadataBuilder<T> BeginFaultSectionGroup<T>(this FormMetadataBuilder<T> builder) where T : class
    {
        builder.BeginGroup(EntitiesResources.DataEditConsignmentAndDefaultGroupName, true, 80);
        return builder;
    }
}
