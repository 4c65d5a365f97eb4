/*
 * Subclass that hands back the base execution's model already typed as TModel; the cast throws if
 * the base holds another model type.
 */
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Execution
{
    public class ModelExecution<TModel> : ModelExecution where TModel : Model
    {
        public ModelExecution()
        {
        }

        public ModelExecution(string subDirectoryName)
            : base(subDirectoryName)
        {
        }

        public new TModel Model
        {
            get { return (TModel)base.Model; }
        }
    }
}
