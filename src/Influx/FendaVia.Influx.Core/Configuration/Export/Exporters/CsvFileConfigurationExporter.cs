/*
 * Turns a configuration export into CSV bytes. Each line's non-null cells are quoted when needed
 * and joined with the separator passed to the constructor, then written as one text line in UTF-8
 * into memory.
 */
using System.IO;
using System.Text;
using FendaVia.Em2s;

namespace FendaVia.Influx.Configuration.Export.Exporters;

internal class CsvFileConfigurationExporter
{
    public const string TimeStampFormat = "yyyyMMddHHmmssffff";
    public MimeType MimeType { get; } = new MimeType("text", "csv");

    private readonly string cellsSeparator;
    /// <summary>
    /// With Encoding.UTF8, StreamWriter writes a byte order mark at the start of the output.
    /// </summary>
    private readonly Encoding encoding = Encoding.UTF8;

    public CsvFileConfigurationExporter(string cellsSeparator)
    {
        this.cellsSeparator = cellsSeparator;
    }

    public byte[] ExportStream(ConfigurationExport export)
    {
        ValidationHelper.IsNotNull(export, nameof(export));

        using (MemoryStream memoryStream = new MemoryStream())
        {
            // The writer is disposed before ToArray so that its buffered text is flushed into the
            // memory stream, and ToArray still works after the stream is closed.
            using (StreamWriter streamWriter = new StreamWriter(memoryStream, encoding))
            {
                foreach (string line in export.Lines
                    .SelectNonNull(line => string.Join(cellsSeparator, line.Cells.SelectNonNull().Select(QuoteCell))))
                {
                    // WriteLine ends each row with Environment.NewLine.
                    streamWriter.WriteLine(line);
                }
            }
            return memoryStream.ToArray();
        }
    }

    /// <summary>A cell holding the separator, a quote or a line break is quoted, its quotes doubled, so that it stays one cell.</summary>
    private string QuoteCell(string cell)
        => cell.Contains(cellsSeparator) || cell.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0 ? "\"" + cell.Replace("\"", "\"\"") + "\"" : cell;
}
