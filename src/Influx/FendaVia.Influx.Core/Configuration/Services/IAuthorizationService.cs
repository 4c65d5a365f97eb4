/*
 * Returns the claims for a user name as a list.
 */
using FendaVia.Influx.Security;
using System.Collections.Generic;

namespace FendaVia.Influx.Configuration.Services;

public interface IAuthorizationService
{
    List<InfluxClaim> GetClaims(string userName);
}
