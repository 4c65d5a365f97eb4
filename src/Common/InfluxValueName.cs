using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx
{
	/// <summary>
	///   Value name pair
	/// </summary>
	[DataContract(Namespace = "http://schemas.fendavia.com/em2s/custom/")]
	public class InfluxValueName
	{
		/// <summary>
		///   Default constructor for serialization
		/// </summary>
		public InfluxValueName()
		{
		}

		/// <summary>
		///   Initializes a new instance of <see cref="InfluxValueName" />
		/// </summary>
		/// <param name="value"> the value </param>
		/// <param name="name"> the associated name </param>
		public InfluxValueName(byte value, String name)
		{
			// Value is a byte, so only 0 to 255 can be stored.
			Value = value;
			Name = name;
		}

		/// <summary>
		///   Gets or sets the name
		/// </summary>
		[DataMember]
		[LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.Name))]
		public String Name { get; set; }

		/// <summary>
		///   Gets or sets the value
		/// </summary>
		[DataMember]
		[LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.Value))]
		public byte Value { get; set; }

		/// <summary>
		///   Converts the <see cref="InfluxValueName" /> to a <see cref="ValueName" />
		/// </summary>
		public ValueName ToValueName()
		{
			// Name may still be null here if the instance was built with the parameterless
			// constructor and never assigned.
			return new ValueName(this.Value, this.Name);
		}

		/// <summary>
		///   Converts a <see cref="ValueName" /> to <see cref="InfluxValueName" />
		/// </summary>
		/// <param name="valueName"> the <see cref="ValueName" /> value </param>
		/// <returns> the converted value </returns>
		public static InfluxValueName FromValueName(ValueName valueName)
		{
			// valueName must not be null. Value and Name are copied as they are, so ToValueName on
			// the result gives back the same pair.
			return new InfluxValueName()
			{
				Value = valueName.Value,
				Name = valueName.Name
			};
		}
	}
}
