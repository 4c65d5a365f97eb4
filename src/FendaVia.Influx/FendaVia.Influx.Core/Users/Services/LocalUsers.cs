namespace FendaVia.Influx.Users
{
    /// <summary>
    /// A row of the local users table of the users database.
    /// </summary>
    public class LocalUsers
    {
        public int Id { get; set; }

        public string UserName { get; set; }
    }
}
