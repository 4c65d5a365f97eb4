using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s
{
  /// <summary>
  /// Represents a generic spatial grid whose cells can be indexed by latitude/longitude or by row/column.
  /// </summary>
  [DataContract(Name = "SpatialGrid", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  public abstract class SpatialGrid: EntityBase
  {
    #region Fields

    /// <summary>
    /// Set in OnSerializing and cleared after serializing and after deserializing; outside those
    /// windows it is null.
    /// </summary>
    private byte[] serializedCellsType;
    #endregion

    #region Methods
    /// <summary>
    /// Gets the index identifying the cell associated with the specified latitude/longitude location.
    /// </summary>
    /// <param name="latitude">Latitude of the geographic location.</param>
    /// <param name="longitude">Longitude of the geographic location.</param>
    public abstract SpatialDataIndex GetIndex(double latitude, double longitude);

    /// <summary>
    /// Gets information about the grid cell at the specified row and column.
    /// </summary>
    /// <param name="row">Row index.</param>
    /// <param name="column">Column index.</param>
    public abstract SpatialGridCell GetCell(int row, int column);

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets an object that can be used to explicitly specify which cells belonging to the grid are valid,
    /// i.e. they contain data that is supposed to be used.
    /// Each element of the array indicated with <see cref="CellsType"/> associated to a cell distinguishes between three
    /// different data types:
    /// 0 = unspecified (i.e. insert no data for this cell)
    /// 1 = valid cell (i.e. insert data for this cell).
    /// -1 = invalid cell (i.e. give no data for this cell)
    /// </summary>
    public CellTypeSpatialData CellsType { get; set; }

    /// <summary>
    /// Gets a binary representation of <see cref="CellsType"/>.
    /// </summary>
    [DataMember]
    [IgnoreEntityGenerator]
    [LocalizableDisplayName(typeof(TimeSeriesResources), "SpatialGridSerializedCellsType")]
    internal byte[] SerializedCellsType
    {
      // Prefers bytes captured in OnSerializing; otherwise encodes CellsType on demand, and null
      // gives null.
      get
      {
        if (this.serializedCellsType != null)
        {
          return this.serializedCellsType;
        }

        if (this.CellsType != null)
        {
          return this.CellsType.SerializeData();
        }

        return null;
      }

      // Assigning bytes rebuilds CellsType, and null clears it. The 1 by 1 instance only gives
      // DeserializeData something to load into.
      set
      {
        this.serializedCellsType = value;
        if (value == null)
        {
          this.CellsType = null;
          return;
        }

        this.CellsType = new CellTypeSpatialData(1, 1);
        this.CellsType.DeserializeData(this.serializedCellsType);      
      } 
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the index identifying the cell associated with the specified <see cref="Location "/> containing latitude and longitude of the geographic location.
    /// </summary>
    /// <param name="location">Geographic location.</param>
    public SpatialDataIndex GetIndex(Location location)
    {
      // A null location is rejected before its coordinates are read.
      ValidationHelper.IsNotNull(location);
      return this.GetIndex(location.Latitude, location.Longitude);
    }

    /// <summary>
    /// Gets information about the grid cell associated to the specified <see cref="SpatialDataIndex"/>.
    /// </summary>
    /// <param name="index">Cell's <see cref="SpatialDataIndex"/>.</param>
    public SpatialGridCell GetCell(SpatialDataIndex index)
    {
      ValidationHelper.IsNotNull(index);

      return this.GetCell(index.Row, index.Column);
    }

    /// <summary>
    /// Returns true when the cross product of (p1 - p3) and (p2 - p3) is positive, taking longitude
    /// as x and latitude as y. Collinear points give false. Example: p1 (lat 0, lon 1), p2 (lat 1,
    /// lon 0) and p3 at the origin give 1 * 1 - 0 * 0 = 1, so true.
    /// </summary>
    internal bool CalculateDirection(Location p1, Location p2, Location p3)
    {
      bool direzione = false;
      Location vett1, vett2;

      vett1 = new Location();
      vett2 = new Location();
      vett1.Latitude = p1.Latitude - p3.Latitude;
      vett1.Longitude = p1.Longitude - p3.Longitude;
      vett2.Latitude = p2.Latitude - p3.Latitude;
      vett2.Longitude = p2.Longitude - p3.Longitude;

      if (((vett1.Longitude * vett2.Latitude) - (vett1.Latitude * vett2.Longitude)) > 0)
      {
        direzione = true;
      }

      return direzione;
    }
    #endregion
   
    #region Serialization
    [OnSerializing]
    internal void OnSerializing(StreamingContext context)
    {
      if (this.CellsType != null)
      {
        this.serializedCellsType = this.CellsType.SerializeData();
      }    
    }

    [OnSerialized]
    internal void OnSerialized(StreamingContext context)
    {
      this.serializedCellsType = null;
    }

    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context)
    {     
      this.serializedCellsType = null;
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of <see cref="SpatialGrid"/>.
    /// </summary>
    protected SpatialGrid()
    {      
    }
    #endregion

    #region Persistable properties

    /// <summary>
    /// Gets or sets the number of rows in the grid.
    /// </summary>   
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResources),"SpatialGridRows")]
    public int Rows { get; set; }

    /// <summary>
    /// Gets or sets the number of columns in the grid.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResources), "SpatialGridColumns")]
    public int Columns { get; set; }

    /// <summary>
    /// Configuration copy of CellsType, Deflate-compressed at maximum level; null stays null.
    /// </summary>
    [ConfigurationPersistable]
    private byte[] CellsTypePersistable
    {
      get
      {
        return this.CellsType != null ? CompressionHelper.Compress(this.CellsType.SerializeData(), CompressionAlgorithm.Deflate, CompressionLevel.Maximum) : null;
      }

      set
      {
        if (value != null)
        {
          // The instance comes from ReflectionHelper rather than a constructor, and its contents
          // come only from the stored bytes.
          this.CellsType = (CellTypeSpatialData)ReflectionHelper.InstantiateOrGetUninitialized(typeof(CellTypeSpatialData));
          this.CellsType.DeserializeData(CompressionHelper.DecompressBytes(value));
        }
        else
        {
          this.CellsType = null;
        }
      }
    }
    #endregion    
  }
}
