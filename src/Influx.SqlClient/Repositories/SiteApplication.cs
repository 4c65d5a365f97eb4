namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// A site (installation) of the application: its settings are stored under its id.
    /// </summary>
    public class SiteApplication
    {
        public SiteApplication(int id, string name = null)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }
    }
}
