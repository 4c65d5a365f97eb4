namespace FendaVia.Influx.Client
{
  using System;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using FendaVia.Em2s;
  using FendaVia.Em2s.TimeSeries;
  using FendaVia.Influx.DataServices;
  using FendaVia.Influx.TimeSeries;

  /// <summary>
  /// Defines a <see cref="SpatialVector2DField"/> <see cref="DataSample"/> client implementation.
  /// </summary>
  public class ClientSpatialVector2DDataSample : ClientDataSample
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ClientSpatialVector2DDataSample"/> class.
    /// </summary>
    /// <param name="sample">The server sample to clone into this client sample.</param>
    /// <param name="value">the spatial field of vector2D.</param>
    /// <param name="compression">the compression method.</param>
    public ClientSpatialVector2DDataSample(IDataSample sample, SpatialVector2DField value, GridCompression compression)
      : base(sample)
    {
      this.BinaryCompression = compression;
      // This stores the field as given. Values dereferences it, so it must not be null when Values
      // is read.
      this.Value = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientSpatialVector2DDataSample"/> class.
    /// </summary>
    /// <param name="time">The value time of reference.</param>
    /// <param name="value">The value(s) to transmit.</param>
    /// <param name="validity">The validity.</param>
    /// <param name="compression">the compression method.</param>
    public ClientSpatialVector2DDataSample(DateTime time, TimeSpan offset, SpatialVector2DField value, ClientDataSampleValidity validity, DateTime arrivalTime, GridCompression compression) : base(time, offset, validity, arrivalTime)
    {
      this.BinaryCompression = compression;
      this.Value = value;
    }

    /// <summary>
    /// Get the spatial field of <see cref="SpatialVector2DField"/>.
    /// </summary>
    public SpatialVector2DField Value { get; private set; }

    /// <summary>
    /// Gets the value compression methode.
    /// </summary>
    public GridCompression BinaryCompression { get; private set; }

    /// <summary>
    /// Get the Values serialized as a binary
    /// </summary>
    [IgnoreEntityGenerator]
    public byte[] Values
    {
      get
      {
        switch (this.BinaryCompression)
        {
          case GridCompression.None:
            return SerializeToBinary(this.Value);
          case GridCompression.PngCompression:
            return ClientSpatialVector2DDataSample.SerializeToPngValuesStream(this.Value);
          default:
            throw new NotImplementedException(this.BinaryCompression.ToString());
        }
      }
    }

    /// <summary>
    /// This matches the scalar layout except that each non-null cell carries two float32 values, X
    /// then Y.
    /// </summary>
    private static byte[] SerializeToBinary(SpatialVector2DField value)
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
                  writer.Write(Convert.ToSingle(value[i, j, k].X));
                  writer.Write(Convert.ToSingle(value[i, j, k].Y));
                }
              }
            }
          }
        }

        return memory.ToArray();
      }
    }

    private static byte[] SerializeToPngValuesStream(SpatialVector2DField field)
    {
      int xlen = field.XLength;
      // The image is twice the field height. The top half holds X components and the bottom half
      // holds Y components.
      int ylen = field.YLength * 2;

      // Bitmap(width, height) uses Format32bppArgb, which keeps the 4-byte pixel indexing valid.
      using (Bitmap bitmap = new Bitmap(xlen, ylen))
      {
        BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);

        IntPtr ptr = bitmapData.Scan0;
        int byteCount = bitmapData.Stride * bitmap.Height;
        byte[] pixelValues = new byte[byteCount];

        // Copy raw bitmap bytes to the pixel buffer
        Marshal.Copy(ptr, pixelValues, 0, pixelValues.Length);

        double minValue = 0.0;
        double maxValue = 1.0;
        // Add our data
        var items = field.AllValues.ToArray();
        // One range is shared by both components, so a single min/max header decodes both halves.
        // Unlike the scalar encoder, there is no 5% headroom.
        if (items.Length > 0)
        {
          minValue = Math.Min(items.Min(c => c.X), items.Min(c => c.Y));
          maxValue = Math.Max(items.Max(c => c.X), items.Max(c => c.Y));
        }

        // For example, with min -2 and max 2 the ratio is 4194304, so a component of 0 maps to
        // 0x800000.
        var ratio = maxValue > minValue ? 0x1000000 / (maxValue - minValue) : 1;
        for (int j = 0; j < field.XLength; j++)
        {
          for (int k = 0; k < field.YLength; k++)
          {
            var value = field[j, k, 0];
            if (value != null)
            {
              // Convert.ToInt32 rounds instead of truncating. The value at max reaches 0x1000000
              // and is clamped to 0xFFFFFF.
              var gray = Math.Min(Convert.ToInt32((value.X - minValue) * ratio), 0xFFFFFF);
              var intensity = Math.Min(Convert.ToInt32((value.Y - minValue) * ratio), 0xFFFFFF);
              // x
              var colorX = Color.FromArgb(gray);
              var indexX = (k * bitmapData.Stride) + (j * 4);
              pixelValues[indexX] = colorX.B;          //B
              pixelValues[indexX + 1] = colorX.G;      //G
              pixelValues[indexX + 2] = colorX.R;      //R
              pixelValues[indexX + 3] = 255;          //A

              var colorY = Color.FromArgb(intensity);
              // The Y component goes in the same column, offset by YLength rows into the bottom
              // half.
              var indexY = ((k + field.YLength) * bitmapData.Stride) + (j * 4);
              pixelValues[indexY] = colorY.B;          //B
              pixelValues[indexY + 1] = colorY.G;      //G
              pixelValues[indexY + 2] = colorY.R;      //R
              pixelValues[indexY + 3] = 255;          //A
            }
          }
        }

        // Copy the modified pixel data to bitmap
        Marshal.Copy(pixelValues, 0, ptr, byteCount);

        bitmap.UnlockBits(bitmapData);

        // Convert to a png image
        byte[] png = { };
        using (MemoryStream memory = new MemoryStream())
        {
          bitmap.Save(memory, ImageFormat.Png);
          png = memory.ToArray();
        }

        using (var memory = new MemoryStream())
        {
          using (var writer = new BinaryWriter(memory))
          {
            writer.Write(minValue);
            writer.Write(maxValue);
            // The field's YLength is written, not the image height, so a decoder must double it to
            // find the Y half.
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
