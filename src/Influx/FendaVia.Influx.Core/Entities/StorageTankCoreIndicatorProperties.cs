using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
	/// <summary>
    /// Represent the attached core indicator of StorageTank
	/// </summary>
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), "StorageTankCoreIndicatorProperties")]
	public class StorageTankCoreIndicatorProperties : AttachedProperty<StorageTank>
{

		/// <summary>
        /// Creates a default instance of a core indicator of StorageTank
		/// </summary>
		public StorageTankCoreIndicatorProperties()
		{
			// A new indicator starts at 0, the same as the double default. Data contract
			// deserialization does not run this constructor, so a loaded value comes from the
			// data.
			Threshold = 0;
		}

        /// <summary>
        /// Threshold
        /// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), "Threshold")]
		public double Threshold
		{
            get; 
            set;
        }
	}


}
