/*
 * Declares a bulk lookup of users by name, plus deletion and upsert of one user's claims.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Users
{
    public interface IUserService
    {
        IEnumerable<InfluxUser> GetUsers(string[] userNames);
        void DeleteUserClaims(string userName);

        void UpsertUserClaims(InfluxUser user);
    }
}
