namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Contract when a modelExecutionName needs files to run.
    /// </summary>
    public interface IRemoteModelExecution
    {
        /// <summary>
        /// Download the data of a remote directory
        /// </summary>
        /// <returns>Files needed for modelExecution.</returns>
        byte[] GetRemoteDirectoryContent();
    }
}
