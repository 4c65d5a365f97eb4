/*
 * Describes one NetCDF variable by id, name, rank, element Type, attribute dictionary and
 * dimensions. The constructor stores the given dictionary and array references as they are, so
 * later changes to those objects show through these properties.
 */
namespace FendaVia.Influx.DataScience
{
    public class NetCDFVariable
    {
        public NetCDFVariable(int id, string name, int rank, Type dataType, Dictionary<string, object> attributes, NetCDFDatasetDimension[] dimensions)
        {
            ID = id;
            Name = name;
            Rank = rank;
            DataType = dataType;
            Attributes = attributes;
            Dimensions = dimensions;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }

        public int Rank { get; private set; }

        public Type DataType { get; private set; }

        public Dictionary<string, object> Attributes { get; private set; }

        public NetCDFDatasetDimension[] Dimensions { get; private set; }
    }
}
