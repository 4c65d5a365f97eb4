/*
 * Holds a spatial field for a client sample and turns it into bytes on request, in the form set by
 * the compression chosen at construction. Reading Values picks one of two encoders: a raw dump of
 * every grid cell, or a PNG of the first z layer whose 24-bit colours carry each value scaled
 * between a minimum and maximum written ahead of the image.
 */
namespace FendaVia.Influx.Client
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Runtime.Serialization;
  using FendaVia.Em2s;
  using FendaVia.Em2s.TimeSeries;
  using FendaVia.Influx.DataServices;
  using FendaVia.Influx.TimeSeries;

  /// <summary>
  /// Defines a <see cref="SpatialField"/> <see cref="DataSample"/> client implementation.
  /// </summary>
  [DataContract(Namespace = "http://schemas.vendor.example/influx/client/1.0.0")]
  public class ClientSpatialDataSample : ClientDataSample
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientSpatialDataSample"/> class.
    /// </summary>
    /// <param name="sample">The server sample to clone into this client sample.</param>
    /// <param name="compression">the compression method.</param>
    public ClientSpatialDataSample(DataSample<SpatialField> sample, GridCompression compression)
      : base(sample)
    {
      this.BinaryCompression = compression;

      // A missing sample leaves Value null, and Values then returns null instead of encoding
      // anything.
      if (DataSampleHelper.IsNotMissing(sample))
      {
        this.Value = InfluxDataSampleHelper.DuplicateSpatialField(sample.Value);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientSpatialDataSample"/> class.
    /// </summary>
    /// <param name="time">The value time of reference.</param>
    /// <param name="value">The value(s) to transmit.</param>
    /// <param name="compression">the compression method.</param>
    public ClientSpatialDataSample(DateTime time, TimeSpan offset, SpatialField value, ClientDataSampleValidity validity, DateTime arrivalTime, GridCompression compression) : base(time, offset, validity, arrivalTime)
    {
      this.BinaryCompression = compression;
      this.Value = InfluxDataSampleHelper.DuplicateSpatialField(value);
    }

    /// <summary>
    /// Get/Set the spatial field.
    /// </summary>
    public SpatialField Value { get; set; }

    /// <summary>
    /// Gets the value compression methode.
    /// </summary>
    public GridCompression BinaryCompression { get; private set; }

    /// <summary>
    /// Get the Values serialized as a binary
    /// </summary>
    [IgnoreEntityGenerator]
    [DataMember]
    public byte[] Values
    {
      get
      {
        if (this.Value == null)
        {
          return null;
        }

        switch (this.BinaryCompression)
        {
          case GridCompression.None:
            return SerializeToBinary(this.Value);
          case GridCompression.PngCompression:
            return ClientSpatialDataSample.SerializeToPngValuesStream(this.Value);
          default:
            // Any other compression throws when Values is read, not when the sample is built.
            throw new NotImplementedException(this.BinaryCompression.ToString());
        }
      }
    }

    /// <summary>
    /// Layout: X, Y and Z lengths as ints, then each cell in x, y, z nesting order as a bool that
    /// is true for an empty cell, followed only for filled cells by the value narrowed to a float;
    /// a 2×1×1 grid with one empty cell takes 12 + 1 + 5 = 18 bytes.
    /// </summary>
    private static byte[] SerializeToBinary(SpatialField value)
    {
      using (var memory = new MemoryStream())
      {
        using (var writer = new BinaryWriter(memory))
        {
          writer.Write(value.XLength);
          writer.Write(value.YLength);
          writer.Write(value.ZLength);

          for (int i = 0; i < value.XLength; i++)
          {
            for (int j = 0; j < value.YLength; j++)
            {
              for (int k = 0; k < value.ZLength; k++)
              {
                if (value[i, j, k] == null)
                {
                  writer.Write(true);
                }
                else
                {
                  writer.Write(false);
                  writer.Write(Convert.ToSingle(value[i, j, k].Value));
                }
              }
            }
          }
        }

        return memory.ToArray();
      }
    }

    /// <summary>
    /// Only the z = 0 layer is encoded; cells at higher z are ignored.
    /// </summary>
    private static byte[] SerializeToPngValuesStream(SpatialField field)
    {
      var xlen = field.XLength;
      var ylen = field.YLength;

      using (Bitmap bitmap = new Bitmap(xlen, ylen, PixelFormat.Format32bppArgb))
      {
        // Rows are Stride bytes apart in the buffer, and pixels with no data keep the bytes copied
        // out here.
        BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);

        IntPtr ptr = bitmapData.Scan0;
        int byteCount = bitmapData.Stride * bitmap.Height;
        byte[] pixelValues = new byte[byteCount];

        // Copy raw bitmap bytes to the pixel buffer
        Marshal.Copy(ptr, pixelValues, 0, pixelValues.Length);

        List<double> values = new List<double>();
        // Add our data
        for (int x = 0; x < field.XLength; x++)
        {
          for (int y = 0; y < field.YLength; y++)
          {
            var value = field[x, y, 0];
            if (value != null)
            {
              values.Add(value.Value);
            }
          }
        }

        double minValue = (values.Count > 0 ? values.Min() : 0.0);
        double maxValue = (values.Count > 0 ? values.Max() : 1.0);
        // The maximum is raised by 5 percent so the largest value stays under the 24-bit ceiling:
        // for values 10 to 30 it becomes 31.5, and 30 maps to 20 × 2^24 / 21.5 = 15,606,712.
        maxValue = maxValue * 1.05;

        // 0x1000000 is 2^24, the size of a 24-bit RGB integer; when the maximum does not exceed
        // the minimum, as when every value is 0, the ratio is 1.
        double RatioToCompleteDataRange = (maxValue > minValue) ? 0x1000000 / (maxValue - minValue) : 1;
        for (int x = 0; x < field.XLength; x++)
        {
          for (int y = 0; y < field.YLength; y++)
          {
            var value = field[x, y, 0];
            if (value != null)
            {
              // Math.Min clamps to 0xFFFFFF and Color.FromArgb splits the integer into red, green
              // and blue; its alpha is replaced by the 255 written below.
              var color = Color.FromArgb(Math.Min((int)((value - minValue) * RatioToCompleteDataRange), 0xFFFFFF));

              // Each pixel is four bytes, stored blue, green, red, alpha.
              var index1 = (y * bitmapData.Stride) + (x * 4);
              pixelValues[index1] = color.B;          //B
              pixelValues[index1 + 1] = color.G;      //G
              pixelValues[index1 + 2] = color.R;      //R
              pixelValues[index1 + 3] = 255;          //A
            }
          }
        }

        // Copy the modified pixel data to bitmap
        Marshal.Copy(pixelValues, 0, ptr, byteCount);

        // The bits must be unlocked before the bitmap can be saved as PNG.
        bitmap.UnlockBits(bitmapData);

        // Convert to a png image
        byte[] png = { };
        using (MemoryStream memory = new MemoryStream())
        {
          bitmap.Save(memory, ImageFormat.Png);
          png = memory.ToArray();
        }

        // Header: min and max as doubles, X and Y lengths, PNG byte count, then the PNG; a value
        // is recovered as min + colour × (max − min) / 2^24.
        using (var memory = new MemoryStream())
        {
          using (var writer = new BinaryWriter(memory))
          {
            writer.Write(minValue);
            writer.Write(maxValue);
            writer.Write(field.XLength);
            writer.Write(field.YLength);
            writer.Write(png.Length);
            writer.Write(png);
          }

          return memory.ToArray();
        }
      }
    }
  }
}
