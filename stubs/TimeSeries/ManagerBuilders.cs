// Stand-in for the Em2s platform's time-series manager builders (FendaVia.Em2s.Execution): what adding the
// time-series / forecast managers returns, to register the services they use (repository managers and
// options) for the entity store.
using Microsoft.Extensions.Options;

namespace FendaVia.Em2s.Execution
{
    public partial interface ITimeSeriesManagerBuilder
    {
        void RegisterEntityStoreService(Type contractType, Type implementationType);

        void RegisterEntityStoreService(Type contractType, object instance);

        void RegisterEntityStoreService<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
            => RegisterEntityStoreService(typeof(TService), typeof(TImplementation));

        void RegisterEntityStoreService<TService>(object instance)
            where TService : class
            => RegisterEntityStoreService(typeof(TService), instance);
    }

    public partial interface ITimeSeriesForecastDataManagerBuilder
    {
        void RegisterEntityStoreService(Type contractType, Type implementationType);

        void RegisterEntityStoreService(Type contractType, object instance);

        void RegisterEntityStoreService<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
            => RegisterEntityStoreService(typeof(TService), typeof(TImplementation));

        void RegisterEntityStoreService<TService>(object instance)
            where TService : class
            => RegisterEntityStoreService(typeof(TService), instance);
    }

    /// <summary>Options whose value is built by a configuration delegate.</summary>
    public static partial class DelegateConfigurableOptions
    {
        public static IOptions<TOptions> From<TOptions>(Action<TOptions> configure)
            where TOptions : class, new()
        {
            var value = new TOptions();
            configure?.Invoke(value);
            return Options.Create(value);
        }
    }
}
