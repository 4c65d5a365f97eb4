/*
 * Carries a catchment's id, name, description and outline to the client in compact form. The
 * outline is not a data member itself. It is packed into the valuesSerialized byte array just
 * before serialization and unpacked from it after deserialization. The buffer exists only around
 * those callbacks and is cleared afterwards.
 */
namespace FendaVia.Influx.Entities
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// Simple version of a catchment
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Catchment))]
    public class ClientCatchment
    {
        /// <summary>
        /// Layout is a 32-bit point count followed by latitude and longitude as 32-bit floats for
        /// each point, so 3 points take 4 + 3 × 8 = 28 bytes.
        /// </summary>
        [DataMember(Name = "Values")]
        [IgnoreEntityGenerator]
        private byte[] valuesSerialized;

        public ClientCatchment(Catchment subCatchment)
        {
            this.Id = subCatchment.Id;
            this.Name = subCatchment.Name;
            this.Description = subCatchment.Description;
            this.Points = subCatchment.Points.ToArray();
        }

        public ClientCatchment()
        {
            // Starting with an empty array lets a new instance serialize as a count of 0 with no
            // coordinates.
            this.Points = new Location[0];
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        public Location[] Points { get; private set; }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    binaryWriter.Write(Convert.ToInt32(this.Points.Length));
                    foreach (var point in this.Points)
                    {
                        // Coordinates are narrowed to single precision here, so a round trip
                        // returns float-rounded latitude and longitude values.
                        binaryWriter.Write(Convert.ToSingle(point.Latitude));
                        binaryWriter.Write(Convert.ToSingle(point.Longitude));
                    }
                }

                // The array is taken after the writer is disposed, which flushes everything it
                // buffered into the memory stream.
                valuesSerialized = memoryStream.ToArray();
            }
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            this.valuesSerialized = null;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            var listOfPoints = new System.Collections.Generic.List<Location>();
            using (var memoryStream = new MemoryStream(this.valuesSerialized))
            using (var binaryReader = new BinaryReader(memoryStream))
            {
                var length = binaryReader.ReadInt32();
                for (int i = 0; i < length; i++)
                {
                    // C# evaluates arguments left to right, so latitude is read before longitude,
                    // matching the order in which they were written.
                    listOfPoints.Add(new Location(binaryReader.ReadSingle(), binaryReader.ReadSingle()));
                }
            }

            this.Points = listOfPoints.ToArray();
            this.valuesSerialized = null;
        }
    }
}
