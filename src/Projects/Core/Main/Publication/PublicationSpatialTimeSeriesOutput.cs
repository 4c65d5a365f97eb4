/*
 * Configures one spatial series to publish. Name labels its SpatialTimeSeries node, and the
 * override of GetDataSamples can reduce every sample to a single Z level chosen by ZIndexLevel
 * before Publish writes the samples.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx
{

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.PublicationSpatialTimeSeriesOutput))]
    public class PublicationSpatialTimeSeriesOutput : PublicationTimeSeriesItemBase<SpatialField>
    {

        /// <summary>
        /// Name (used to compose output file name)
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Name))]
        public string Name { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.FilterOnZIndex))]
        public bool FilterOnZIndex { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ZIndexLevel))]
        public int ZIndexLevel { get; set; }

        /// <summary>
        /// When FilterOnZIndex is false, the base samples are returned unchanged, missing ones
        /// included. When it is true, missing samples are dropped and each remaining one is rebuilt
        /// with its time, validity and quality kept.
        /// </summary>
        public override DataSample<SpatialField>[] GetDataSamples(IPublicationExecutionContext context)
        {
            var dataSamples = base.GetDataSamples(context);

            var validSamples = dataSamples.Where(d => d.IsNotMissing());
            var returnList = new List<DataSample<SpatialField>>();

            if (this.FilterOnZIndex)
            {
                foreach (var v in validSamples)
                {
                    // ZIndexLevel minus one is passed to DuplicateSpatialField, so a ZIndexLevel
                    // of 3 passes 2.
                    var newValue = InfluxDataSampleHelper.DuplicateSpatialField(v.Value, this.ZIndexLevel - 1);

                    var ds = InfluxDataSampleHelper.CreateRaw(v.Time, newValue, v.IsValid, v.Quality);

                    returnList.Add(ds);
                }

                return returnList.ToArray();
            }
            // Returns the unfiltered array, so the missing-sample filtering above only applies
            // when FilterOnZIndex is set.
            return dataSamples;
        }

    }

}
