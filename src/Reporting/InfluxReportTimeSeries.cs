/*
 * Builds a flat description of a time series for a report snapshot. The parameterless constructor
 * leaves every property unset for piecewise filling, while the other copies names, description,
 * quantity symbol and source from the series and optionally folds a display unit into Name and
 * Unit.
 */
using FendaVia.Em2s.Reporting.TimeSeries;
using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Influx.Reporting
{
    /// <summary>
    /// Represents the serialized time series metadata within the snapshot.
    /// </summary>
    public class InfluxReportTimeSeries : IReportTimeSeries
    {
        public InfluxReportTimeSeries()
        {
        }

        public InfluxReportTimeSeries(FendaVia.Em2s.TimeSeries.TimeSeriesBase timeSeries, FendaVia.Em2s.Unit displayUnit = null)
        {
            var timeSeriesFullName = timeSeries.GetInfluxFullName();

            // With a unit whose symbol is "m", full name "A.B" gives Name "A.B (m)" while Path
            // stays "A.B"; without a unit, Unit is empty and DisplayUnitId is null.
            Name = displayUnit != null ? timeSeriesFullName + " (" + displayUnit.Symbol + ")" : timeSeriesFullName;
            Unit = displayUnit != null ? displayUnit.Symbol : string.Empty;
            DisplayUnitId = displayUnit?.Id;
            Path = timeSeriesFullName;
            // Falls back to the plain name when the mnemonic is null or empty.
            Mnemonic = string.IsNullOrEmpty(timeSeries.Mnemonic) ? timeSeries.Name : timeSeries.Mnemonic;
            Description = timeSeries.Description;
            Quantity = timeSeries.Quantity != null ? timeSeries.Quantity.DisplayedSymbol : string.Empty;
            Source = (string)timeSeries.SourceDisplayName;
            // Reuses the resolved Mnemonic, so this must run after that assignment.
            Entity = new ReportTimeSeriesEntity(Mnemonic, timeSeries.Name, timeSeriesFullName, timeSeries.GetType().FullName);
        }

		public string Description
        {
            get;
            set;
        }

        public string Mnemonic
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public string Quantity
        {
            get;
            set;
        }

        public string Source
        {
            get;
            set;
        }

        public string Unit
        {
            get;
            set;
        }

        public Guid? DisplayUnitId
        {
            get;
            set;
        }

        public ReportTimeSeriesEntity Entity
        {
            get;
            set;
        }
    }
}
