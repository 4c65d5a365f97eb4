/*
 * Grid of SpatialCellType values sized by rows and columns and serialized as a data contract. In
 * its binary array form, each element goes through the shared EnumArrayElementBinarySerializer
 * instance.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s.Collections;
using FendaVia.Influx;

namespace FendaVia.Em2s;

[DataContract(Name = "CellTypeSpatialData", Namespace = "http://schemas.influx.example/1.0.0")]
public sealed class CellTypeSpatialData : SpatialData<SpatialCellType>
{
    public CellTypeSpatialData(int rows, int columns)
        : base(rows, columns)
    {
        // Rows and columns must both be positive. These checks run only after the base constructor
        // has already received the counts.
        ContractUtils.Requires<ArgumentOutOfRangeException>(rows > 0);
        ContractUtils.Requires<ArgumentOutOfRangeException>(columns > 0);
    }

    protected override IArrayElementBinarySerializer<SpatialCellType> ArrayElementBinarySerializer => EnumArrayElementBinarySerializer<SpatialCellType>.Instance;
}
