namespace FendaVia.Influx.Users
{
    /// <summary>
    /// A row of the user group members table of the users database: a user's membership of a group.
    /// </summary>
    public class InfluxUserGroupMembersDatabase
    {
        public int Id { get; set; }

        public int GroupId { get; set; }

        public string UserName { get; set; }
    }
}
