/*
 * Starts configuration imports, or updates of one target entity, from raw file bytes.
 */
namespace FendaVia.Influx.Configuration;

public interface IConfigurationImportService
{
    void Initialize(string profileName);

    string StartImport(byte[] fileContent);

    string StartUpdate(Guid entityTargetId, byte[] fileContent);

    void ValidateImport();
}
