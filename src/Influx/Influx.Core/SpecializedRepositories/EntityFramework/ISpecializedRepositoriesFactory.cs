/*
 * Creates data contexts; each one is disposable, so the caller disposes it after use.
 */
namespace FendaVia.Influx.SpecializedRepositories
{
    public interface ISpecializedRepositoriesFactory
    {
        ISpecializedRepositoriesDataContext CreateDataContext();
    }
}
