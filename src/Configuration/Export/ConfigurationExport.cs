using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Configuration.Export
{
    /// <summary>
    /// One exported file of the configuration: its lines (the first one is the header) and its file name.
    /// </summary>
    public class ConfigurationExport
    {
        public ConfigurationExport(List<ConfigurationExportLine> lines, string fileName)
        {
            Lines = lines ?? new List<ConfigurationExportLine>();
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
        }

        public List<ConfigurationExportLine> Lines { get; }

        /// <summary>
        /// Gets the file name, without extension nor time stamp.
        /// </summary>
        public string FileName { get; }
    }
}
