using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Configuration;

/// <summary>
/// Context of a configuration import run against the configuration application: it sees the configuration's entities
/// and records the entities the import adds, updates and deletes (the caller applies them), its progress messages and
/// its errors.
/// </summary>
public class ImportContext : IConfigurationImportContext
{
    private readonly EntityBase[] configurationEntities;
    private readonly List<EntityBase> added = new List<EntityBase>();
    private readonly List<EntityBase> updated = new List<EntityBase>();
    private readonly List<EntityBase> deleted = new List<EntityBase>();
    private readonly List<string> errors = new List<string>();
    private string workingDirectory;

    public ImportContext(IConfigurationApplication configurationApplication)
    {
        if (configurationApplication == null)
        {
            throw new ArgumentNullException(nameof(configurationApplication));
        }

        var repository = configurationApplication.TryGetService(typeof(IConfigurationRepository)) as IConfigurationRepository;
        configurationEntities = repository?.GetAll() ?? Array.Empty<EntityBase>();
        ProgressMessages = new ObservableCollection<string>();
    }

    /// <summary>
    /// Gets a temporary directory for the import's files (created on first use).
    /// </summary>
    public string WorkingDirectory => workingDirectory ??= InfluxEnvironment.CreateTemporaryDirectory();

    public ObservableCollection<string> ProgressMessages { get; }

    /// <summary>
    /// Gets the configuration's entities as the import leaves them: with the added ones, without the deleted ones.
    /// </summary>
    public EntityBase[] AllEntities => configurationEntities.Concat(added).Except(deleted).ToArray();

    public void AddEntity(EntityBase entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        deleted.Remove(entity);
        if (!added.Contains(entity))
        {
            added.Add(entity);
        }
    }

    public void UpdateEntity(EntityBase entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        if (!added.Contains(entity) && !updated.Contains(entity))
        {
            updated.Add(entity);
        }
    }

    public void DeleteEntity(EntityBase entity)
    {
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        updated.Remove(entity);
        if (!added.Remove(entity) && !deleted.Contains(entity))
        {
            deleted.Add(entity);
        }
    }

    public void ReportMessage(string format, params object[] args)
    {
        ProgressMessages.Add(args == null || args.Length == 0 ? format : string.Format(System.Globalization.CultureInfo.CurrentCulture, format, args));
    }

    public void AppendError(string message)
    {
        errors.Add(message);
    }

    /// <summary>
    /// Throws when errors were appended, with all of them.
    /// </summary>
    public void CheckForErrorsAndRaiseException()
    {
        if (errors.Count > 0)
        {
            throw new InvalidOperationException(string.Join(Environment.NewLine, errors));
        }
    }

    public EntityBase[] GetAddedEntities() => added.ToArray();

    public EntityBase[] GetUpdatedEntities() => updated.ToArray();

    public EntityBase[] GetDeletedEntities() => deleted.ToArray();
}
