using FendaVia.Em2s;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using FendaVia.Influx.Configuration;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Utils;

using FendaVia.Shapefile;

namespace FendaVia.Influx.Entities;

/// <summary>
/// <see cref="IConfigurationImport">Configuration import</see> for importing <see cref="GeographicArea" /> from shapefiles
/// </summary>
/// <seealso cref="FendaVia.Influx.Configuration.IConfigurationImport" />
internal class GeographicAreaImportService : IConfigurationImport
{
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    /// <summary>
    /// Contextual information about application
    /// </summary>
    private IConfigurationImportContext context;

    /// <summary>
    /// Parent entity of the imported areas
    /// </summary>
    private EntityBase parent;

    /// <summary>
    /// Initializes a new instance of the <see cref="GeographicAreaImportService" /> class.
    /// </summary>
    public GeographicAreaImportService() { }

    /// <summary>
    /// Create the given entity and its children
    /// </summary>
    /// <param name="context">Import context</param>
    /// <param name="fileContent">File content</param>
    public void Import(IConfigurationImportContext context, byte[] fileContent)
    {
        // Import state lives in fields read by the private Import. One instance must not run two
        // imports at the same time.
        this.context = context;
        // With no parent, no existing areas are selected. Every polygon is added as new and
        // nothing is deleted.
        parent = null;
        Import(fileContent);
    }

    /// <summary>
    /// Update the given entity and its children
    /// </summary>
    /// <param name="context">Import context</param>
    /// <param name="entityTargetId">Target entity that will be update</param>
    /// <param name="fileContent">File content</param>
    /// <exception cref="NotSupportedException">
    /// The target entity is null
    /// </exception>
    public void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent)
    {
        this.context = context;
        // Single throws when no entity, or more than one entity, carries the target id.
        parent = context.AllEntities.Single(e => e.Id == entityTargetId);

        if (parent is null)
        {
            throw new NotSupportedException();
        }

        Import(fileContent);
    }

    /// <summary>
    /// Perform import of <see cref="GeographicArea"/> using <paramref name="fileContent"/>
    /// </summary>
    /// <param name="fileContent">Shapefile zip file content</param>
    private void Import(byte[] fileContent)
    {
        var temporaryDirectory = InfluxEnvironment.CreateTemporaryDirectory();

        try
        {
            // This snapshot is taken before any change. It holds only the direct children of the
            // parent.
            var existingAreas = context.AllEntities.OfType<GeographicArea>()
                                       .Where(o => parent != null && o.Parent != null && o.Parent.Id == parent.Id)
                                       .ToArray();

            ExtractZipContent(fileContent, temporaryDirectory);

            var shapes                = ShapeHelper.GetShapes(temporaryDirectory);
            var projectionSystem      = ShapeHelper.GetProjectionSystem(temporaryDirectory);
            var importedGeograpicArea = new List<GeographicArea>();

            foreach (var shape in shapes)
            {
                var geometry = ShapeConverter.ToGeometry(shape, projectionSystem);

                // Shapes whose geometry is not a polygon are dropped without notice.
                if (geometry is Polygon polygon)
                {
                    var geographicArea = new GeographicArea
                                         {
                                             Name    = ShapeHelper.GetShapeName(shape),
                                             Polygon = polygon
                                         };

                    importedGeograpicArea.Add(geographicArea);
                }
            }

            // Deleting object if needed
            foreach (var area in existingAreas)
            {
                // Deletions run before additions. An existing area survives only if some imported
                // name, trimmed and compared case-insensitively, equals its stored name. For
                // example, " Zone A " keeps "zone a".
                if (importedGeograpicArea.FirstOrDefault(c => string.Equals(c.Name?.Trim(), area.Name, StringComparison.OrdinalIgnoreCase)) == null)
                {
                    context.DeleteEntity(area);
                }
            }

            // Adding or updating object
            foreach (var importedArea in importedGeograpicArea)
            {
                // The trimmed name is used only for matching. A newly added area keeps its name
                // exactly as read from the shape.
                var trimedName = importedArea.Name.Trim();

                var existingArea = existingAreas.FirstOrDefault(c => c.Name.Equals(
                                                    trimedName,
                                                    StringComparison.OrdinalIgnoreCase));

                if (existingArea == null)
                {
                    importedArea.Parent = parent;

                    context.AddEntity(importedArea);
                }
                else
                {
                    // Only the polygon is replaced and the stored name is kept. If the file holds
                    // duplicate names, each one updates the same area and the last polygon wins.
                    existingArea.Polygon = importedArea.Polygon;
                    context.UpdateEntity(existingArea);
                }
            }
        }
        catch (Exception e)
        {
            // The error is logged and then rethrown with its original stack trace. The finally
            // block still removes the temporary directory.
            TraceSource.TraceEvent(
                TraceEventType.Error,
                (int)TraceEventId.Import,
                e.Message);

            throw;
        }
        finally
        {
            Directory.Delete(temporaryDirectory, true);
        }
    }

    /// <summary>
    ///     Extract zip file content into "absolutePath" folder
    /// </summary>
    /// <param name="fileContent"> the raw content of the zip file </param>
    private void ExtractZipContent(byte[] fileContent, string directory)
    {
        // A UTC timestamp names the zip inside the fresh temporary directory, which the extraction
        // then fills.
        var absolutePath = Path.Combine(
            directory,
            $"{DateTime.UtcNow.ToString("yyyyMMddHHmmssfff")}.zip");

        File.WriteAllBytes(absolutePath, fileContent);

        ZipHelper.UnZipFile(absolutePath, directory);
    }
}
