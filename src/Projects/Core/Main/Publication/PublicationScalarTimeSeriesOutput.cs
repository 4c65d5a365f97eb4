/*
 * Configures one scalar series to publish. The base class provides the series and fetches its
 * samples, and Name becomes the base of the output file name and the Name attribute of its
 * ScalarTimeSeries node.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx
{

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.PublicationScalarTimeSeriesOutput))]
    public class PublicationScalarTimeSeriesOutput : PublicationTimeSeriesItemBase<double>
    {

        /// <summary>
        /// Name (used to compose output file name)
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.Name))]
        public string Name { get; set; }

    }

}
