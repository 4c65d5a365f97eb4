/*
 * Turns raw file bytes into a DataImportedResult through one Parse call.
 */
namespace FendaVia.Influx
{
    public interface IFileParser
    {
        DataImportedResult Parse(byte[] content);
    }
}
