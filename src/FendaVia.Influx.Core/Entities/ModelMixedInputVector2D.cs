/*
 * Configures a two-dimensional vector model input fed by a list of time series, each either a
 * scalar Vector2D series or a spatial grid series. It supplies the vector-specific hooks of
 * ModelMixedInput: equality checks, turning a scalar sample into a grid, linear interpolation in
 * time, Sum/Avg/Min/Max aggregation and filling empty grid cells. InputCollection and
 * ReplaceGridNullValuesByDefault hand the persisted Inputs list and flag to the base class.
 * ValidateVersionContext reports inputs whose series is missing or of another type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "ModelMixedInputVector2D")]
	public class ModelMixedInputVector2D : ModelMixedInput<Vector2D, SpatialVector2DField>, IContextualValidatableObject, IVersionContextValidatableObject
	{
		/// <summary>
		/// DataContractSerializer does not run this constructor, so these defaults (empty Inputs, a
		/// new Vector2D default, no null replacement) apply only to instances created in code.
		/// </summary>
		public ModelMixedInputVector2D()
		{
			this.Inputs = new Collection<ModelMixedInputTimeSeries>();
			this.DefaultValue = new Vector2D();
			this.ReplaceGridNullValuesByDefaultValue = false;
		}

		/// <summary>
		/// True when at least one input's series is a TimeSeriesBase&lt;Vector2D&gt;; OfType drops
		/// inputs whose series is null, so an empty list gives false. UseSpatialTimeSeries checks
		/// for the grid type in the same way.
		/// </summary>
		public bool UseScalarTimeSeries
		{
			get
			{
				return this.Inputs.Select(i => i.TimeSeries).OfType<TimeSeriesBase<Vector2D>>().Count() > 0;
			}
		}

		public bool UseSpatialTimeSeries
		{
			get
			{
				return this.Inputs.Select(i => i.TimeSeries).OfType<TimeSeriesBase<SpatialVector2DField>>().Count() > 0;
			}
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "Inputs")]
		public Collection<ModelMixedInputTimeSeries> Inputs
		{
			get;
			set;
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "ReplaceGridNullValuesByDefaultValue")]
		public bool ReplaceGridNullValuesByDefaultValue
		{
			get;
			set;
		}

		protected override IEnumerable<ModelMixedInputTimeSeries> InputCollection
		{
			get
			{
				return this.Inputs;
			}
		}

		protected override bool ReplaceGridNullValuesByDefault
		{
			get
			{
				return this.ReplaceGridNullValuesByDefaultValue;
			}
		}

		/// <summary>
		/// Yields at most one error per input, in list order: one for a missing series, or one for
		/// a series that is neither Vector2DTimeSeries nor SpatialVector2DTimeSeries; an empty
		/// Inputs list yields nothing.
		/// </summary>
		public IEnumerable<ObjectValidationError> ValidateVersionContext(ReadOnlyCollection<IEntityBase> entities)
		{
			foreach (ModelMixedInputTimeSeries item in this.Inputs)
			{
				if (item.TimeSeries == null)
					yield return new ObjectValidationError(ObjectValidationErrorType.InvalidConfigurationInformationError, EntitiesResources.TimeSeriesIsRequiredForTheInput);
				else if ((!(item.TimeSeries is Vector2DTimeSeries)) && (!(item.TimeSeries is SpatialVector2DTimeSeries)))
					yield return new ObjectValidationError(ObjectValidationErrorType.InvalidConfigurationInformationError, StringHelper.FormatCurrentCulture(EntitiesResources.WrongInputType, item.TimeSeries.Name));
			}

			yield break;
		}

		protected override bool ValuesAreEqual(Vector2D value1, Vector2D value2)
		{
			return (value1 == value2);
		}

		/// <summary>
		/// Grids differ if any of their three sizes differ; otherwise only cells filled in both
		/// grids are compared, on X and Y.
		/// </summary>
		protected override bool ValuesAreEqual(SpatialVector2DField value1, SpatialVector2DField value2)
		{
			if ((value1.XLength != value2.XLength) || (value1.YLength != value2.YLength) || (value1.ZLength != value2.ZLength))
				return false;
			for (int c = 0; c < value1.XLength; c++)
			{
				for (int r = 0; r < value1.YLength; r++)
				{
					for (int l = 0; l < value1.ZLength; l++)
					{
						// A cell that is null in either grid is skipped, so a null cell compared
						// against (1, 2) still counts as equal.
						if (((value1[c, r, l] != null) && (value2[c, r, l] != null)) && ((value1[c, r, l].X != value2[c, r, l].X) || (value1[c, r, l].Y != value2[c, r, l].Y)))
							return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Builds a Columns by Rows field and writes a fresh Vector2D copy of the scalar's X and Y
		/// into each cell listed in grid.Cells; positions absent from grid.Cells keep whatever the
		/// new field holds. The result keeps the scalar sample's time.
		/// </summary>
		protected override DataSample<SpatialVector2DField> ConvertScalarToSpatial(DataSample<Vector2D> scalarDataSample, SpatialGridInflux grid)
		{
			var spatialFieldVector2D = new SpatialVector2DField(grid.Columns, grid.Rows);

			foreach (var cell in grid.Cells)
				spatialFieldVector2D[cell.Column, cell.Row] = new Vector2D(scalarDataSample.Value.X, scalarDataSample.Value.Y);

			return InfluxDataSampleHelper.CreateRaw<SpatialVector2DField>(scalarDataSample.Time, spatialFieldVector2D, true);
		}

		/// <summary>
		/// Interpolates X and Y separately along the straight line through the two samples, so a
		/// time outside their range extrapolates.
		/// </summary>
		protected override DataSample<Vector2D> LinearInterpolationScalarData(DateTime time, DataSample<Vector2D> previousDataSample, DataSample<Vector2D> nextDataSample)
		{
			double dt12 = (nextDataSample.Time - previousDataSample.Time).TotalSeconds;
			double dt1 = (time - previousDataSample.Time).TotalSeconds;
			// Example: previous X = 2 at 0 s and next X = 6 at 10 s, with time at 5 s, gives (6 -
			// 2) / 10 * 5 + 2 = 4. If both samples share a time, dt12 is 0 and the double division
			// gives non-finite components instead of throwing.
			double x = (nextDataSample.Value.X - previousDataSample.Value.X) / dt12 * dt1 + previousDataSample.Value.X;
			double y = (nextDataSample.Value.Y - previousDataSample.Value.Y) / dt12 * dt1 + previousDataSample.Value.Y;

			return InfluxDataSampleHelper.CreateRaw(time, new Vector2D(x, y), true);
		}

		protected override DataSample<SpatialVector2DField> LinearInterpolationSpatialData(DateTime time, DataSample<SpatialVector2DField> previousDataSample, DataSample<SpatialVector2DField> nextDataSample)
		{
			double dt12 = (nextDataSample.Time - previousDataSample.Time).TotalSeconds;
			double dt1 = (time - previousDataSample.Time).TotalSeconds;
			// The output takes its size from the previous sample, so the next sample must be at
			// least as large; cells are read and written through the two-index [c, r] accessor.
			var interpolatedSpatialFieldVector = new SpatialVector2DField(previousDataSample.Value.XLength, previousDataSample.Value.YLength);

			for (int c = 0; c < interpolatedSpatialFieldVector.XLength; c++)
			{
				for (int r = 0; r < interpolatedSpatialFieldVector.YLength; r++)
				{
					// A cell that is null in either sample is left unset in the result rather than
					// interpolated.
					if ((previousDataSample.Value[c, r] != null) && (nextDataSample.Value[c, r] != null))
					{
						double x = (nextDataSample.Value[c, r].X - previousDataSample.Value[c, r].X) / dt12 * dt1 + previousDataSample.Value[c, r].X;
						double y = (nextDataSample.Value[c, r].Y - previousDataSample.Value[c, r].Y) / dt12 * dt1 + previousDataSample.Value[c, r].Y;
						interpolatedSpatialFieldVector[c, r] = new Vector2D(x, y);
					}
				}
			}

			return InfluxDataSampleHelper.CreateRaw<SpatialVector2DField>(time, interpolatedSpatialFieldVector, true);
		}

		/// <summary>
		/// Combines the samples' vectors with the Sum, Average, Min or Max extension for Vector2D
		/// sequences and stamps the result with the given time; any other aggregation value throws
		/// NotSupportedException.
		/// </summary>
		protected override DataSample<Vector2D> AggregateScalarDataSamples(DateTime time, ModelInputAggregation aggregationFunction, IEnumerable<DataSample<Vector2D>> dataSamples)
		{
			Vector2D result = null;

			switch (aggregationFunction)
			{
				case ModelInputAggregation.Sum:
					result = dataSamples.Select(d => d.Value).Sum();
					break;
				case ModelInputAggregation.Avg:
					result = dataSamples.Select(d => d.Value).Average();
					break;
				case ModelInputAggregation.Min:
					result = dataSamples.Select(d => d.Value).Min();
					break;
				case ModelInputAggregation.Max:
					result = dataSamples.Select(d => d.Value).Max();
					break;
				default:
					throw new NotSupportedException();
			}

			// When the aggregate comes back null, no sample is built and the caller receives null.
			if (result != null)
				return InfluxDataSampleHelper.CreateRaw(time, result, true);

			return null;
		}

		/// <summary>
		/// Same dispatch as the scalar version, applied to whole grid fields.
		/// </summary>
		protected override DataSample<SpatialVector2DField> AggregateSpatialDataSamples(DateTime time, ModelInputAggregation aggregationFunction, IEnumerable<DataSample<SpatialVector2DField>> dataSamples)
		{
			SpatialVector2DField result = null;

			switch (aggregationFunction)
			{
				case ModelInputAggregation.Sum:
					result = dataSamples.Select(d => d.Value).Sum();
					break;
				case ModelInputAggregation.Avg:
					result = dataSamples.Select(d => d.Value).Average();
					break;
				case ModelInputAggregation.Min:
					result = dataSamples.Select(d => d.Value).Min();
					break;
				case ModelInputAggregation.Max:
					result = dataSamples.Select(d => d.Value).Max();
					break;
				default:
					throw new NotSupportedException();
			}

			if (result != null)
				return InfluxDataSampleHelper.CreateRaw(time, result, true);

			return null;
		}

		/// <summary>
		/// Changes the given field in place across every column, row and layer.
		/// </summary>
		protected override void ReplaceSpatialNullValuesByDefaultValue(SpatialVector2DField value)
		{
			for (int c = 0; c < value.XLength; c++)
			{
				for (int r = 0; r < value.YLength; r++)
				{
					for (int l = 0; l < value.ZLength; l++)
					{
						// Each empty cell receives the DefaultValue object itself, not a new
						// Vector2D per cell as ConvertScalarToSpatial creates.
						if (value[c, r, l] == null)
							value[c, r, l] = this.DefaultValue;
					}
				}
			}
		}
	}
}
