/*
 * Groups the points of one labelled return period curve, together with a display color.
 * ReturnPeriod holds a list of these groups and ranks an observation against each of them
 * separately. Its points need not be stored in order, because ComputeReturnPeriodRank sorts them
 * by period itself.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;


namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Contains all input values needed to create a return period chart.
    /// </summary>
    [DataContract(Namespace = Consts.XmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ReturnPeriod))]
    public class ReturnPeriodInputs
    {
        /***************************************************/
        /****              Constructors                 ****/
        /***************************************************/

        public ReturnPeriodInputs()
        {
            // Starts with an empty point list and a new ColorValue, so neither property is null on
            // a new instance.
            Inputs = new Collection<ReturnPeriodInput>();
            Color = new ColorValue();
        }
        /***************************************************/
        /****              Properties                   ****/
        /***************************************************/

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Inputs))]
        public Collection<ReturnPeriodInput> Inputs { get; set; }


        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Color))]
        public ColorValue Color { get; set; }

        /// <summary>
        /// This label is copied into the RankLabel that ComputeReturnPeriodRank returns when this
        /// curve is selected.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Label))]
        public string Label { get; set; }

        /***************************************************/
        /****                Methods                    ****/
        /***************************************************/

        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            // The serializer skips the constructor, so this recreates the list and color before
            // the serialized members are applied.
            Inputs = new Collection<ReturnPeriodInput>();
            Color = new ColorValue();
        }
    }
}
