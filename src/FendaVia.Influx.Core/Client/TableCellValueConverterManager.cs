/*
 * Picks and runs the converter for a table cell by the exact full name of the cell's runtime type.
 * It uses the registrations gathered from dependency injection and falls back to the TableCell
 * converter.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
    internal class TableCellValueConverterManager : ITableCellValueConverterManager
    {
        private readonly ILogger<TableCellValueConverterManager> logger;
        private readonly ConcurrentDictionary<string, TableCellValueConverterRegistration> mapRegistrations = new ConcurrentDictionary<string, TableCellValueConverterRegistration>();

        public TableCellValueConverterManager(System.Collections.Generic.IEnumerable<TableCellValueConverterRegistration> converterRegistrations, ILogger<TableCellValueConverterManager> logger)
        {
            converterRegistrations.IsNotNull(nameof(converterRegistrations));
            this.logger = logger;

            // identify types with more than 1 converter and log the issue
            foreach (var group in converterRegistrations.GroupBy(c => c.CellType.FullName))
            {
                // Where several registrations share a cell type, the first one in the enumeration
                // is kept.
                mapRegistrations[group.Key] = group.First();

                if (group.Count() > 1)
                {
                    logger.LogWarning("You have defined several converters for the same cell type : {group.Key}; The first will be used");
                }
            }
        }

        public Task<ClientTableCell> ConvertAsync(TableCell cell, CancellationToken cancellationToken = default)
        {
            cell.IsNotNull(nameof(cell));
            // Lookup uses the full name of the exact runtime type. A subclass of a registered cell
            // type that has no registration of its own therefore gets the default converter, not
            // its base type's converter.
            return GetConverter(cell.GetType().FullName).ConvertAsync(cell, cancellationToken);
        }

        private ITableCellValueConverter GetConverter(string cellTypeName)
        {
            if (this.mapRegistrations.TryGetValue(cellTypeName, out var foundRegistration))
            {
                // The factory runs on every lookup, so the converter is fetched from the service
                // provider on each conversion.
                return foundRegistration.Factory();
            }
            this.logger.LogWarning("Converter with {group.Key} not found, using default converter.");
            if (this.mapRegistrations.TryGetValue(typeof(TableCell).FullName, out var defaultFoundRegistration))
            {
                return defaultFoundRegistration.Factory();
            }

            this.logger.LogError("Default Converter not found.");
            // Reached only when neither the cell type nor TableCell has a registration.
            throw new NotSupportedException($"Cannot find any converter to process type of table cell {cellTypeName}");
        }
    }
}
