/*
 * Widget that shows a table, with export settings. The parameterless constructor leaves Context
 * unset, while the other passes the context through Widget.
 */
namespace FendaVia.Influx.Client
{
    /// <summary>
    /// The widget which display a table.
    /// </summary>
    public class TableWidget : Widget
    {
        public TableWidget() : base()
        { }

        public TableWidget(IClientCompositionContext context) : base(context)
        { }

        public string ExportFileName { get; set; }

        public string DefaultExportValue { get; set; }

        public string ShowExportDataButton { get; set; }
    }
}
