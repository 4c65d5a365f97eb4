using System;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Configuration;

/// <summary>
/// What the configuration screens call to import entities from a file: the import registered under a name in
/// <see cref="ConfigurationImportServiceRegistry"/> is run on the file, its <see cref="ImportContext"/> records the
/// entities it adds, updates and deletes, and they are saved into the current configuration when the import is
/// validated.
/// </summary>
public class ConfigurationImportService : IConfigurationImportService
{
    private readonly IConfigurationApplication configurationApplication;
    private IConfigurationImport import;
    private ImportContext importContext;

    public ConfigurationImportService(IConfigurationApplication configurationApplication)
    {
        this.configurationApplication = configurationApplication ?? throw new ArgumentNullException(nameof(configurationApplication));
    }

    /// <summary>
    /// Creates the import registered under <paramref name="profileName"/>.
    /// </summary>
    public void Initialize(string profileName)
    {
        import = ConfigurationImportServiceRegistry.Create(profileName)
                 ?? throw new ArgumentException("No configuration import is registered under the name '" + profileName + "'.", nameof(profileName));
        importContext = null;
    }

    /// <summary>
    /// Runs the import on the file, creating new entities; returns the messages it reported.
    /// </summary>
    public string StartImport(byte[] fileContent)
    {
        importContext = new ImportContext(configurationApplication);
        import.Import(importContext, fileContent);
        return string.Join(Environment.NewLine, importContext.ProgressMessages);
    }

    /// <summary>
    /// Runs the import on the file under the entity <paramref name="entityTargetId"/>; returns the messages it reported.
    /// </summary>
    public string StartUpdate(Guid entityTargetId, byte[] fileContent)
    {
        importContext = new ImportContext(configurationApplication);
        import.Update(importContext, entityTargetId, fileContent);
        return string.Join(Environment.NewLine, importContext.ProgressMessages);
    }

    /// <summary>
    /// Throws the errors the import appended, if any; otherwise adds, updates and deletes in the configuration of
    /// the current version what the import recorded, and saves it.
    /// </summary>
    public void ValidateImport()
    {
        importContext.CheckForErrorsAndRaiseException();

        IConfigurationRepository repository =
            configurationApplication.GetService<IConfigurationRepositoriesFactory>().CreateConfigurationRepositoryFromCurrentVersion();
        foreach (EntityBase entity in importContext.GetAddedEntities())
        {
            repository.Add(entity);
        }

        repository.Update(importContext.GetUpdatedEntities());
        repository.Delete(importContext.GetDeletedEntities());
        repository.SaveChanges();

        importContext = null;
    }
}
