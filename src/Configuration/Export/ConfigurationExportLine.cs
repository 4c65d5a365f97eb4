using System.Collections.Generic;

namespace FendaVia.Influx.Configuration.Export
{
    /// <summary>
    /// One line of an exported configuration file: its cells, in column order.
    /// </summary>
    public class ConfigurationExportLine
    {
        public ConfigurationExportLine(List<string> cells)
        {
            Cells = cells ?? new List<string>();
        }

        public List<string> Cells { get; }
    }
}
