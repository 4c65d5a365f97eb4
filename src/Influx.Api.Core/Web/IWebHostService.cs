namespace FendaVia.Influx
{
    public interface IWebHostService
    {
        void Start(string name, WebHostConfiguration configuration);

        void Stop(string name);
    }
}
