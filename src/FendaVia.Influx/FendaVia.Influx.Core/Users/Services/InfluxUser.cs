using System.Collections.Generic;
using FendaVia.Influx.Security;

namespace FendaVia.Influx.Users
{
    /// <summary>
    /// An Influx user as the user service hands it out and updates it: its name and its claims.
    /// </summary>
    public class InfluxUser
    {
        public string UserName { get; set; }

        public List<InfluxClaim> Claims { get; set; } = new List<InfluxClaim>();
    }
}
