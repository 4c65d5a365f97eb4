/*
 * Finds the scalar time series attached to an entity under a tag during auto-configuration,
 * attaching it first if needed. GetOrCreateAttachedSeries first asks the context to attach a new
 * tagged series. When that attempt reports failure, it falls back to GetAttachedSeries, which
 * searches the context's attached-series mappings by owner entity and tag.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Linq;

namespace FendaVia.Influx.Configuration
{
    public static class AutoConfiguratorExtensions
    {
        public static ScalarTimeSeries GetOrCreateAttachedSeries(this IAutoConfigurationVersionContext context, InfluxEntity entity, string tagName, string name)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(entity);
            ValidationHelper.IsNotNull(tagName);
            ValidationHelper.IsNotNull(name);
            ScalarTimeSeries attachedTimeSeries = null;
            if (context.TryAttachScalarTimeSeries(entity, AttachedEntityTag.Create(tagName, LocalizableString.FromString(name)), out attachedTimeSeries))
                return attachedTimeSeries;

            return GetAttachedSeries(context, entity, tagName);
        }

        public static ScalarTimeSeries GetAttachedSeries(IAutoConfigurationVersionContext context, InfluxEntity entity, string tagName)
        {
            ValidationHelper.IsNotNull(context);
            ValidationHelper.IsNotNull(entity);
            ValidationHelper.IsNotNull(tagName);
            return context.Entities.OfType<AttachedScalarTimeSeriesMapping>()
                .Where(attached => attached.OwnerEntity == (EntityBase)entity)
                .Where(mapping => mapping.Tag == tagName).SingleOrDefault()?.TimeSeries;
        }
    }
}
