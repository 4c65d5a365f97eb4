/*
 * Reads a NetCDF file. It lists the file's variables, returns its global attributes as string
 * pairs, and reads a named dataset. Every read method returns a four-dimensional double array,
 * whichever dimension count its name gives.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.DataScience;

public interface INetCDFReader
{
    IReadOnlyList<NetCDFVariable> GetDataSets();
    Dictionary<string, string> GetFileAttributes();
    double[,,,] ReadDataset1DValues(string datasetName);
    double[,,,] ReadDataset2DValues(string datasetName);
    double[,,,] ReadDataset3DValues(string datasetName);
    double[,,,] ReadDataset4DValues(string datasetName);
}
