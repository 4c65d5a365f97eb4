/*
 * Declares a writer that takes no arguments and returns its output as a string.
 */
namespace FendaVia.Influx.Utils
{
    public interface IObjectWriter
    {
        string Write();
    }
}
