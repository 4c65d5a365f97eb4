namespace FendaVia.Influx.Entities.PerformanceIndicator
{
	#region Using Directives

using System;
using System.Runtime.Serialization;
using FendaVia.Influx.Execution.TasksManagement;
	#endregion

	/// <summary>
	/// Defines a run of a performance indicator.
	/// </summary>
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	public class RunParameters : TaskUserParameters
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="RunParameters"/> class.
		/// </summary>
		public RunParameters()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the run date.
		/// </summary>
		[DataMember]
		public DateTime TimeOfForecast { get; set; }

		#endregion
	}
}
