using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx
{
	/// <summary>
	/// Async file processor
	/// </summary>
	public class AsyncFileProcessor : IAsyncFileProcessor, IService
	{
		#region Private Constants

		/// <summary>
		/// Expiration delay in seconds 
		/// </summary>
		private readonly int expirationDelayInSeconds = 60;

		/// <summary>
		/// Trace source
		/// </summary>
		private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

		/// <summary>
		/// Sync object
		/// </summary>
		private readonly object sync = new();

		#endregion

		#region Private Properties
		/// <summary>
		/// Instances list task
		/// </summary>
		private readonly List<TaskInstance> instances = [];

		/// <summary>
		/// Cancelation token
		/// </summary>
		private readonly CancellationTokenSource cancellationTokenSource = new();

		/// <summary>
		/// Background tasks
		/// </summary>
		private Task backgroundTasks;

		/// <summary>
		/// Loop delay
		/// </summary>
		private readonly int loopDelay = 10 * 1000;
		#endregion

		#region Lifecycle

		/// <summary>
		/// Start
		/// </summary>
		public void Start() => backgroundTasks = Task.Factory.StartNew(() => CleanupBackgroundTask());

		/// <summary>
		/// Stop
		/// </summary>
		public void Stop()
		{
			// Running instances are only signalled here; each stops when its process observes the
			// token. Wait below waits for the cleanup loop only, not for the file tasks.
			lock (sync)
			{
				foreach (var instance in instances.Where(i => i.IsRunning))
				{
					instance.Cancel();
				}
			}

			cancellationTokenSource.Cancel();

			backgroundTasks.Wait();

			backgroundTasks = null;
		}
		#endregion

		#region IAsyncFileProcessorService Members

		/// <summary>
		/// Start new
		/// </summary>
		/// <param name="taskName">Task name</param>
		/// <param name="process">Process</param>
		/// <returns>Result</returns>
		public AsyncFileProcessorTask StartNew(string taskName, Func<System.Threading.CancellationToken, AsyncFileProcessorResult> process)
		{
			lock (sync)
			{
				// The instance is started and added under the lock, so no lookup can see its id
				// before it is stored.
				TaskInstance instance = new(taskName, process);

				// Start task
				instance.Execute();

				// Store instance
				instances.Add(instance);

				return new AsyncFileProcessorTask(instance.Id);
			}
		}

		/// <summary>
		/// Cancel
		/// </summary>
		/// <param name="id">Identifier</param>
		public void Cancel(System.Guid id)
		{
			lock (sync)
			{
				// Ids come from Guid.NewGuid, so at most one entry is expected to match.
				var instance = instances.SingleOrDefault(t => t.Id == id);
				if (instance is not null)
				{
					instance.Cancel();
					// The instance is removed at once, so later lookups for this id report not
					// terminated and no result, even while the process is still running.
					instances.Remove(instance);
				}
			}
		}

		/// <summary>
		/// Is terminated
		/// </summary>
		/// <param name="id">Identifier</param>
		/// <returns>True if yes false otherwise</returns>
		public bool IsTerminated(System.Guid id)
		{
			lock (sync)
			{
				var instance = instances.SingleOrDefault(t => t.Id == id);
				// An unknown id reports false, including one already fetched, cancelled or
				// expired.
				if (instance is not null)
				{
					// Return if the task has done or cancelled
					return !instance.IsRunning;
				}
			}

			// Task has not yet started
			return false;
		}

		/// <summary>
		/// Has result
		/// </summary>
		/// <param name="id">Identifier</param>
		/// <returns>True if yes false otherwise</returns>
		public bool HasResult(Guid id)
		{
			lock (sync)
			{
				var instance = instances.SingleOrDefault(t => t.Id == id);
				// Result stays null if the process threw or returned null. Such an instance only
				// leaves the list through Cancel or cleanup.
				if (instance is not null)
				{
					// Return if the task has file content
					return instance.Result is not null;
				}
			}

			// Task has not yet started
			return false;
		}

		/// <summary>
		/// Get file
		/// </summary>
		/// <param name="id">Identifier</param>
		/// <returns>File result or null if not available</returns>
		public AsyncFileProcessorResult GetFile(System.Guid id)
		{
			lock (sync)
			{
				var instance = instances.SingleOrDefault(t => t.Id == id);
				if (instance is not null)
				{
					// A result can be fetched only once; the instance is removed here, so a second
					// call returns null.
					if (instance.Result is not null)
					{
						// Remove from collection
						instances.Remove(instance);

						return instance.Result;
					}
				}
			}

			// Task has not yet started
			return null;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Cleanup background task
		/// </summary>
		private void CleanupBackgroundTask()
		{
			// WaitOne returns true once Stop cancels the token, which ends the loop. Otherwise it
			// times out after loopDelay (10 s) and a sweep runs.
			while (!cancellationTokenSource.Token.WaitHandle.WaitOne(loopDelay))
			{
				try
				{
					lock (sync)
					{
						// Only finished instances whose EndTime is more than 60 s old are dropped.
						// An instance ending at time t goes at the first sweep after t+60 s, so at
						// most about 70 s later.
						var toRemove = instances.Where(i => !i.IsRunning).Where(i => i.EndTime < DateTime.UtcNow.AddSeconds(-expirationDelayInSeconds)).ToList();

						instances.RemoveItems(toRemove);
					}
				}
				catch (Exception exception)
				{
					// The error is logged and the loop continues, so one failed sweep does not
					// stop later cleanup.
					TraceSource.TraceError("Async file background error in cleanup method " + exception.Message);
					TraceSource.TraceError(exception.ToString());
				}
			}
		}
		#endregion

		#region Nested Types
		/// <summary>
		/// Task instance
		/// </summary>
		private class TaskInstance
		{
			#region Private Properties
			/// <summary>
			/// Task
			/// </summary>
			private Task task;

			/// <summary>
			/// Task name
			/// </summary>
			private readonly string taskName;

			/// <summary>
			/// Process
			/// </summary>
			private readonly Func<System.Threading.CancellationToken, AsyncFileProcessorResult> process;

			/// <summary>
			/// Cancelation token
			/// </summary>
			private readonly CancellationTokenSource cancellationTokenSource = new();
			#endregion

			#region Constructors
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="taskName">Task name</param>
			/// <param name="process">Process</param>
			public TaskInstance(string taskName, Func<CancellationToken, AsyncFileProcessorResult> process)
			{
				// Store
				this.taskName = taskName;
				this.process = process;

				// By default
				Id = Guid.NewGuid();
				IsRunning = true;
				StartTime = System.DateTime.UtcNow;
				// MaxValue keeps an instance out of the expiry check until the continuation sets
				// the real end time.
				EndTime = System.DateTime.MaxValue;
			}
			#endregion

			#region Public Properties
			/// <summary>
			/// Identifier
			/// </summary>
			public Guid Id { get; private set; }

			/// <summary>
			/// Result
			/// </summary>
			public AsyncFileProcessorResult Result { get; private set; }

			/// <summary>
			/// Is running
			/// </summary>
			public bool IsRunning { get; private set; }

			/// <summary>
			/// Start time
			/// </summary>
			public DateTime StartTime { get; private set; }

			/// <summary>
			/// End time
			/// </summary>
			public DateTime EndTime { get; private set; }
			#endregion

			#region Public Methods

			/// <summary>
			/// Execute
			/// </summary>
			public void Execute()
			{
				// Get this culture
				CultureInfo parentCulture = CultureInfo.CurrentCulture;
				// Both cultures are captured on the calling thread, because the pool thread
				// running the task may carry another culture.
				CultureInfo parentUICulture = CultureInfo.CurrentUICulture;

				// Start analyze task
				task = Task.Factory.StartNew(() =>
				{
					// Get culture from the task (should reset) otherwise the configuration it uses the culture from task pool causing a potential crash when serializing data
					CultureInfo culture = CultureInfo.CurrentCulture;
					CultureInfo uiCulture = CultureInfo.CurrentUICulture;

					// Force culture
					CultureInfo.CurrentCulture = parentCulture;
					CultureInfo.CurrentUICulture = parentUICulture;

					TraceSource.TraceVerbose("Starting file processing task '" + taskName + "'");

					// Exceptions are logged and swallowed, leaving Result null. The continuation
					// still marks the instance as finished.
					try
					{
						// Execute the file processing
						Result = process.Invoke(cancellationTokenSource.Token);

						TraceSource.TraceVerbose("End of file processing '" + taskName + "'");
					}
					catch (Exception exception)
					{
						TraceSource.TraceError("Async file error of '" + taskName + "' : " + exception.Message);
						TraceSource.TraceError(exception.ToString());
					}
					finally
					{
						// Restore culture
						CultureInfo.CurrentCulture = culture;
						// The cultures are restored so the pool thread does not keep the caller's
						// culture for later work.
						CultureInfo.CurrentUICulture = uiCulture;
					}
				}).ContinueWith(t =>
				{
					// Flag is not more running
					IsRunning = false;

					// Set end-time
					EndTime = DateTime.UtcNow;
				});
			}

			/// <summary>
			/// Cancel
			/// </summary>
			public void Cancel()
			{
				// This only signals the token; IsRunning stays true until the process returns.
				cancellationTokenSource.Cancel();
			}
			#endregion
		}
		#endregion
	}
}
