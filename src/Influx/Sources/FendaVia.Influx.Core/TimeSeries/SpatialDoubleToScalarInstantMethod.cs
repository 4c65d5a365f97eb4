/*
 * Reduces a spatial double time series to one scalar value per time step. Compute takes the input
 * field at that time and applies the optional spatial filter, then the optional scalar filter. It
 * then optionally restricts the field to one Z level and reduces the remaining non-null cell
 * values with the statistic chosen by MethodType. A missing input or an empty value set yields a
 * missing sample; otherwise the result carries the input's validity and a quality computed from
 * that input.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.TimeSeries
{
   [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
   [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialDoubleToScalarInstantMethodName")]
   public class SpatialDoubleToScalarInstantMethod : InstantComputeMethodBase<double>
   {
      /// <summary>
      /// Defaults: the average over all Z levels, with an empty input reference.
      /// </summary>
      public SpatialDoubleToScalarInstantMethod()
      {
         FilterOnZIndex = false;
         ZIndexLevel = 0;
         MethodType = SpatialDoubleToScalarDoubleComputeType.Average;
         InputTimeSeriesReference = new EntityReference<SpatialTimeSeries>();
      }

      [DataMember]
      [ConfigurationPersistable]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "MethodType")]
      public SpatialDoubleToScalarDoubleComputeType MethodType { get; set; }

      [DataMember]
      [ConfigurationPersistable]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialFilter")]
      public SpatialDoubleToScalarInstantFilter Filter { get; set; }

      [DataMember]
      [ConfigurationPersistable]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ScalarFilter")]
      public ScalarValueFilter ScalarFilter { get; set; }

      [DataMember]
      [ConfigurationPersistable]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "FilterOnZIndex")]
      public bool FilterOnZIndex { get; set; }

      [DataMember]
      [ConfigurationPersistable]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ZIndexLevel")]
      public int ZIndexLevel { get; set; }

      /// <summary>
      /// Reads and writes through InputTimeSeriesReference, which is what gets serialized, under
      /// the name InputTimeSeries.
      /// </summary>
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
      public SpatialTimeSeries InputTimeSeries
      {
         get { return InputTimeSeriesReference.Instance; }
         set { InputTimeSeriesReference.Instance = value; }
      }

      [DataMember(Name = "InputTimeSeries")]
      [ConfigurationPersistable]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Input")]
      private EntityReference<SpatialTimeSeries> InputTimeSeriesReference { get; set; }

      /// <summary>
      /// Walks every X, Y and Z index and skips cells that have no value.
      /// </summary>
      private static List<double> GetNonNullDoubleValuesFromField(SpatialField field)
      {
         var res = new List<double>();
         for (int i = 0; i < field.XLength; i++)
         {
            for (int j = 0; j < field.YLength; j++)
            {
               for (int k = 0; k < field.ZLength; k++)
               {
                  if (field[i, j, k].HasValue)
                  {
                     res.Add(field[i, j, k].Value);
                  }
               }
            }
         }

         return res;
      }

      /// <summary>
      /// Same walk, limited to one Z index; the caller checks that the index is in range first.
      /// </summary>
      private static List<double> GetNonNullDoubleValuesFromField(SpatialField input, int indexZLevel)
      {
         var res = new List<double>();
         for (int i = 0; i < input.XLength; i++)
         {
            for (int j = 0; j < input.YLength; j++)
            {
               if (input[i, j, indexZLevel].HasValue)
               {
                  res.Add(input[i, j, indexZLevel].Value);
               }
            }
         }

         return res;
      }

      public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
      {
         // A missing input at this time gives a missing sample without reading the field.
         if (dataSamples.HasMissingValues(time, InputTimeSeries))
         {
            return InfluxDataSampleHelper.CreateMissing<double>(time);
         }

         var inputDataSample = dataSamples.Get(InputTimeSeries, time);
         var nonNullDoubleValues = GetNonNullDoubleValues(inputDataSample.Value);

         // If every cell is null or filtered out, control falls through to a missing sample
         // instead of reducing an empty list.
         if (nonNullDoubleValues.Count > 0)
         {
            // An enum value not matched by the switch leaves the result at 0.0.
            var result = 0.0;
            switch (MethodType)
            {
               case SpatialDoubleToScalarDoubleComputeType.Minimum:
                  result = nonNullDoubleValues.Min();
                  break;
               case SpatialDoubleToScalarDoubleComputeType.Maximum:

                  result = nonNullDoubleValues.Max();
                  break;
               case SpatialDoubleToScalarDoubleComputeType.Sum:

                  result = nonNullDoubleValues.Sum();
                  break;
               case SpatialDoubleToScalarDoubleComputeType.Average:

                  result = nonNullDoubleValues.Average();
                  break;
               case SpatialDoubleToScalarDoubleComputeType.StandardDeviation:

                  result = ScalarMathMethods.StandardDeviation(nonNullDoubleValues);
                  break;
               case SpatialDoubleToScalarDoubleComputeType.Median:

                  result = ScalarMathMethods.Median(nonNullDoubleValues);
                  break;
               case SpatialDoubleToScalarDoubleComputeType.ZeroPercentage:

                  result = ScalarMathMethods.ZeroPercentage(nonNullDoubleValues);
                  break;
            }

            // Quality is computed from the single input sample, and validity is copied from it.
            var quality = DataSampleQualityMethod.Compute(new[] { inputDataSample });
            var isValid = inputDataSample.IsValid;
            return InfluxDataSampleHelper.CreateRaw(time, result, isValid, quality);
         }

         return InfluxDataSampleHelper.CreateMissing<double>(time);
      }

      public override void Validate(IObjectValidationContext context)
      {
         base.Validate(context);
         // Beyond the base checks, the input reference must be set.
         context.CheckEntityReferenceIsNotNull(this, InputTimeSeriesReference);
      }

      private List<double> GetNonNullDoubleValues(SpatialField field)
      {
         var result = field;
         // The spatial filter receives the input series as well as the field, and its output feeds
         // the scalar filter.
         if (Filter != null)
         {
            result = Filter.Filter(InputTimeSeries, field);
         }

         if (ScalarFilter != null)
         {
            result = ScalarFilter.Filter(result);
         }

         if (FilterOnZIndex)
         {
            // ZIndexLevel is checked against the filtered field's ZLength, so an out-of-range
            // level throws instead of returning an empty set.
            if (ZIndexLevel < 0 || ZIndexLevel >= result.ZLength)
            {
               throw new IndexOutOfRangeException(TimeSeriesResources.ZIndexLevelIsOutOfRange);
            }

            return GetNonNullDoubleValuesFromField(result, ZIndexLevel);
         }

         return GetNonNullDoubleValuesFromField(result);
      }

      protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
      {
         base.OnInitializeDependencies(entities, dependencies);
         // Registers the input series as this method's only input dependency.
         dependencies.RegisterInputs(InputTimeSeries);
      }
   }
}
