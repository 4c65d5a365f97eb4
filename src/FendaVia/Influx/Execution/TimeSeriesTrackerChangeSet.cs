/*
 * Groups the time-series changes recorded for one owner and simulation, and can write them out as
 * a delimited text file for diagnosis. The change list is kept as given, and the same list is read
 * both by the diagnostic writer and by the helper that derives a compute interval from it.
 */
using FendaVia.Diagnostics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FendaVia.Influx.Execution;

public class TimeSeriesTrackerChangeSet
{
    /// <summary>
    /// Default name that callers can pass to WriteDiagnosticFile, which itself accepts any path.
    /// </summary>
    public const string TrackerDiagnosticFileName = @"timeserieschanges.txt";

    public TimeSeriesTrackerChangeSet(Guid ownerId, int simulationId, IReadOnlyList<TimeSeriesTrackerChange> changes)
    {
        OwnerId = ownerId;
        SimulationId = simulationId;
        Changes = changes;
    }

    public Guid OwnerId { get; private set; }
    public int SimulationId { get; private set; }
    public IReadOnlyList<TimeSeriesTrackerChange> Changes { get; private set; }

    public void WriteDiagnosticFile(string fileName)
    {
        var sb = new StringBuilder();
        // The current culture supplies both the column separator and the date format, so the
        // file's layout follows the machine's regional settings; the separator may be a comma on
        // one machine and a semicolon on another.
        var culture = CultureInfo.CurrentCulture;
        sb.AppendLine(string.Join(culture.TextInfo.ListSeparator, "Time series ID",
                                                                  "Time series Name",
                                                                  "Parent",
                                                                  "SimulationId",
                                                                  "UTC start time",
                                                                  "UTC end time"));
        foreach (var change in Changes)
        {
            // A series without a parent gets an empty column, so every row keeps the six fields of
            // the header.
            string parent = string.Empty;
            if (change.TimeSeries.Parent != null)
                parent = change.TimeSeries.Parent.ToString();

            sb.AppendLine(string.Join(culture.TextInfo.ListSeparator, change.TimeSeries.Id,
                                                                      change.TimeSeries.Name,
                                                                      parent,
                                                                      SimulationId,
                                                                      change.StartTime.ToString(culture),
                                                                      change.EndTime.ToString(culture)));
        }

        // The whole text is built in memory before the existing file is removed and written as
        // UTF-8, so the file is only touched once every row is formatted.
        PathHelper.DeleteFileIfExists(fileName);
        File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
    }
}
