/*
 * Keeps named string items under configuration version numbers. Each item has a name, description,
 * serialized configuration and optional parent. Each database row is valid from
 * StartConfigurationVersionId up to but not including EndConfigurationVersionId, or onward when
 * the end is null. Add opens a row at a version, Get returns the rows live at a version, and
 * Update and Delete either change the row in place when it began at that same version or close it
 * at that version so earlier versions keep seeing it. VersionedStringCriteria carries the query
 * filters, and the conversion helpers map between VersionedStringItem and the database row type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Influx.SpecializedRepositories.Sql;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// Filter passed to Get. The public constructor always sets VersionId, and the parent filter
    /// stays off until UseParentFilter is set.
    /// </summary>
    public class VersionedStringCriteria
    {
        public VersionedStringCriteria(int versionId, string repositoryName)
            : this(repositoryName)
        {
            this.VersionId = versionId;
        }

        private VersionedStringCriteria(string repositoryName)
        {
            this.RepositoryName = repositoryName;
            this.UseParentFilter = false;
        }

        public int? VersionId { get; private set; }
        
        public string RepositoryName { get; private set; }

        public bool UseParentFilter { get; set; }

        /// <summary>
        /// With UseParentFilter on, null or Guid.Empty selects items that have no parent.
        /// </summary>
        public Guid? ParentId { get; set; }
    }

    [DataContract(Namespace="http://schemas.fendavia.com/influx/1.0.0")]
    public class VersionedStringItem
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid? ParentId { get; set; }

        [DataMember]
        public string RepositoryName { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string SerializedConfiguration { get; set; }
    }

    public class VersionedStringRepository
    {
        private const string ConnectionStringName = "VersionedStringRepository";
        /// <summary>
        /// Static, so a registered context type applies to every instance; Activator.CreateInstance
        /// needs that type to have a public parameterless constructor.
        /// </summary>
        private static Type innerRepositoryType = null;

        public VersionedStringRepository()
        {
        }
        
        public static void RegisterObjectRepository<T>() where T : ISpecializedRepositoriesDataContext
        {
            innerRepositoryType = typeof(T);
        }

        /// <summary>
        /// Stamps the new row with versionId as its start; item.Id is copied as given, and a
        /// ParentId of Guid.Empty is stored as null.
        /// </summary>
        public void Add(int versionId, VersionedStringItem item)
        {
            using (ISpecializedRepositoriesDataContext repositoryContext = this.CreateDataContext())
            {
                VersionedStringRepositoryDatabase databaseItem = ConvertToItemDatabase(item);
                databaseItem.StartConfigurationVersionId = versionId;

                repositoryContext.VersionedStringRepository.Add(databaseItem);
                repositoryContext.SaveChanges();
            }
        }

        public VersionedStringItem[] Get(VersionedStringCriteria criteria)
        {
            using (ISpecializedRepositoriesDataContext repositoryDataContext = this.CreateDataContext())
            {
                IQueryable<VersionedStringRepositoryDatabase> query = repositoryDataContext.VersionedStringRepository.AsQueryable()
                    .Where(v => v.RepositoryName == criteria.RepositoryName);

                if (criteria.VersionId != null)
                {
                    int version = criteria.VersionId.Value;
                    // Live at a version means started at or before it and either never ended or
                    // ended after it: a row with start 3 and end 5 is returned for versions 3 and
                    // 4 but not 5.
                    query = query.Where(v =>
                        (v.StartConfigurationVersionId <= version && v.EndConfigurationVersionId == null) ||
                        (v.StartConfigurationVersionId <= version && v.EndConfigurationVersionId != null && v.EndConfigurationVersionId > version));
                }
                
                if (criteria.UseParentFilter)
                {
                    if (criteria.ParentId == null || criteria.ParentId == Guid.Empty)
                    {
                        query = query.Where(i => i.ParentId == null);
                    }
                    else
                    {
                        query = query.Where(i => i.ParentId == criteria.ParentId);
                    }
                }

                VersionedStringRepositoryDatabase[] databaseQueryResult = query.ToArray();
                VersionedStringItem[] result = databaseQueryResult.Select(i => ConvertToObjectItem(i)).ToArray();

                return result;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when no row with item.Id is live at versionId. If the first
        /// live row started at versionId it is edited in place. Otherwise every live open row with
        /// that Id is closed at versionId and saved, and then a new row starting at versionId is
        /// added. Example: an open row starting at 3 updated at 5 gets end 5 and a new row starts
        /// at 5, so Get at 4 returns the old content and Get at 5 the new one; a second Update at 5
        /// edits that new row.
        /// </summary>
        public void Update(int versionId, VersionedStringItem item)
        {
            using (ISpecializedRepositoriesDataContext repositoryContext = this.CreateDataContext())
            {
                List<VersionedStringRepositoryDatabase> items = FilterByVersion(versionId, item.Id, repositoryContext.VersionedStringRepository);

                if (items.Count == 0)
                {
                    throw new KeyNotFoundException($"Item not found {item.Id}");
                }

                VersionedStringRepositoryDatabase databaseItem = items.First();

                if (databaseItem.StartConfigurationVersionId == versionId)
                {
                    ConvertToItemDatabase(item, databaseItem);
                }
                else
                {
                    foreach (VersionedStringRepositoryDatabase i in items)
                    {
                        if (!i.EndConfigurationVersionId.HasValue)
                        {
                            i.EndConfigurationVersionId = versionId;
                        }
                    }

                    repositoryContext.SaveChanges();
                    
                    VersionedStringRepositoryDatabase databaseNewItem = ConvertToItemDatabase(item);
                    databaseNewItem.StartConfigurationVersionId = versionId;

                    repositoryContext.VersionedStringRepository.Add(databaseNewItem);
                }

                repositoryContext.SaveChanges();
            }
        }

        /// <summary>
        /// Uses the same lookup as Update but touches only the first live row. A row that began at
        /// versionId is removed outright; an older row is closed at versionId, so versions before
        /// it still return the item.
        /// </summary>
        public void Delete(int versionId, VersionedStringItem item)
        {
            using (ISpecializedRepositoriesDataContext repositoryContext = this.CreateDataContext())
            {
                List<VersionedStringRepositoryDatabase> items = FilterByVersion(versionId, item.Id, repositoryContext.VersionedStringRepository);

                if (items.Count == 0)
                {
                    throw new KeyNotFoundException($"Item not found {item.Id}");
                }

                VersionedStringRepositoryDatabase databaseItem = items.First();

                if (databaseItem.StartConfigurationVersionId == versionId)
                {
                    repositoryContext.VersionedStringRepository.Remove(databaseItem);
                }
                else
                {
                    databaseItem.EndConfigurationVersionId = versionId;
                }
            
                repositoryContext.SaveChanges();
            }
        }

        /// <summary>
        /// Applies the same live-at-version test as Get, but the IEnumerable parameter makes Where
        /// run with LINQ to Objects, so rows are enumerated in memory instead of being filtered by
        /// the query.
        /// </summary>
        private static List<VersionedStringRepositoryDatabase> FilterByVersion(int versionId, IEnumerable<VersionedStringRepositoryDatabase> items)
        {
            return items.Where(v =>
                    v.StartConfigurationVersionId <= versionId && v.EndConfigurationVersionId == null ||
                    v.StartConfigurationVersionId <= versionId && v.EndConfigurationVersionId != null && v.EndConfigurationVersionId > versionId)
                    .ToList();            
        }

        private static List<VersionedStringRepositoryDatabase> FilterByVersion(int versionId, Guid id, IEnumerable<VersionedStringRepositoryDatabase> items)
        {
            return FilterByVersion(versionId, items.Where(v => v.Id == id)).ToList();
        }

        private static VersionedStringRepositoryDatabase ConvertToItemDatabase(VersionedStringItem item)
        {
            VersionedStringRepositoryDatabase databaseItem = new VersionedStringRepositoryDatabase();
            ConvertToItemDatabase(item, databaseItem);

            return databaseItem;
        }
        
        /// <summary>
        /// Overwrites every mapped field of the target, Id included, but leaves the start and end
        /// versions alone; a Guid.Empty parent is stored as null to match the no-parent filter in
        /// Get.
        /// </summary>
        private static void ConvertToItemDatabase(VersionedStringItem item, VersionedStringRepositoryDatabase itemDatabase)
        {
            itemDatabase.Id = item.Id;
            itemDatabase.RepositoryName = item.RepositoryName;
            itemDatabase.Name = item.Name;
            itemDatabase.Description = item.Description;
            itemDatabase.SerializedConfiguration = item.SerializedConfiguration;

            if (item.ParentId != null && item.ParentId != Guid.Empty)
            {
                itemDatabase.ParentId = item.ParentId;
            }
            else
            {
                itemDatabase.ParentId = null; 
            }
        }

        private static VersionedStringItem ConvertToObjectItem(VersionedStringRepositoryDatabase itemDatabase)
        {
            VersionedStringItem item = new VersionedStringItem()
            {
                Id = itemDatabase.Id,
                RepositoryName = itemDatabase.RepositoryName,
                Name = itemDatabase.Name,
                Description = itemDatabase.Description,
                SerializedConfiguration = itemDatabase.SerializedConfiguration,
                ParentId = itemDatabase.ParentId,
            };

            return item;
        }

        /// <summary>
        /// Uses the registered type when one is set, otherwise the connection-string default; the
        /// caller disposes the returned context.
        /// </summary>
        private ISpecializedRepositoriesDataContext CreateDataContext()
        {
            if (innerRepositoryType != null)
            {
                return (ISpecializedRepositoriesDataContext)Activator.CreateInstance(innerRepositoryType);
            }

            return SpecializedRepository.CreateRepository(ConnectionStringName);
        }
    }
}
