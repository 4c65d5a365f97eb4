using System;

namespace FendaVia.Influx
{
	/// <summary>
	/// File processor task
	/// </summary>
	public class AsyncFileProcessorTask
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public AsyncFileProcessorTask(Guid id)
		{
			// Only the id is kept; all state lookups go through the processor by this id.
			Id = id;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Identifier
		/// </summary>
		public Guid Id { get; private set; }
		#endregion
	}
}
