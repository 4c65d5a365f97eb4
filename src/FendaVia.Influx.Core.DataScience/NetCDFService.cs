namespace FendaVia.Influx.DataScience
{
    /// <summary>
    /// Reads and writes NetCDF files (classic and 64-bit offset formats).
    /// </summary>
    public class NetCDFService : INetCDFService
    {
        public INetCDFReader CreateReader(string fileName) => new NetCDFReader(fileName);

        public INetCDFWriter CreateWriter(string fileName, DimensionPattern dimensionPattern) => new NetCDFWriter(fileName, dimensionPattern);
    }
}
