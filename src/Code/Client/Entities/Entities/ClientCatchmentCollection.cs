/*
 * Client-side summary of a catchment collection. The converting constructor copies the source's
 * name and description, keeps the source id in OriginalIdentifier and wraps each given
 * sub-catchment in a ClientCatchment.
 */
namespace FendaVia.Influx.Entities
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    /// <summary>
    /// Simple version of a catchment collection
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Catchment))]
    public class ClientCatchmentCollection : InfluxEntity
    {
        /// <summary>
        /// Leaves SubCatchments null and OriginalIdentifier empty.
        /// </summary>
        public ClientCatchmentCollection()
        {
        }

        /// <summary>
        /// The source Id is stored in OriginalIdentifier, not in Id, so the client object can still
        /// be traced back to the configured collection.
        /// </summary>
        public ClientCatchmentCollection(CatchmentCollection catchment, Catchment[] subCatchments)
        {
            ValidationHelper.IsNotNull(catchment);
            this.OriginalIdentifier = catchment.Id;
            this.Name = catchment.Name;
            this.Description = catchment.Description;
            this.SubCatchments = subCatchments.Select(c => new ClientCatchment(c)).ToArray();
        }

        /// <summary>
        /// Gets or sets the sub catchments.
        /// </summary>
        /// <value>
        /// The sub catchments.
        /// </value>
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Catchment))]
        public ClientCatchment[] SubCatchments { get; set; }

        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.OriginalIdentifier))]
        public Guid OriginalIdentifier { get; set; }
    }
}
