using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
  /// <summary>
  /// Represents a cell of a spatial grid associated to a geographic area.
  /// Each cell is identified by four locations which specify the coordinates of the four geographic points surrounding the cell.
  /// </summary>
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  public class SpatialGridCell
  {
    #region Fields

    private Location topLeft;

    private Location topRight;

    private Location bottomRight;

    private Location bottomLeft;
    #endregion    

    #region Constructors
    /// <summary>
    /// Initializes a new instance of <see cref="SpatialGridCell"/> class.
    /// </summary>
    /// <param name="topLeft">The upper left location of the grid's cell.</param>
    /// <param name="topRight">The upper right location of the grid's cell.</param>
    /// <param name="bottomRight">The lower right location of the grid's cell.</param>
    /// <param name="bottomLeft">The lower left location of the grid's cell.</param>
    public SpatialGridCell(Location topLeft, Location topRight, Location bottomRight, Location bottomLeft)
    {
      // All four corners are required, so a constructed cell never holds a null corner.
      ValidationHelper.IsNotNull(topLeft);
      ValidationHelper.IsNotNull(topRight);
      ValidationHelper.IsNotNull(bottomRight);
      ValidationHelper.IsNotNull(bottomLeft);

      // References are stored as given, so later changes to a passed Location show through this
      // cell.
      this.topLeft = topLeft;
      this.topRight = topRight;
      this.bottomRight = bottomRight;
      this.bottomLeft = bottomLeft;
    }
    #endregion

    #region Properties

    /// <summary>    
    /// Gets the upper left location of the grid's cell.
    /// </summary>
    [DataMember]
    public Location TopLeft
    {
      get
      {
        return this.topLeft;
      }
      // Private setters keep the cell fixed for callers while still letting the data contract
      // serializer assign the members.
      private set
      {
        this.topLeft = value;
      }
    }

    /// <summary>
    /// Gets the upper right location of the grid's cell.
    /// </summary>
    [DataMember]
    public Location TopRight
    {
      get
      {
        return this.topRight;
      }
      private set
      {
        this.topRight = value;
      }
    }

    /// <summary>
    /// Gets the lower right location of the grid's cell.
    /// </summary>
    [DataMember]
    public Location BottomRight
    {
      get
      {
        return this.bottomRight;
      }
      private set
      {
        this.bottomRight = value;
      }
    }

    /// <summary>
    /// Gets the lower left location of the grid's cell.
    /// </summary>
    [DataMember]
    public Location BottomLeft
    {
      get
      {
        return this.bottomLeft;
      }
      private set
      {
        this.bottomLeft = value;
      }
    }
    #endregion
  }
}
