namespace FendaVia.Influx.Entities
{
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.TimeSeries;

    /// <summary>
    /// Represents a hydrology model.
    /// </summary>
    /// <typeparam name="TOutput">Type of the output.</typeparam>
    [DataContract(Name = "HydrologyModelOf{0}", Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    public abstract class HydrologyModel<TOutput> : HydrologyModel
        where TOutput : HydrologyModelOutput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HydrologyModel{TOutput}"/> class.
        /// </summary>
        protected HydrologyModel()
        {
        }

        /// <summary>
        /// Gets the outputs.
        /// </summary>
        /// <param name="entities">The objects.</param>
        /// <returns>The outputs.</returns>
        public TOutput[] GetOutputs(IEnumerable<IEntityBase> entities)
        {
            // Every TOutput passed in is expected to have a Parent. Matching is by Id, not by
            // instance.
            return entities.OfType<TOutput>().Where(o => o.Parent!.Id == this.Id).ToArray();
        }

        /// <summary>
        /// Gets the outputs.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <returns>The outputs.</returns>
        public TOutput[] GetOutputs(IConfigurationRepository repository)
        {
            var criteria = new ObjectCriteria();
            // Filtering by type and parent Id is done by the repository. Every result is then cast
            // to TOutput.
            criteria.Types.Add(typeof(TOutput));
            criteria.Properties.Add(new ObjectPropertyCriteria("Parent", ObjectPropertyOperatorCriteria.Equal, Id));
            return repository.Get(criteria).Cast<TOutput>().ToArray();
        }
    }
}
