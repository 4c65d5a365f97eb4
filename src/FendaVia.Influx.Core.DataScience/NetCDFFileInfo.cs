namespace FendaVia.Influx.DataScience
{
    /// <summary>
    /// Metadata structure for the NetCDF file.
    /// </summary>
    public class NetCDFFileInfo
    {
        /// <summary>
        /// Gets or sets the full name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        public string URI { get; set; }

        /// <summary>
        /// Gets or sets the NC file version.
        /// </summary>
        public int Version { get; set; }
    }
}
