/*
 * A color legend: a list of value bands with their colors, plus a flag for a logarithmic scale.
 * Values starts as an empty collection.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Spatial;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public class RasterImageScale
{
    public RasterImageScale()
    {
        Values=new Collection<RasterImageScaleValue>();
    }

    [DataMember]
    public Collection<RasterImageScaleValue> Values { get; set; }

    [DataMember]
    public bool IsLogarithmic { get; set; }
}
