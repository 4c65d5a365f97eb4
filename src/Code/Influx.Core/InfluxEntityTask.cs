/*
 * Defines an abstract task entity that owns two scalar series, one for execution faults and one
 * for performance. Each is held through a reference created as embedded in the constructor. Faults
 * are written as raw samples of 1 or 0 and appended as observed computes on a dispatcher. On save,
 * the fault series is created or deleted as an embedded series, and the performance series is
 * created again using the entity name.
 */
namespace FendaVia.Influx
{
	using FendaVia.Em2s;
	using FendaVia.Em2s.Configuration;
	using FendaVia.Em2s.TimeSeries;
	using FendaVia.Influx.Execution;
	using FendaVia.Influx.TimeSeries;
	using System;
	using System.Runtime.Serialization;
	using Lordetro.Em2s.Application.TimeSeries;

	[DataContract(Name = "InfluxEntityTask", Namespace = Consts.NamespaceUri )]
	public abstract class InfluxEntityTask : InfluxEntity
	{
		protected InfluxEntityTask()
		{
			ExecutionFaultTimeSeriesReference = new ScalarTimeSeriesReference( true );
			PerformanceTimeSeriesReference = new ScalarTimeSeriesReference( true );
			ExecutionFaultTimeSeries = new ScalarTimeSeries()
			{
				Name = SystemResourcesUI.ExecutionFaultTimeSeries,
				Source = new ModelScalarDataSource()
			};

			// Called here with null. OnSaveInfluxEntity calls it again with Name.
			this.PerformanceTimeSeriesReference.CreatePerformanceTimeSeries( null );
		}

		public ScalarTimeSeries ExecutionFaultTimeSeries
		{
			get => this.ExecutionFaultTimeSeriesReference.Instance;
			set => this.ExecutionFaultTimeSeriesReference.Instance = value;
		}

		public ScalarTimeSeries PerformanceTimeSeries
		{
			get => this.PerformanceTimeSeriesReference.Instance;
			set => this.PerformanceTimeSeriesReference.Instance = value;
		}

		[DataMember(Name = nameof( ExecutionFaultTimeSeries ) )]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ExecutionFaultTimeSeries))]
		[StandardInfluxQuantity( StandardQuantities.Fault )]
		protected ScalarTimeSeriesReference ExecutionFaultTimeSeriesReference { get; set; }

		[ConfigurationPersistable]
		[DataMember(Name = nameof( PerformanceTimeSeries ))]
		[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PerformanceTimeSeries))]
		protected ScalarTimeSeriesReference PerformanceTimeSeriesReference { get; set; }

		public void SaveModelFaultTimeSeries(DateTime time, bool fault, IComputeDispatcherFactory factory)
		{
			// The dispatcher is disposed when the method returns, after the compute has been
			// appended.
			using var dispatcher = factory.Create(this.Name);
			this.SaveModelFaultTimeSeries(time, fault, dispatcher);
		}

		public void SaveModelFaultTimeSeries(DateTime time, bool fault, IComputeDispatcher dispatcher )
		{
			// A fault of true is stored as 1 at time, and false as 0.
			var dataSample = InfluxDataSampleHelper.CreateRaw<double>( time, fault ? 1 : 0, true );
			this.ExecutionFaultTimeSeries.Source.SaveDataSample( dataSample );
			// The observed compute covers the single instant from time to time.
			dispatcher.AppendObservedCompute( time, time, this.ExecutionFaultTimeSeries );
		}

		protected override void OnValidate( IObjectValidationContext context )
		{
			base.OnValidate( context );

			context.CheckEntityReferenceIsNotNull( this, this.ExecutionFaultTimeSeriesReference );
		}

		protected override void OnSaveInfluxEntity( IInfluxEntitySaveChangesContext context )
		{
			base.OnSaveInfluxEntity( context );

			// Create/Update embedded time series
			this.ExecutionFaultTimeSeriesReference.CreateOrDeleteEmbeddedTimeSeries( SystemResourcesUI.ExecutionFaultTimeSeries, true );

			// Create or update the execution performance time series
			this.PerformanceTimeSeriesReference.CreatePerformanceTimeSeries( Name );
		}
	}
}
