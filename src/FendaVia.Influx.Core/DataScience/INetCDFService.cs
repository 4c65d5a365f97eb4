/*
 * Factory for NetCDF readers and writers on a file name; writers also take a dimension pattern.
 */
namespace FendaVia.Influx.DataScience;

public interface INetCDFService
{
    INetCDFReader CreateReader(string fileName);
    INetCDFWriter CreateWriter(string fileName, DimensionPattern dimensionPattern);
}
