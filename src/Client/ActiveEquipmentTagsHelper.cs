/*
 * Tags active equipment that is out of order: for each ActiveEquipment in the context, it reads
 * the out-of-order series at the context's query and snapshot times and tags the element when the
 * sample says so.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Tags;

namespace FendaVia.Influx.Client;

public static class ActiveEquipmentTagsHelper
{
    // Constants

    private const string HasActiveOutOfOrderTag = "HasActiveOutOfOrder";

    // Methods

    public static void AppendOutOfOrderTag(TagContext context)
    {
        foreach (var element in context.Entities.OfType<ActiveEquipment>())
        {
            if (element?.OutOfOrderTimeSeries != null)
            {
                var outOfOrderDataSample = element.OutOfOrderTimeSeries.GetValidDataSample(context.TimeContext.QueryTime, context.TimeContext.SnapshotTime);
                // Only a valid, non-missing sample equal to exactly 1 adds the tag; a null or
                // missing sample, 0 or any other value leaves the element untagged.
                if (outOfOrderDataSample != null && outOfOrderDataSample.IsValidAndNotMissing() && outOfOrderDataSample.Value == 1)
                {
                    context.AddTag(element, HasActiveOutOfOrderTag);
                }
            }
        }
    }
}
