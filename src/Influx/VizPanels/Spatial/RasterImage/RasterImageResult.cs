/*
 * Holds the output of a raster run: the geographic bounds, one sample per time step and the color
 * scale. It can write these to an XML file and read them back. Save writes a Results root with
 * Bounds, Data and Scale children, and LoadFromFile reads the same names. Only each sample's image
 * file name is written, not its encoded content. The time series is never written, so a loaded
 * result has a null TimeSeries and samples without Content.
 */
using FendaVia.Em2s;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using Newtonsoft.Json;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Spatial;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public class RasterImageResult
{
    /// <summary>
    /// Takes its bounds from the grid the images were drawn on.
    /// </summary>
    public RasterImageResult(TimeSeriesBase timeSeries, SpatialGridInflux grid, RasterImageSample[] data, RasterImageScale scale)
        : this(grid.Bounds, data, scale)
    {
        TimeSeries = timeSeries;
    }

    public RasterImageResult(GeoBound bounds, RasterImageSample[] data, RasterImageScale scale)
    {
        Bounds = bounds;
        Data = data;
        Scale = scale;
    }

    /// <summary>
    /// Used by LoadFromFile, which fills the properties afterwards.
    /// </summary>
    private RasterImageResult()
    {
    }

    [DataMember]
    public GeoBound Bounds { get; set; }

    [DataMember]
    public RasterImageSample[] Data { get; set; }

    [DataMember]
    public RasterImageScale Scale { get; set; }

    /// <summary>
    /// Excluded from both JSON serializers and has no DataMember, so it exists only in memory.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public TimeSeriesBase TimeSeries { get; }

    public static RasterImageResult LoadFromFile(string fileName)
    {
        var result = new RasterImageResult();
        var root = XDocument.Load(fileName).Element("Results");
        var Bounds = root.Element("Bounds");
        var Data = root.Element("Data");
        var Scale = root.Element("Scale");

        // GeoBound receives North, South, East, West in that order; Save writes the same four
        // attributes.
        result.Bounds = new GeoBound(Bounds.GetDoubleAttribute("North").Value, Bounds.GetDoubleAttribute("South").Value, Bounds.GetDoubleAttribute("East").Value, Bounds.GetDoubleAttribute("West").Value);

        var data = new List<RasterImageSample>();
        foreach (var sample in Data.Elements("DataSample"))
        {
            // Casting a missing ForecastTime or ArrivalTime attribute to DateTime throws. A
            // missing Validity falls back to Valid.
            data.Add(new RasterImageSample(
                         (DateTime)sample.Attribute("ForecastTime"),
                         TimeSpan.FromSeconds(sample.GetDoubleAttribute("Offset").Value),
                         sample.GetEnumValue<FendaVia.Influx.Client.ClientDataSampleValidity>("Validity", Client.ClientDataSampleValidity.Valid),
                         (DateTime)sample.Attribute("ArrivalTime"),
                         sample.GetStringAttribute("ImageName")));
        }

        result.Data = data.ToArray();
        result.Scale = new RasterImageScale();
        result.Scale.IsLogarithmic = Scale.GetBooleanAttribute("IsLogarithmic").Value;
        foreach (var v in Scale.Elements("Value"))
        {
            // Maximum is passed on as nullable, while Minimum is unwrapped with Value.
            result.Scale.Values.Add(new RasterImageScaleValue(v.GetDoubleAttribute("Minimum").Value, v.GetDoubleAttribute("Maximum"), v.GetStringAttribute("Color")));
        }
        return result;
    }

    public void Save(string fileName)
    {
        var root = new XElement("Results");
        var bounds = root.CreateElement("Bounds");
        var data = root.CreateElement("Data");
        var scale = root.CreateElement("Scale");

        // The child elements created above are filled after the document is built. They are
        // already attached to root, so those additions still appear in the saved file.
        XDocument doc = new XDocument(
                                      new XDeclaration("1.0", "utf-8", "yes"),
                                      root);

        bounds.AddAttribute("South", Bounds.South);
        bounds.AddAttribute("North", Bounds.North);
        bounds.AddAttribute("West", Bounds.West);
        bounds.AddAttribute("East", Bounds.East);
        foreach (var sample in Data)
        {
            var elt = data.CreateElement("DataSample");
            elt.AddAttribute("ForecastTime", sample.ForecastTime);
            elt.AddAttribute("Offset", sample.Offset);
            elt.AddAttribute("Validity", sample.Validity);
            elt.AddAttribute("ArrivalTime", sample.ArrivalTime);
            elt.AddAttribute("ImageName", sample.ImageFileName);
        }

        scale.AddAttribute("IsLogarithmic", Scale.IsLogarithmic);
        foreach (var v in Scale.Values)
        {
            var elt = scale.CreateElement("Value");
            elt.AddAttribute("Minimum", v.Minimum);
            elt.AddAttribute("Maximum", v.Maximum);
            elt.AddAttribute("Color", v.Color);
        }
        doc.Save(fileName);
    }
}
