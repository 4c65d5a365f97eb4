/*
 * Row of VersionedStringRepository keyed by Id plus StartConfigurationVersionId;
 * EndConfigurationVersionId is optional and not part of the key.
 */
namespace FendaVia.Influx.SpecializedRepositories
{
    using System;

    public class VersionedStringRepositoryDatabase
    {
        public Guid Id { get; set; }
        public int StartConfigurationVersionId { get; set; }
        public int? EndConfigurationVersionId { get; set; }
        public Guid? ParentId { get; set; }
        public string? RepositoryName { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? SerializedConfiguration { get; set; }
    }
}
