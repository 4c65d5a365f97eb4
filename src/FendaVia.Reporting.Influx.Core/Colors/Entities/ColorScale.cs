using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

/// <summary>
/// A color scale of the maps and spatial views: colors placed at values (positions), found by its identifier
/// ("Rainbow", "DurationColorScale"...).
/// </summary>
[DataContract(Name = "ColorScale", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(SystemResourcesUI), "ColorScale")]
public class ColorScale : ColorScaleBase
{
    public ColorScale()
    {
        Values = new Collection<ColorScaleValue>();
    }

    /// <summary>
    /// Gets or sets the identifier the scale is found by.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(FendaVia.Influx.Entities.EntitiesResources), "Identifier")]
    public string ColorIdentifier { get; set; }

    /// <summary>
    /// Gets the colors of the scale, by increasing value.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ColorScale")]
    public Collection<ColorScaleValue> Values { get; private set; }

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        Values = new Collection<ColorScaleValue>();
    }
}
