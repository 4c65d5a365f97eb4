/*
 * Registers table-cell converters with the service collection. Each converter is added itself,
 * together with a singleton registration that ties its cell type to a factory resolving the
 * converter from the provider on demand.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Runtime;

namespace FendaVia.Influx.Client
{
	public static class TableCellValueConverterExtensions
	{
		public static IServiceCollection RegisterTableCellValueConverter<TCell, TClientCell, TConverter>(this IServiceCollection serviceCollection) where TCell : TableCell where TClientCell : ClientTableCell where TConverter : TableCellValueConverter<TCell, TClientCell>
		{
			serviceCollection.AddVersioned<TConverter>();
			serviceCollection.AddSingleton<TableCellValueConverterRegistration>(serviceProvider => new TableCellValueConverterRegistration<TCell, TClientCell, TConverter>(() => serviceProvider.GetRequiredService<TConverter>()));
			return serviceCollection;
		}

		internal static IServiceCollection RegisterTableCellConverterManager(this IServiceCollection serviceCollection)
		{
			serviceCollection.AddSingleton<ITableCellValueConverterManager, TableCellValueConverterManager>();
			// This TableCell registration is the fallback the manager uses for cell types that
			// have no converter of their own.
			serviceCollection.RegisterTableCellValueConverter<TableCell, ClientTableCell, DefaultTableCellValueConverter>();
			return serviceCollection;
		}
	}
}
