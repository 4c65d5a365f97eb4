/*
 * State shared across one configuration import. It holds a working directory, an observable
 * collection of progress messages and the full set of entities, with calls that add, update or
 * delete entities. Messages are reported through it, and errors are appended one by one and
 * checked together by CheckForErrorsAndRaiseException.
 */
using System.Collections.ObjectModel;
using FendaVia.Em2s;

namespace FendaVia.Influx.Configuration;

public interface IConfigurationImportContext
{
    string WorkingDirectory { get; }
    ObservableCollection<string> ProgressMessages { get; }
    EntityBase[] AllEntities { get; }
    void AddEntity(EntityBase entity);
    void UpdateEntity(EntityBase entity);
    void DeleteEntity(EntityBase entity);
    void ReportMessage(string format, params object[] args);
    void AppendError(string message);
    void CheckForErrorsAndRaiseException();
}
