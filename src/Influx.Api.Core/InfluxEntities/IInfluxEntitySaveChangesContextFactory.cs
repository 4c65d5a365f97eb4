/*
 * Wraps an IEntitySavingContext into the richer Influx save-changes context.
 */
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx
{
    public interface IInfluxEntitySaveChangesContextFactory
    {
        IInfluxEntitySaveChangesContext GetContext(IEntitySavingContext context);
    }
}
