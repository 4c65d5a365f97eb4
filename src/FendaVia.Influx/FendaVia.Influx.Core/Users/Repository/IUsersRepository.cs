/*
 * Declares an internal, disposable Entity Framework Core unit of work over local users, user
 * groups and group members, whose changes are committed through SaveChanges.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace FendaVia.Influx.Users
{
    internal interface IUsersRepository : IDisposable
    {
        DbSet<LocalUsers> LocalUsers { get; }
        DbSet<InfluxUserGroupMembersDatabase> UserGroupMembers { get; }
        DbSet<InfluxUserGroupsDatabase> UserGroups { get; }

        int SaveChanges();
    }
}
