// Stand-in for the maker's rainfall models (another product, whose engines are not rebuilt): a sub-catchment
// rainfall model that keeps one output (raw and net rain series) per sub-catchment of its catchment collection,
// and a rain-area rainfall model that gives the inputs configured on it. Their own simulation is not rebuilt:
// the series they feed are written by whoever runs them. Built on the module, whose model types they derive from.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;

namespace Lordetro.Aquadvanced.Models
{
    /// <summary>
    /// A rainfall model of a catchment collection: one <see cref="OldRainfallCoreModelOutput"/> per sub-catchment,
    /// completed when the model is saved.
    /// </summary>
    [DataContract(Namespace = "http://schemas.lordetro.example/aquadvanced/models/1.0.0")]
    public class CatchmentRainfallModel : OldRainfallModel<OldRainfallCoreModelOutput>
    {
        /// <inheritdoc />
        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
        {
            return EntitiesHelper.GetDescendantTimeSeries(this, entityStore).ToList();
        }

        /// <inheritdoc />
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            CompleteEntityConfiguration(context);
        }
    }

    /// <summary>A rainfall model of rain areas, whose inputs are those configured on it.</summary>
    [DataContract(Namespace = "http://schemas.lordetro.example/aquadvanced/models/1.0.0")]
    public class AreaRainfallModel : InfluxRainfallModel
    {
        public AreaRainfallModel()
        {
            Inputs = new List<AreaRainfallInput>();
        }

        [DataMember]
        [ConfigurationPersistable]
        public List<AreaRainfallInput> Inputs { get; set; }

        /// <inheritdoc />
        public override RainfallInput[] GetInputs(IInfluxEntitySaveChangesContext context)
        {
            return Inputs.ToArray<RainfallInput>();
        }

        /// <inheritdoc />
        public override RainfallInput[] GetInputs(IExecutionEntityStore entityStore)
        {
            return Inputs.ToArray<RainfallInput>();
        }
    }

    /// <summary>An input of an <see cref="AreaRainfallModel"/> (a rain source the model reads).</summary>
    [DataContract(Namespace = "http://schemas.lordetro.example/aquadvanced/models/1.0.0")]
    public class AreaRainfallInput : RainfallInput
    {
    }
}
