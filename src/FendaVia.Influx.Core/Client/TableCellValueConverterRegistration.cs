/*
 * Pairs a table-cell type with a factory for its converter. The generic subclass takes CellType
 * from TCell, so the lookup key matches the converter's typed input.
 */
using System;

namespace FendaVia.Influx.Client
{
	internal class TableCellValueConverterRegistration
	{
		protected TableCellValueConverterRegistration(Type cellType, Func<ITableCellValueConverter> factory)
		{
			CellType = cellType;
			Factory = factory;
		}

		public Type CellType { get; }

		public Func<ITableCellValueConverter> Factory { get; }
	}

	internal class TableCellValueConverterRegistration<TCell, TClientCell, TConverter> : TableCellValueConverterRegistration where TCell : TableCell where TClientCell : ClientTableCell where TConverter : TableCellValueConverter<TCell, TClientCell>
	{
		public TableCellValueConverterRegistration(Func<TConverter> factory) : base(typeof(TCell), factory)
		{
		}
	}
}
