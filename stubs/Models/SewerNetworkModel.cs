// Stand-in for the maker's hydraulic network model of sewers (another product, whose engine is not rebuilt):
// a hydraulic model whose conduits and manholes are its children in the configuration, and that draws the
// sections of a sewer's longitudinal profile from them (inverts, roof and ground levels, lengths, and the water
// level that each manhole's series holds at the asked time). Built on the module, whose model types it derives from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Entities;

namespace Lordetro.Aquadvanced.Models
{
    /// <summary>
    /// A hydraulic model of a sewer network: its links (<see cref="SewerNetworkConduit"/>) and nodes
    /// (<see cref="SewerNetworkNode"/>) are the entities whose parent it is.
    /// </summary>
    [DataContract(Namespace = "http://schemas.lordetro.example/aquadvanced/models/1.0.0")]
    public class SewerNetworkModel : HydraulicModel, ISewerModel
    {
        /// <inheritdoc />
        public override NetworkLink[] GetLinks(IEnumerable<IEntityBase> entities)
        {
            return entities.OfType<NetworkLink>().Where(l => l.ParentId == Id).ToArray();
        }

        /// <inheritdoc />
        public override NetworkNode[] GetNodes(IEnumerable<IEntityBase> entities)
        {
            return entities.OfType<NetworkNode>().Where(n => n.ParentId == Id).ToArray();
        }

        /// <summary>
        /// One section per conduit, in the order of the links: its length, inverts, roofs and ground levels, and the
        /// water levels of its upstream and downstream manholes at <paramref name="time"/>.
        /// </summary>
        public SewerSection[] ConvertToSewerItems(NetworkLink[] links, DateTime time, IFormattedDataSampleConverter dataSampleConverter)
        {
            var sections = new List<SewerSection>();
            foreach (SewerNetworkConduit conduit in links.OfType<SewerNetworkConduit>())
            {
                var upstream = (SewerNetworkNode)conduit.UpstreamNode;
                var downstream = (SewerNetworkNode)conduit.DownstreamNode;
                sections.Add(new SewerConduit
                {
                    Name = conduit.Name,
                    Length = conduit.Length,
                    UpstreamInvert = conduit.UpstreamInvert,
                    DownstreamInvert = conduit.DownstreamInvert,
                    UpstreamRoof = conduit.UpstreamInvert + conduit.Height,
                    DownstreamRoof = conduit.DownstreamInvert + conduit.Height,
                    UpstreamGround = upstream.GroundLevel,
                    DownstreamGround = downstream.GroundLevel,
                    UpstreamLevel = GetWaterLevel(upstream, time, dataSampleConverter),
                    DownstreamLevel = GetWaterLevel(downstream, time, dataSampleConverter),
                });
            }

            return sections.ToArray();
        }

        /// <summary>Reports the links and nodes of the sewer that are not conduits and manholes of this model.</summary>
        public void ValidateSewerConfiguration(IEntityBase[] entities, ICollection<ObjectValidationError> errors)
        {
            foreach (IEntityBase entity in entities)
            {
                if ((entity is NetworkLink && entity is not SewerNetworkConduit) || (entity is NetworkNode && entity is not SewerNetworkNode))
                {
                    errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error,
                        $"{entity.Name} is neither a conduit nor a manhole of the sewer model {Name}."));
                }
            }
        }

        private static ClientInstantValue GetWaterLevel(SewerNetworkNode node, DateTime time, IFormattedDataSampleConverter dataSampleConverter)
        {
            DataSample<double> dataSample = node.WaterLevelTimeSeries?.GetValidDataSample(time);
            if (dataSample == null)
            {
                return ClientInstantValue.CreateEmptyWithTime(time);
            }

            return new ClientInstantValue(dataSampleConverter.GetFormattedDataSample(node.WaterLevelTimeSeries, dataSample));
        }
    }

    /// <summary>A conduit of a <see cref="SewerNetworkModel"/>: its inverts at both ends and its height.</summary>
    [DataContract(Namespace = "http://schemas.lordetro.example/aquadvanced/models/1.0.0")]
    public class SewerNetworkConduit : NetworkLink
    {
        [DataMember]
        [ConfigurationPersistable]
        public double UpstreamInvert { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public double DownstreamInvert { get; set; }

        /// <summary>Height of the conduit: its roof is that far above its invert.</summary>
        [DataMember]
        [ConfigurationPersistable]
        public double Height { get; set; }

        /// <summary>The link's length, written with the conduit in the configuration.</summary>
        [DataMember(Name = "Length")]
        private double ConduitLength
        {
            get => Length;
            set => Length = value;
        }
    }

    /// <summary>A manhole of a <see cref="SewerNetworkModel"/>: its ground level and the series of its water level.</summary>
    [DataContract(Namespace = "http://schemas.lordetro.example/aquadvanced/models/1.0.0")]
    public class SewerNetworkNode : NetworkNode
    {
        public SewerNetworkNode()
        {
            WaterLevelTimeSeriesReference = new ScalarTimeSeriesReference(isEmbedded: true);
        }

        [DataMember]
        [ConfigurationPersistable]
        public double GroundLevel { get; set; }

        /// <summary>The water level the model gives at the manhole.</summary>
        public ScalarTimeSeries WaterLevelTimeSeries => WaterLevelTimeSeriesReference.Instance;

        [DataMember(Name = "WaterLevelTimeSeries")]
        [ConfigurationPersistable]
        [StandardInfluxQuantity(StandardQuantities.WaterElevation)]
        protected ScalarTimeSeriesReference WaterLevelTimeSeriesReference { get; set; }

        /// <inheritdoc />
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            WaterLevelTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries("Water level", true);
        }
    }
}
