using System;
using System.Runtime.Serialization;
using FendaVia.Em2s.Collections;
using FendaVia.Influx;

namespace FendaVia.Em2s
{
  /// <summary>
  /// Represents a collection of data associated to a geographical grid
  /// </summary>
  /// <typeparam name="T">Type of data</typeparam>
  [DataContract(Name = "SpatialDataOf{0}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  public abstract class SpatialData<T>
  {
    #region Fields
    /// <summary>
    /// Only these bytes are written; data is not a data member and travels through them.
    /// </summary>
    [DataMember(Name = "SerializedData")]
    private byte[] serializedData;

    private T[,] data;
    #endregion

    #region Methods

    /// <summary>
    /// Gets an object used to encapsulate serialization operations on the binary representation of T.
    /// </summary>
    protected abstract IArrayElementBinarySerializer<T> ArrayElementBinarySerializer { get; }

    /// <summary>
    /// Initializes an instance of <see cref="SpatialData{T}"/>.
    /// </summary>
    /// <param name="rows">Number of rows in the grid.</param>
    /// <param name="columns">Number of columns in the grid.</param>
    internal SpatialData(int rows, int columns)
    {
      // Rows and Columns come from the array, so both sizes must be positive. DeserializeData may
      // later replace the array with one of a different size.
      ContractUtils.Requires<ArgumentOutOfRangeException>(rows > 0);
      ContractUtils.Requires<ArgumentOutOfRangeException>(columns > 0);

      data = new T[rows, columns];
    }

    /// <summary>
    /// Gets the number of rows in the grid.
    /// </summary>
    public int Rows
    {
      get 
      { 
        return data.GetLength(0);
      }
    }

    /// <summary>
    /// Gets the number of columns in the grid.
    /// </summary>
    public int Columns
    {
      get
      {
        return data.GetLength(1);
      }
    }

    /// <summary>
    /// Gets or sets the value associated to the cell at the specified row and column.
    /// </summary>
    /// <param name="row">Row index.</param>
    /// <param name="column">Column index.</param>
    public T this[int row, int column]
    {
      get
      {
        ValidationHelper.IsBetween(row, 0, this.Rows);
        ValidationHelper.IsBetween(column, 0, this.Columns);

        return data[row, column];
      }

      set
      {
        ValidationHelper.IsBetween(row, 0, this.Rows);
        ValidationHelper.IsBetween(column, 0, this.Columns);

        data[row, column] = value;
      }
    }

    /// <summary>
    /// Gets the value associated to the cell at the specified <see cref="SpatialDataIndex"/>.
    /// </summary>
    /// <param name="index">Cell's <see cref="SpatialDataIndex"/>.</param>
    public T Get(SpatialDataIndex index)
    {
      ValidationHelper.IsNotNull(index);
      
      ContractUtils.Requires<ArgumentOutOfRangeException>(index.Row >= 0 && index.Row <= this.Rows);
      ContractUtils.Requires<ArgumentOutOfRangeException>(index.Column >= 0 && index.Column <= this.Columns);

      return this[index.Row, index.Column];
    }

    /// <summary>
    /// Uses the element serializer supplied by the subclass, and the same serializer must read the
    /// bytes back.
    /// </summary>
    internal byte[] SerializeData()
    {
      return this.data.BinarySerialize(this.ArrayElementBinarySerializer);
    }

    internal void DeserializeData(byte[] data)
    {
      ValidationHelper.IsNotNull(data);      
      this.data = (T[,])ArrayHelper.BinaryDeserialize<T>(data, this.ArrayElementBinarySerializer);
    }
    #endregion

    #region Serialization

    /// <summary>
    /// The bytes are filled just before writing and cleared right after, so no copy outlives one
    /// serialization.
    /// </summary>
    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
      this.serializedData = SerializeData();
    }

    [OnSerialized]
    private void OnSerialized(StreamingContext context)
    {
      this.serializedData = null;
    }

    /// <summary>
    /// The data contract serializer does not run constructors, so data is set only here. A payload
    /// without SerializedData fails the not-null check in DeserializeData.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
      this.DeserializeData(this.serializedData);
      this.serializedData = null;
    }
    #endregion    
  }
}
