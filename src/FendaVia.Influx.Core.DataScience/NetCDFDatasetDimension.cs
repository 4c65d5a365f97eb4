/*
 * Immutable description of one NetCDF dimension, giving its name, rank and length, all set once by
 * the constructor.
 */
namespace FendaVia.Influx.DataScience
{
    public class NetCDFDatasetDimension
    {
        public NetCDFDatasetDimension(string name, int rank, int length)
        {
            Name = name;
            Rank = rank;
            Length = length;
        }

        public string Name { get; private set; }

        public int Rank { get; private set; }

        public int Length { get; private set; }
    }
}
