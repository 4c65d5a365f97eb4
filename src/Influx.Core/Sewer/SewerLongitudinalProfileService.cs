/*
 * Builds a sewer's longitudinal profile at a UTC query time. Conduits and gates come from the
 * sewer's model, which converts the named network links found in the store. Annotations come from
 * level or flow meters whose sample at that time is valid, and each is turned into a water
 * elevation. GetSewerProfile validates its input, then calls GetSections and GetAnnotations and
 * splits the sections by type. A meter's reading comes from its height series, offset by its zero
 * elevation, when that series exists; otherwise it comes from its level series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Users;

namespace FendaVia.Influx.Sewer
{
    /// <summary>
    /// A service to get values related to sewers.
    /// </summary>
    public class SewerLongitudinalProfileService : ISewerLongitudinalProfileService
    {
        private readonly IQuantityService quantityService;
        private readonly IExecutionEntityStore store;
        private readonly IExtendedFormattedDataSampleConverter dataSampleConverter;

        /// <summary>
        /// Instantiate a new <see cref="SewerLongitudinalProfileService"/>.
        /// </summary>
        /// <param name="quantityService">Service to get quantity.</param>
        /// <param name="store">Entity repository.</param>
        /// <param name="dataSampleConverter">Data sample converter.</param>
        public SewerLongitudinalProfileService(IQuantityService quantityService, IExecutionEntityStore store, IExtendedFormattedDataSampleConverter dataSampleConverter)
        {
            ValidationHelper.IsNotNull(quantityService);
            ValidationHelper.IsNotNull(store);

            this.quantityService = quantityService;
            this.store = store;
            this.dataSampleConverter = dataSampleConverter;
        }

        /// <inheritdoc />
        public SewerProfile GetSewerProfile(Entities.Sewer sewer, DateTime queryTime)
        {
            // queryTime must be UTC with no millisecond part, and these checks run before any
            // lookup is made.
            ValidationHelper.HasNoMillisecond(queryTime);
            ValidationHelper.IsUtcDateTime(queryTime);
            ValidationHelper.IsNotNull(sewer);

            var waterElevationQuantity = quantityService.GetQuantity(StandardQuantities.WaterElevation);

            var sections = GetSections(sewer, queryTime);
            var annotations = GetAnnotations(sewer, waterElevationQuantity, queryTime);
            // Sections are split by runtime type, so a section that is neither a SewerGate nor a
            // SewerConduit does not appear in the profile.
            var gates = sections.OfType<SewerGate>().ToArray();
            var conduits = sections.OfType<SewerConduit>().ToArray();

            return new SewerProfile
            {
                DisplayGround = sewer.DisplayGround,
                Name = sewer.Name,
                Gates = gates,
                Sections = conduits,
                Annotations = annotations
            };
        }

        private IEnumerable<SewerSection> GetSections(Entities.Sewer sewer, DateTime time)
        {
            // The model must implement ISewerModel or a NotSupportedException is thrown. The cast
            // result is kept for the conversion at the end of this method.
            if (sewer.Model is not ISewerModel sewerService)
            {
                throw new NotSupportedException();
            }
            var links = sewer.Model.GetLinks(store.Entities);
            // A null link set gives an empty sequence, so the profile then has no gates and no
            // conduits.
            if (links == null)
            {
                return Enumerable.Empty<SewerSection>();
            }

            var linkList = new List<NetworkLink>();
            // Links are collected in the order of sewer.LinkNames, and names with no matching link
            // are skipped. SingleOrDefault throws if two links share a name.
            foreach (var linkName in sewer.LinkNames)
            {
                var link = links.SingleOrDefault(e => e.Name == linkName);
                if (link != null)
                {
                    linkList.Add(link);
                }
            }
            return sewerService.ConvertToSewerItems(linkList.ToArray(), time, dataSampleConverter);
        }

        private SewerLevelMeterAnnotation[] GetAnnotations(Entities.Sewer sewer, Quantity waterElevationQuantity, DateTime time)
        {
            var annotations = new List<SewerLevelMeterAnnotation>();
            // Keeps only LevelMeter or FlowMeter entities that are also a SensorWithLevel with a
            // level or height series. This lazy query runs in the loop below.
            var hasLevelMeterAnnotations = sewer.LevelMeters
                .Where(x =>
                    x.LevelMeter is LevelMeter or FlowMeter 
                    && HasTimesSeriesForCalculateAnnotation(x.LevelMeter));

            foreach (var levelMeter in hasLevelMeterAnnotations)
            {
                var annotation = CreateAnnotation(levelMeter, time, waterElevationQuantity);
                if (annotation != null)
                {
                    annotations.Add(annotation);
                }
            }

            return annotations.ToArray();
        }

        private bool HasTimesSeriesForCalculateAnnotation(InfluxEntity entity)
        {
            return entity is SensorWithLevel sensorWithLevel && (sensorWithLevel.LevelTimeSeries != null || sensorWithLevel.HeightTimeSeries != null);
        }

        private SewerLevelMeterAnnotation CreateAnnotation(SewerLevelmeter sewerLevelmeter, DateTime time, Quantity waterElevationQuantity)
        {
            // The series comes from GetTimeSeriesForCalculateAnnotation, so the height series is
            // read when it exists and the level series otherwise.
            var dataSample = GetTimeSeriesForCalculateAnnotation(sewerLevelmeter).GetValidDataSample(time);

            // When the sample is missing or invalid, null is returned and the caller leaves this
            // meter out of the annotations.
            if (dataSample == null || !dataSample.IsValidAndNotMissing())
            {
                return null;
            }

            var annotation = new SewerLevelMeterAnnotation
            {
                Text = sewerLevelmeter.LevelMeter.Name,
                X = sewerLevelmeter.Position
            };

            var value = dataSample.Value;
            FormattedDataSample<double> formattedDataSample = null;

            // Height readings are relative to the meter's ZeroElevation. For example, a height of
            // 1.2 with a zero elevation of 45.0 gives 46.2, and the formatted value is built from
            // a copy of the sample carrying 46.2. Level readings are used unchanged.
            if (HasHeightTimeSeries(sewerLevelmeter.LevelMeter))
            {
                value += sewerLevelmeter.LevelMeter.ZeroElevation;
                var duplicateDataSample = dataSample.DuplicateWithValue(value);
                formattedDataSample = dataSampleConverter.GetFormattedDataSample(waterElevationQuantity, duplicateDataSample);
            }
            else
            {
                formattedDataSample = dataSampleConverter.GetFormattedDataSample(waterElevationQuantity, dataSample);
            }
            annotation.InstantValue = new Client.ClientInstantValue(formattedDataSample);
            // Y holds the plain number, either offset or unchanged, rather than the formatted
            // value.
            annotation.Y = value;

            return annotation;
        }

        private ScalarTimeSeries GetTimeSeriesForCalculateAnnotation(SewerLevelmeter sewerLevelmeter)
        {
            // When a meter has both series, the height series is used.
            return !HasHeightTimeSeries(sewerLevelmeter.LevelMeter) ? 
                sewerLevelmeter.LevelMeter.LevelTimeSeries : 
                sewerLevelmeter.LevelMeter.HeightTimeSeries;
        }

        private bool HasHeightTimeSeries(InfluxEntity entity)
        {
            return entity is SensorWithLevel { HeightTimeSeries: not null };
        }
    }
}
