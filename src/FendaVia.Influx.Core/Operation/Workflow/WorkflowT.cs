/*
 * Runs a three-stage pipeline. DataGetter fetches raw data, DataProcessor formats it, and
 * DataSaver stores the result through the operation repository taken from the execution context's
 * service provider. The generic parameters make each stage's output type match the next stage's
 * input.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Operation
{
    /// <summary>
    /// The serializer fills {0} and {1} with the data contract names of the type arguments, so
    /// Workflow&lt;string, double&gt; gets the contract name Workflowstringdouble.
    /// </summary>
    [DataContract(Name = "Workflow{0}{1}", Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public abstract class Workflow<TRawData, TFormattedData> : WorkflowBase
    {
        public Workflow()
        {
        }

        public Workflow(DataGetterBase<TRawData> dataGetter, DataProcessorBase<TRawData, TFormattedData> dataProcessor, DataSaverBase<TFormattedData> dataSaver)
        {
            DataGetter = dataGetter;
            DataProcessor = dataProcessor;
            DataSaver = dataSaver;
        }

        [DataMember]
        [ConfigurationPersistable]
#pragma warning disable CS0618
        [LocalizableDisplayName(typeof(Connector.OperationConnectorResources), "DataGetter")]
#pragma warning restore CS0618
        public DataGetterBase<TRawData> DataGetter { get; set; }

        [DataMember]
        [ConfigurationPersistable]
#pragma warning disable CS0618
        [LocalizableDisplayName(typeof(Connector.OperationConnectorResources), "DataProcessor")]
#pragma warning restore CS0618
        public DataProcessorBase<TRawData, TFormattedData> DataProcessor { get; set; }

        /// <summary>
        /// Unlike the other two stages, DataSaver is not a data member, so data contract
        /// serialization skips it.
        /// </summary>
        [ConfigurationPersistable]
        public DataSaverBase<TFormattedData> DataSaver { get; set; }

        /// <summary>
        /// All three stages must be set before this runs, because the parameterless constructor
        /// leaves them null.
        /// </summary>
        public override void Run(SystemTimeZone systemTimeZone, IInfluxTaskExecutionContext context)
        {
            var entityStore = context.EntityStore;
            var repo = context.ServiceProvider.GetService<IOperationRepository>();

            TRawData rawData = DataGetter.Get(systemTimeZone, entityStore);
            TFormattedData formattedData = DataProcessor.Process(rawData);
            DataSaver.Save(formattedData, repo);
        }
    }
}
