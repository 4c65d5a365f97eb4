using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
  /// <summary>
  /// Represents the index of a single cell belonging to a <see cref="SpatialGrid"/>.
  /// </summary>
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  public sealed class SpatialDataIndex
  {
    #region Fields
    /// <summary>
    /// Both fields are readonly, so an index never changes after construction.
    /// </summary>
    private readonly int column;
    private readonly int row;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of <see cref="SpatialDataIndex"/>.
    /// </summary>
    /// <param name="row">Row index.</param>
    /// <param name="column">Column index.</param>
    public SpatialDataIndex(int row, int column)
    {
      // Only negative values are rejected; upper bounds depend on the grid and are checked where
      // the index is used.
      ValidationHelper.IsGreaterOrEqualThan(row, 0);
      ValidationHelper.IsGreaterOrEqualThan(column, 0);
      this.row = row;
      this.column = column;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the column index.
    /// </summary>
    [DataMember]
    public int Column
    {
      get
      {
        return this.column;
      }
    }

    /// <summary>
    /// Gets the row index.
    /// </summary>
    [DataMember]
    public int Row
    {
      get
      {
        return this.row;
      }
    }
    #endregion
  }
}
