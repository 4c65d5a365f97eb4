/*
 * Starts and stops web hosts, each addressed by a name.
 */
namespace FendaVia.Influx
{
    public interface IWebHostService
    {
        void Start(string name, ApplicationConfiguration.InfluxWebHostConfiguration configuration);

        void Stop(string name);
    }
}
