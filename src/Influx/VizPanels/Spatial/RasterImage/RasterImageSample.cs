/*
 * A time-series sample that carries a raster image either as Base64-encoded PNG text or as the
 * name of an image file. The constructor taking an Image encodes that image. The obsolete
 * byte-array overload stores already-encoded bytes. The other constructors leave Content and
 * ContentType null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendaVia.Influx.Client;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Spatial;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]

public class RasterImageSample : ClientDataSample
{
    [Obsolete("This constructor is only here to provide backward compatibility, please remove after no longer in use.")]
    public RasterImageSample(DateTime time, TimeSpan offset, ClientDataSampleValidity validity, DateTime arrivalTime, byte[] imageStreamBytes)
        : base(time, offset, validity, arrivalTime)
    {
        if (imageStreamBytes != null)
        {
            // The bytes are stored as given and labeled image/png without checking their format;
            // null bytes leave Content unset.
            InitializeContent(imageStreamBytes);
        }
    }

    public RasterImageSample(IDataSample dataSample)
        : base(dataSample)
    {
    }

    public RasterImageSample(IDataSample dataSample, Image image)
        : base(dataSample)
    {
        Image = image;

        // Encodes immediately, so Content is ready for serialization while Image itself is
        // excluded from JSON.
        ConvertImageToContent();
    }

    public RasterImageSample(DateTime forecastTime, TimeSpan offset, ClientDataSampleValidity validity, DateTime arrivalTime, string imageFileName)
        : base(forecastTime, offset, validity, arrivalTime)
    {
        // References an image by file name, the form RasterImageResult writes and reads.
        ImageFileName = imageFileName;
    }

    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    public Image Image { get; }

    [DataMember]
    public string Content { get; private set; }

    [DataMember]
    public string ContentType { get; private set; }

    [DataMember]
    public string ImageFileName { get; set; }

    private void InitializeContent(byte[] imageStreamBytes)
    {
        Content = Convert.ToBase64String(imageStreamBytes);
        ContentType = "image/png";
    }

    private void ConvertImageToContent()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            Image.Save(stream, ImageFormat.Png);
            Content = Convert.ToBase64String(stream.ToArray());
            ContentType = "image/png";
        }
    }
}
