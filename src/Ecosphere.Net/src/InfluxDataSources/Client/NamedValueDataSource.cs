using System.Collections.Generic;
using System.Threading.Tasks;

using FendaVia.Influx.Execution;
using FendaVia.Em2s;

using Lordetro.Em2s.Application.TimeSeries;


namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Defines the base class for data source that provides named values
    /// </summary>
    /// <remarks>
    /// This descends from <see cref="DataSource"/> and inherits an implementation of <see cref="IXmlConfigurable"/>, it is serialized With.
    /// </remarks>
    public abstract class NamedValueDataSource
        : DataSource, INamedValueDataSource
    {
        /// <summary>
        /// Asynchronously Returns the data
        /// </summary>
        /// <param name="context">The <see cref="IInfluxDataSourceContext"/></param>
        /// <param name="query">The <see cref="WebNamedValuesQuery"/></param>
        /// <returns>An enumerable containing <see cref="ClientNamedValue"/></returns>
        public abstract Task<IEnumerable<ClientNamedValue>> GetDataAsync(IInfluxDataSourceContext context, WebNamedValuesQuery query);
    }
}
