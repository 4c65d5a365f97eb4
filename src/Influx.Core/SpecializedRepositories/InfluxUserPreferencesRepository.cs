/*
 * Stores per-user settings as rows keyed by login name and setting name, converting between
 * database rows and InfluxUserPreferences objects. Every public method opens its own data context
 * through CreateDataContext and disposes it before returning, so no context or tracked row
 * outlives a call. A factory passed to RegisterObjectRepository replaces the default context built
 * from the named connection string for all later calls on that instance.
 */
using System;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.SpecializedRepositories.Sql;

namespace FendaVia.Influx.SpecializedRepositories
{
    public class InfluxUserPreferencesRepository : IInfluxUserPreferencesRepository
    {
        private const string ConnectionStringName = "InfluxUserPreferencesRepository";
        private Func<ISpecializedRepositoriesDataContext> innerRepositoryInstanceFactory;

        public void RegisterObjectRepository(Func<ISpecializedRepositoriesDataContext> instance)
        {
            this.innerRepositoryInstanceFactory = instance;
        }

        /// <summary>
        /// Returns null when no row matches; SingleOrDefault throws if more than one row shares the
        /// login and setting pair.
        /// </summary>
        public InfluxUserPreferences GetInfluxUserPreferences(string loginName, string setting)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(loginName, "loginName");
            ValidationHelper.IsNotNullOrWhiteSpace(setting, "setting");

            using (ISpecializedRepositoriesDataContext dataContext = this.CreateDataContext())
            {
                InfluxUserPreferencesDatabase databaseObject = dataContext.InfluxUserPreferences.SingleOrDefault(c => c.LoginName == loginName && c.Setting == setting);

                if (databaseObject != null)
                {
                    return new InfluxUserPreferences()
                    {
                        LoginName = databaseObject.LoginName,
                        Setting = databaseObject.Setting,
                        Configuration = databaseObject.Configuration
                    };
                }

                return null;
            }
        }

        public System.Collections.Generic.IEnumerable<InfluxUserPreferences> GetInfluxUsersPreferences(string setting)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(setting, "setting");

            using (ISpecializedRepositoriesDataContext dataContext = this.CreateDataContext())
            {
                // AsEnumerable moves the Where into memory, so every preference row is read before
                // filtering; ToList materializes the results before the context is disposed.
                return dataContext.InfluxUserPreferences.AsEnumerable().Where(c => c.Setting == setting).Select(db => new InfluxUserPreferences(db)).ToList();
            }
        }

        /// <summary>
        /// Upsert on the login and setting pair: a missing row is created and added, an existing
        /// one gets its Configuration overwritten, and both paths end in one SaveChanges. Unlike
        /// the other methods, the input is not checked before use.
        /// </summary>
        public void SaveInfluxUserPreferences(InfluxUserPreferences preferences)
        {
            using (ISpecializedRepositoriesDataContext dataContext = this.CreateDataContext())
            {
                InfluxUserPreferencesDatabase databaseObject = dataContext.InfluxUserPreferences.SingleOrDefault(c => c.LoginName == preferences.LoginName && c.Setting == preferences.Setting);
                if (databaseObject == null)
                {
                    databaseObject = new InfluxUserPreferencesDatabase();
                    databaseObject.LoginName = preferences.LoginName;
                    databaseObject.Setting = preferences.Setting;
                    databaseObject.Configuration = preferences.Configuration;
                    dataContext.InfluxUserPreferences.Add(databaseObject);
                }

                databaseObject.Setting = preferences.Setting;
                databaseObject.Configuration = preferences.Configuration;
                dataContext.SaveChanges();
            }
        }

        /// <summary>
        /// Deleting a pair with no row is not an error; SaveChanges still runs with nothing to
        /// write.
        /// </summary>
        public void DeleteInfluxUserPreferences(string loginName, string setting)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(loginName, "loginName");
            ValidationHelper.IsNotNullOrWhiteSpace(setting, "setting");

            using (ISpecializedRepositoriesDataContext dataContext = this.CreateDataContext())
            {
                InfluxUserPreferencesDatabase databaseObject = dataContext.InfluxUserPreferences.SingleOrDefault(c => c.LoginName == loginName && c.Setting == setting);

                if (databaseObject != null)
                {
                    dataContext.InfluxUserPreferences.Remove(databaseObject);
                }

                dataContext.SaveChanges();
            }
        }

        /// <summary>
        /// Prefers the registered factory over the connection-string default; each returned context
        /// is owned and disposed by the caller's using block.
        /// </summary>
        private ISpecializedRepositoriesDataContext CreateDataContext()
        {
            if (this.innerRepositoryInstanceFactory != null)
            {
                return this.innerRepositoryInstanceFactory();
            }

            return SpecializedRepository.CreateRepository(ConnectionStringName);
        }
    }
}
