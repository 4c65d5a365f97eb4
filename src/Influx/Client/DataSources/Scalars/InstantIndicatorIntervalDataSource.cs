/*
 * Serves instant indicator values as a series of data samples over a time range. The entity is the
 * fixed IndicatorEntityId when set, otherwise the query's node entity. Values are requested from
 * the indicator manager for the query's start, end and snapshot times. Each value becomes a client
 * sample whose quantity comes from the quantity service and whose validity depends on whether it
 * has a value and is valid. The result also carries series information built from the instant
 * indicator definition for the entity's runtime type.
 */
using FendaVia.Em2s;

using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FendaVia.Influx.Client
{
    public class InstantIndicatorIntervalDataSource : ScalarDataSource
    {
        public InstantIndicatorIntervalDataSource() { }
        public InstantIndicatorIntervalDataSource(InstantIndicator indicator)
        {
            this.IndicatorIdentifier = indicator.Name;
        }

        public InstantIndicatorIntervalDataSource(InstantIndicator indicator, Guid entityId)
        {
            this.IndicatorIdentifier = indicator.Name;
            this.IndicatorEntityId = entityId;
        }

        public string IndicatorIdentifier { get; set; }

        public Guid? IndicatorEntityId { get; set; }

        public override Task<ClientDoubleDataSampleResult> GetDataAsync(IInfluxDataSourceContext context, WebInstantDataQuery query)
        {
            throw new NotImplementedException("Get data with WebInstantQuery from ScalarTimeSeriesInstantQuery not yet implemented");

        }

        public override async Task<ClientDoubleDataSampleResult> GetDataAsync(IInfluxDataSourceContext context, WebDataSamplesQuery query)
        {
            IIndicatorManager indicatorManager = context.GetService<IIndicatorManager>();

            IQuantityService quantityService = context.GetService<IQuantityService>();

            // A set IndicatorEntityId takes precedence; the query's entity id is read only when it
            // is null, and it must then have a value.
            Guid entityId = IndicatorEntityId == null ? query.EntityId.Value : IndicatorEntityId.Value;

            var nValues = await indicatorManager.GetInstantIndicatorDataAsync(this.IndicatorIdentifier, entityId, query.StartTime, query.EndTime, query.TimeContext.SnapshotTime)
                .ConfigureAwait(false);

            var values = new List<ClientDoubleDataSample>();
            // If the manager returns null, the result has an empty sample list.
            if (nValues != null)
            {
                values = nValues.SelectNonNull(item => ConvertToClientDataSample(item, quantityService)).ToList();
            }

            // The entity is loaded so the indicator definition can be chosen by its runtime type.
            var entity = context.EntityStore.GetEntity(entityId);



            return new ClientDoubleDataSampleResult(new ClientTimeSeriesInformation(indicatorManager.GetInstantIndicator(entity.GetType(), this.IndicatorIdentifier), entity), values);
        }

        private static ClientDoubleDataSample ConvertToClientDataSample(DoubleNamedValue item, IQuantityService quantityService)
        {
            // The quantity stays null when the value has no standard quantity.
            Quantity quantity = item.StandardQuantity == null ? null : quantityService.GetQuantity(item.StandardQuantity.Value);

            ClientDataSampleValidity validity = ClientDataSampleValidity.Valid;

            // A null value is Missing, a non-null value that is not valid is reported as
            // SuspectRangeAboveLimit, and anything else is Valid.
            if (item.Value != null)
            {
                validity = item.IsValid ? ClientDataSampleValidity.Valid : ClientDataSampleValidity.SuspectRangeAboveLimit;
            }
            else
            {
                validity = ClientDataSampleValidity.Missing;
            }
            var fValue = ClientFormattedDoubleValue.Create(item.Value, quantity);

            // Each sample is a point at the item's time with zero duration.
            return new ClientDoubleDataSample(item.Time, TimeSpan.Zero, fValue, validity, DateTimeHelper.UtcNowInSeconds);
        }
    }
}
