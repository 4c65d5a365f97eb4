using System;

namespace FendaVia.Influx
{
    /// <summary>
    /// The interface for the file asynchronous processor.
    /// </summary>
    public interface IAsyncFileProcessor : Execution.IService
    {
        /// <summary>
        /// Starts asynchronous process.
        /// </summary>
        /// <param name="taskName">The name of the task.</param>
        /// <param name="process">The process with a callback.</param>
        /// <returns>The AsyncFileProcessorTask instance.</returns>
        AsyncFileProcessorTask StartNew(string taskName, Func<System.Threading.CancellationToken, AsyncFileProcessorResult> process);

        /// <summary>
        /// Cancels the asynchronous process for the given identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        void Cancel(Guid id);

        /// <summary>
        /// Determines whether the process is terminated.
        /// </summary>
        /// <param name="id">The process identifier.</param>
        /// <returns>True if the process is terminated.</returns>
        bool IsTerminated(Guid id);

        /// <summary>
        /// Determines whether the specified id has result.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>True if this process has result.</returns>
        /// <remarks>This method can only be called if <see cref="IsTerminated"/> is true.</remarks>
        bool HasResult(Guid id);

        /// <summary>
        /// Gets the file, downloadable.
        /// </summary>
        /// <param name="id">The process identifier.</param>
        /// <returns>
        /// The file wrapped in a file stream.
        /// </returns>
        /// <remarks>This method can only be called if <see cref="IsTerminated"/> is true and <see cref="HasResult"/> is true.</remarks>
        AsyncFileProcessorResult GetFile(Guid id);
    }
}
