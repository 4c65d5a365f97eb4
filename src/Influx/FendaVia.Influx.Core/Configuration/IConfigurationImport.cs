/*
 * Imports configuration from file bytes into an import context, or updates one target entity from
 * them.
 */
namespace FendaVia.Influx.Configuration;

public interface IConfigurationImport
{
    void Import(IConfigurationImportContext context, byte[] fileContent);

    void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent);
}
