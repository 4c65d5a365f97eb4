namespace FendaVia.Influx.Users
{
    /// <summary>
    /// A row of the user groups table of the users database.
    /// </summary>
    public class InfluxUserGroupsDatabase
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
