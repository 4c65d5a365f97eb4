/*
 * Encodes a single Location for the binary array helpers as two doubles, latitude then longitude,
 * and decodes it by reading the two back in that order, so each element takes 16 bytes and both
 * sides must keep the same order.
 */
using System.IO;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s
{
  internal sealed class LocationArrayElementBinarySerializer: IArrayElementBinarySerializer<Location>
  {
    #region Constructors

    private LocationArrayElementBinarySerializer()
    {
    }

    #endregion

    #region Fields
    private static readonly LocationArrayElementBinarySerializer instance = new LocationArrayElementBinarySerializer();
    #endregion

    #region Properties
    public static LocationArrayElementBinarySerializer Instance
    {
      get
      {
        return instance;
      }
    }

    /// <summary>
    /// Null is the value this serializer reports as its zero element.
    /// </summary>
    public Location Zero
    {
      get
      {
        return null;
      }
    }
    #endregion

    #region Methods

    public void Serialize(BinaryWriter writer, Location element)
    {
      writer.Write(element.Latitude);
      writer.Write(element.Longitude);
    }

    public Location Deserialize(BinaryReader reader)
    {
      return new Location()
      {
        Latitude = reader.ReadDouble(),
        Longitude = reader.ReadDouble()
      };
    }
    #endregion
  }
}
