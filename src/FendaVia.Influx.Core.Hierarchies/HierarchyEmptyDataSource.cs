/*
 * Defines a DataSource subtype whose only addition is a settable localizable Name.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using Lordetro.Em2s.Application.TimeSeries;
using DataSource = Lordetro.Em2s.Application.TimeSeries.DataSource;

using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    [ExcludeFromCodeCoverage]
    public class HierarchyEmptyDataSource : DataSource
    {
        public LocalizableString Name { get; set; }
    }
}
