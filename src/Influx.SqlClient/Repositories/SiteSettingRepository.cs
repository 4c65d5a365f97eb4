/*
 * Reads and writes per-site settings, each row scoped to the site's Id and a key name. Every call
 * opens its own data context and disposes it before returning, so nothing is batched across calls.
 * The typed GetValue overloads each read only their own column and fall back to the supplied
 * default; the SaveValue overloads upsert the row through GetOrCreateItem and commit at once.
 */
using System;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.SpecializedRepositories
{
    public class SiteSettingRepository
    {
        private const string ConnectionStringName = "SiteSettingRepository";
        private readonly SiteApplication site;
        /// <summary>
        /// When set, replaces the named connection for every later context.
        /// </summary>
        private Func<ISpecializedRepositoriesDataContext> innerRepositoryFactory;

        public SiteSettingRepository(SiteApplication site)
        {
            this.site = site;
        }

        public void RegisterObjectRepository(Func<ISpecializedRepositoriesDataContext> factory)
        {
            innerRepositoryFactory = factory;
        }


        public string GetValue(string key, string defaultValue)
        {
            using var repository = CreateDataContext();
            var item = repository.SiteSetting.SingleOrDefault(s => s.SiteId == site.Id && s.KeyName == key);
            // A stored string that is null, empty or whitespace counts as unset, so the default
            // comes back.
            return (item != null && !string.IsNullOrWhiteSpace(item.StringValue)) ? item.StringValue : defaultValue;
        }

        public int GetValue(string key, int defaultValue)
        {
            using var repository = CreateDataContext();
            var item = repository.SiteSetting.SingleOrDefault(s => s.SiteId == site.Id && s.KeyName == key);
            // No row, or a row whose IntValue is null because only other columns were saved, both
            // give the default.
            return item?.IntValue == null ? defaultValue : item.IntValue.Value;
        }

        public double GetValue(string key, double defaultValue)
        {
            using var repository = CreateDataContext();
            var item = repository.SiteSetting.SingleOrDefault(s => s.SiteId == site.Id && s.KeyName == key);
            return item?.DoubleValue == null ? defaultValue : item.DoubleValue.Value;
        }

        public bool GetValue(string key, bool defaultValue)
        {
            using var repository = CreateDataContext();
            var item = repository.SiteSetting.SingleOrDefault(s => s.SiteId == site.Id && s.KeyName == key);
            return item?.BoolValue == null ? defaultValue : item.BoolValue.Value;
        }

        public void SaveValue(string key, string value)
        {
            using var repository = CreateDataContext();
            // Only the column for this overload is written; values saved under the same key
            // through other overloads stay in their columns.
            GetOrCreateItem(repository, key).StringValue = value;
            repository.SaveChanges();
        }

        public void SaveValue(string key, int value)
        {
            using var repository = CreateDataContext();
            GetOrCreateItem(repository, key).IntValue = value;
            repository.SaveChanges();
        }

        public void SaveValue(string key, double value)
        {
            using var repository = CreateDataContext();
            GetOrCreateItem(repository, key).DoubleValue = value;
            repository.SaveChanges();
        }

        public void SaveValue(string key, bool value)
        {
            using var repository = CreateDataContext();
            GetOrCreateItem(repository, key).BoolValue = value;
            repository.SaveChanges();
        }

        private SiteSettingDatabase GetOrCreateItem(ISpecializedRepositoriesDataContext repository, string key)
        {
            // SingleOrDefault throws if the site has more than one row for the key. A new row is
            // added to the set before the caller sets its value, so the following SaveChanges
            // inserts it.
            var item = repository.SiteSetting.SingleOrDefault(s => s.SiteId == site.Id && s.KeyName == key);
            if (item == null)
            {
                item = new SiteSettingDatabase
                {
                    SiteId = site.Id,
                    KeyName = key
                };
                repository.SiteSetting.Add(item);
            }

            return item;
        }

        private ISpecializedRepositoriesDataContext CreateDataContext()
        {
            if (innerRepositoryFactory != null)
            {
                return innerRepositoryFactory();
            }

            // Without a registered factory, each call reads the "SiteSettingRepository" connection
            // string afresh.
            return SpecializedRepository.CreateRepository(ConnectionStringName);
        }
    }
}
