/*
 * Builds a flat summary of a time series, a rain ratio entity or an indicator for the client:
 * name, id, description, quantity id, lock date and runtime type name. Each constructor fills a
 * different subset of these. The indicator path leaves Description and LockDate unset, and leaves
 * Id empty when no entity is given.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.ECP;
    using FendaVia.Influx.Indicators;
    using System;

    public class ClientTimeSeriesInformation
    {
        public ClientTimeSeriesInformation(TimeSeriesBase serie)
        {
            this.Name = serie.Name;
            this.Id = serie.Id;
            this.Description = serie.Description;
            // This is the short runtime class name of the series, such as ScalarTimeSeries, not
            // its declared type.
            this.TimeSeriesType = serie.GetType().Name;
            this.LockDate = serie.LockTime;

            // Only scalar series that have a quantity get a QuantityId; for every other series it
            // stays null.
            if (serie is ScalarTimeSeries scalarTimeSeries && scalarTimeSeries.Quantity != null)
            {
                this.QuantityId = scalarTimeSeries.Quantity.Id;
            }
        }

        /// <summary>
        /// Chains to the series constructor and then overwrites Name and Id, so the entity rather
        /// than its rainfall series identifies the result. Description, lock date and quantity
        /// still come from the series.
        /// </summary>
        public ClientTimeSeriesInformation(RainRatioEntity entity) : this(entity.RainfallSeries)
        {
            this.Name = entity.Name;
            this.Id = entity.Id;
        }

        public ClientTimeSeriesInformation(Indicator indicator, EntityBase entity)
        {
            this.Name = indicator.LocalizableTitle.Value;
            this.TimeSeriesType = indicator.GetType().Name;
            if(indicator.Quantity != null)
            {
                this.QuantityId = indicator.Quantity.Id;
            }

            // Without an entity, Id stays Guid.Empty.
            if (entity != null)
            {
                this.Id = entity.Id;
            }
        }

        public string Name { get; set; }

        public Guid Id { get; set; }
        public string Description { get; set; }
        
        public Guid? QuantityId { get; set; }

        public DateTime? LockDate { get; set; }

        public string TimeSeriesType { get; private set; }
    }
}
