/*
 * Collects named export definitions and turns a query for some of them into one download. Register
 * and GetAvailableExports manage a dictionary keyed by name. DownloadExportsResult runs each
 * requested definition over the execution store's current entities and flattens the exports.
 * GetResults then shapes the answer: an empty query gives an empty result, exactly one export
 * gives a single CSV, and anything else gives a zip of CSV entries, all produced by the shared
 * exporter.
 */
using Microsoft.Extensions.Logging;
using FendaVia.Influx.Configuration.Export.Exporters;
using FendaVia.Influx.Execution;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FendaVia.Influx.Configuration.Export
{
    public class ConfigurationExportManager : IConfigurationExportManager
    {
        private readonly IExecutionEntityStore executionEntityStore;
        private readonly ILogger<ConfigurationExportManager> logger;
        private readonly CsvFileConfigurationExporter exporter = new CsvFileConfigurationExporter(";");

        private readonly Dictionary<string, IConfigurationEntityExportDefinition> configurationEntityExportDefinitions =
            new Dictionary<string, IConfigurationEntityExportDefinition>();

        public ConfigurationExportManager(IExecutionEntityStore executionEntityStore, ILogger<ConfigurationExportManager> logger)
        {
            this.executionEntityStore = executionEntityStore;
            this.logger = logger;
        }

        public IConfigurationExportManager Register(string name, IConfigurationEntityExportDefinition definition)
        {
            // A name registered again replaces the earlier definition instead of throwing, so the
            // last registration wins. Returning this lets registrations be chained.
            if (this.configurationEntityExportDefinitions.ContainsKey(name))
            {
                this.configurationEntityExportDefinitions[name] = definition;
            }
            else
            {
                this.configurationEntityExportDefinitions.Add(name, definition);
            }

            return this;
        }

        public IEnumerable<ConfigurationExportInfo> GetAvailableExports()
        {
            // The Select is deferred, so the list reflects the registrations present when the
            // caller enumerates it.
            return this.configurationEntityExportDefinitions.Keys.Select(key => new ConfigurationExportInfo() { Name = key });
        }

        public AsyncFileProcessorResult DownloadExportsResult(ConfigurationExportQuery query)
        {
            if (query.Names.Length == 0)
            {
                return GetResultWithNoFile();
            }

            // Every requested name must be registered, because the dictionary indexer throws
            // KeyNotFoundException otherwise. One definition may yield several exports, so two
            // names can produce three files.
            var configurationExport = query.Names.SelectMany(name => this.configurationEntityExportDefinitions[name].Export(executionEntityStore.Entities))
                                           .ToArray();

            return GetResults(configurationExport);
        }


        private AsyncFileProcessorResult GetResultWithNoFile()
        {
            return new AsyncFileProcessorResult("empty", string.Empty, Array.Empty<byte>());
        }

        private AsyncFileProcessorResult GetResults(ConfigurationExport[] configurationExports)
        {
            // The count is of exports, not names. A single name whose definition yields two
            // exports goes to the zip, and so does a query whose definitions yield no exports at
            // all.
            if (configurationExports.Count() == 1)
            {
                return GetResultWithMonoFile(configurationExports[0]);
            }

            return GetResultWithMultipleFiles(configurationExports);
        }

        private AsyncFileProcessorResult GetResultWithMonoFile(ConfigurationExport configurationExport)
        {
            return new AsyncFileProcessorResult(
                configurationExport.FileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".csv",
                exporter.MimeType.FullName,
                exporter.ExportStream(configurationExport));
        }

        private AsyncFileProcessorResult GetResultWithMultipleFiles(ConfigurationExport[] configurationExports)
        {
            using (var zipArchive = ZipHelper.CreateInfluxZipArchive(new MemoryStream()))
            {
                foreach (var configurationExport in configurationExports)
                {
                    zipArchive.AddEntryToStreamInfluxZipArchive(
                        configurationExport.FileName + "_" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".csv",
                        exporter.ExportStream(configurationExport));
                }

                // Each entry name and the zip name read DateTime.Now separately, so their stamps
                // can differ slightly. The content is taken before the using block disposes the
                // archive.
                return new AsyncFileProcessorResult("export_" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".zip", "application/zip",
                    zipArchive.DisposeInfluxZipArchiveAndGetContent());
            }
        }
    }
}
