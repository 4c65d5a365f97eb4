using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Base of the isohyet computations: at each period of <see cref="TimeSpan"/>, the values of the inputs' time series
    /// over the period are aggregated (<see cref="AggregateType"/>), scaled by <see cref="DataScale"/>, and interpolated
    /// on the cells of the computed spatial time series' grid.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class IsohyetInterpolationBase : PeriodicComputeMethodBase<SpatialField>
    {
        protected IsohyetInterpolationBase()
        {
            Inputs = new Collection<IsohyetInputBase>();
            AggregateType = AggregateType.Sum;
            TimeSpan = TimeSpan.FromHours(1);
            DataScale = 1.0;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Inputs))]
        public Collection<IsohyetInputBase> Inputs { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.AggregateType))]
        public AggregateType AggregateType { get; set; }

        /// <summary>Gets or sets the period of the computation, over which the inputs are aggregated.</summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.TimeSpan))]
        public TimeSpan TimeSpan { get; set; }

        /// <summary>Gets or sets the factor the aggregated input values are multiplied by.</summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.DataScale))]
        public double DataScale { get; set; }

        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            configuration.SetupPeriod(TimeSpan);
            var inputs = GetInputTimeSeries().Cast<TimeSeriesBase>().ToList();
            if (inputs.Count > 0)
            {
                configuration.SetupInputWindow(inputs);
            }
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            dependencies.RegisterInputs(GetInputTimeSeries().Cast<TimeSeriesBase>());
        }

        protected override void OnValidate(ICollection<ObjectValidationError> errors)
        {
            base.OnValidate(errors);
            if (Inputs == null || Inputs.Count == 0)
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, TimeSeriesResourcesUI.InputsAreRequired));
            }

            if (DataScale <= 0)
            {
                errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture(TimeSeriesResourcesUI.DataScaleError, TimeSeriesResourcesUI.DataScale)));
            }
        }

        /// <summary>
        /// Gets, for each input with a position and valid samples in the computed period, its aggregated and scaled value
        /// (as the altitude of its position).
        /// </summary>
        protected List<Location3D> GetPoint3DValuesFromDataSamples(TimeSeriesInputsDataSamples inputDataSamples, DateTime time)
        {
            var points = new List<Location3D>();
            foreach (var input in Inputs ?? new Collection<IsohyetInputBase>())
            {
                var location = input?.GetLocation();
                var timeSeries = input?.GetTimeSeries();
                if (location == null || timeSeries == null)
                {
                    continue;
                }

                var values = inputDataSamples.Get(timeSeries)
                    .Where(s => s != null && !s.IsMissing && s.IsValid && s.Time >= time && s.Time < time + TimeSpan)
                    .OrderBy(s => s.Time)
                    .Select(s => s.Value)
                    .ToList();
                if (values.Count == 0)
                {
                    continue;
                }

                points.Add(new Location3D(location.Latitude, location.Longitude, Aggregate(values) * DataScale));
            }

            return points;
        }

        /// <summary>
        /// Interpolates with <paramref name="interpoler"/> over the bounding box of the cells of the computed spatial time
        /// series' grid (cut into its columns and rows); each cell, walked with its own column and row, takes the value
        /// interpolated where its center lies.
        /// </summary>
        protected DataSample<SpatialField> ComputeInterpolation(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, ISpatialInterpolerFunction interpoler)
        {
            var grid = (TimeSeries as SpatialTimeSeries)?.SpatialGrid;
            if (grid == null || grid.Rows <= 0 || grid.Columns <= 0)
            {
                return DataSample<SpatialField>.CreateMissing(time);
            }

            var cells = GetCells(grid);
            var vertices = cells.SelectMany(c => c.Vertices).Where(v => v != null).ToList();
            if (vertices.Count == 0)
            {
                return DataSample<SpatialField>.CreateMissing(time);
            }

            double west = vertices.Min(v => v.Longitude);
            double south = vertices.Min(v => v.Latitude);
            double east = vertices.Max(v => v.Longitude);
            double north = vertices.Max(v => v.Latitude);
            var values = interpoler.GetInterpolatedGrid(grid.Columns, grid.Rows, west, south, east, north);

            var field = new SpatialField(grid.Columns, grid.Rows);
            foreach (var cell in cells)
            {
                var center = cell.Center;
                double value = values[GetIndex(center.Longitude, west, east, grid.Columns), GetIndex(center.Latitude, south, north, grid.Rows)];
                field[cell.Column, cell.Row] = double.IsFinite(value) ? value : null;
            }

            return new DataSample<SpatialField>(time, field);
        }

        // The module's grids give their cells; the platform's grids give each cell by row and column.
        private static List<SpatialCell> GetCells(SpatialGrid grid)
        {
            if (grid is SpatialGridInflux influxGrid)
            {
                return influxGrid.Cells.ToList();
            }

            var cells = new List<SpatialCell>();
            for (int row = 0; row < grid.Rows; row++)
            {
                for (int column = 0; column < grid.Columns; column++)
                {
                    var cell = grid.GetCell(row, column);
                    cells.Add(new SpatialCell(row, column, cell.TopLeft, cell.TopRight, cell.BottomRight, cell.BottomLeft));
                }
            }

            return cells;
        }

        // Index, among count equal parts of [min, max], of the part holding position.
        private static int GetIndex(double position, double min, double max, int count)
        {
            return max > min ? Math.Clamp((int)Math.Floor((position - min) / (max - min) * count), 0, count - 1) : 0;
        }

        private IEnumerable<ScalarTimeSeries> GetInputTimeSeries()
        {
            return (Inputs ?? new Collection<IsohyetInputBase>()).Select(i => i?.GetTimeSeries()).Where(t => t != null).Distinct();
        }

        private double Aggregate(List<double> values)
        {
            switch (AggregateType)
            {
                case AggregateType.Average: return values.Average();
                case AggregateType.Minimum: return values.Min();
                case AggregateType.Maximum: return values.Max();
                case AggregateType.Last: return values[values.Count - 1];
                default: return values.Sum();
            }
        }
    }
}
