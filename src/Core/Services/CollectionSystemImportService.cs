/*
 * Imports collection systems from a zipped shapefile, either as new top-level entries or as a
 * replacement for the children of an existing entity. Both entry points go through
 * ProcessFileContent, which unzips into a temporary directory, turns each polygon shape into a
 * CollectionSystem named after the shape, and then reconciles those against the existing children.
 * Children with no matching shape name are deleted, matched ones get the new geometry, and the
 * rest are added. The temporary directory is removed whether the import succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Spatial.GeoJson;
using FendaVia.Influx.Utils;

namespace FendaVia.Influx.Services
{
    internal class CollectionSystemImportService : IConfigurationImport
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public void Import(IConfigurationImportContext context, [NotNull] byte[] fileContent)
        {
            ProcessFileContent(context, fileContent);
        }

        public void Update(IConfigurationImportContext context, Guid entityTargetId, [NotNull] byte[] fileContent)
        {
            // SingleOrDefault returns null for an unknown id, which is handled below, and throws
            // if more than one entity shares the id.
            EntityBase target = context.AllEntities.SingleOrDefault(e => e.Id == entityTargetId);
            if (target == null)
            {
                string error = $"The entity with id {entityTargetId} couldn't be found.";
                TraceSource.TraceError(error);
                throw new NotSupportedException(error);
            }

            ProcessFileContent(context, fileContent, target);
        }

        private void ProcessFileContent(IConfigurationImportContext context, [NotNull] byte[] fileContent, EntityBase parent = null)
        {
            // Scratch directory for the unzipped shapefile; the finally block deletes it
            // recursively on success and on failure alike.
            string tempDirecotry = InfluxEnvironment.CreateTemporaryDirectory();

            try
            {
                IEnumerable<CollectionSystem> existingZone = new List<CollectionSystem>();

                if (parent != null)
                {
                    // Only collection systems whose parent is the update target are candidates for
                    // matching; for a plain import the list stays empty, so every polygon shape is
                    // added as new.
                    existingZone = context.AllEntities.OfType<CollectionSystem>().Where(o => (o.Parent != null) && o.Parent.Id == parent.Id);
                }

                ExtractZipContent(fileContent, tempDirecotry); // 1. Dezip file
                var shapes = ShapeHelper.GetShapes(tempDirecotry);      // 2. get shape list from file 
                var projectionSystem = ShapeHelper.GetProjectionSystem(tempDirecotry);

                var collectionSystemFromShapeFile = new List<CollectionSystem>();
                foreach (var shape in shapes) // 4.1. iterate on shape list
                {
                    // The as-cast drops any shape whose geometry is not a Polygon, so shapes of
                    // other geometry kinds never become collection systems.
                    var geometry = ShapeConverter.ToGeometry(shape, projectionSystem) as Polygon;
                    if (geometry != null)
                    {
                        var collection = new CollectionSystem
                        {
                            Name = ShapeHelper.GetShapeName(shape),
                            SerializedGeometry = GeoJsonSerializer.Serialize(geometry),
                        };
                        collectionSystemFromShapeFile.Add(collection);
                    }
                }

                foreach (var existingCollection in existingZone) // 3. Delete unused collection systems
                {
                    // An existing child is deleted when no shape has its name after trimming and
                    // ignoring case; for example ' Zone A' in the store matches 'zone a' in the
                    // file and is kept.
                    if (collectionSystemFromShapeFile.FirstOrDefault(c => c.Name.Trim().Equals(existingCollection.Name.Trim(), StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        context.DeleteEntity(existingCollection);
                    }
                }

                foreach (var newCollection in collectionSystemFromShapeFile)
                {
                    // Trim shape name to restore if text trimed in shapefile.
                    string trimedName = newCollection.Name.Trim();
                    // Uses the same trimmed, case-insensitive rule as the deletion pass, so a kept
                    // entity is updated rather than added again.
                    var collectionFoundDb = existingZone.FirstOrDefault(c => c.Name.Trim().Equals(trimedName, StringComparison.OrdinalIgnoreCase));
                    // 4.2. Search by zone name in ZoneCollectionSystem in DB
                    if (collectionFoundDb == null)
                    {
                        // 4.3. if not exist, create and add new ZoneCollectionSystem
                        newCollection.Parent = parent;
                        // New entities are attached to the update target, or have no parent during
                        // a plain import.
                        context.AddEntity(newCollection);
                    }
                    else
                    {
                        // 4.3. else update ZoneCollectionSystem
                        collectionFoundDb.SerializedGeometry = newCollection.SerializedGeometry;
                        // Only the geometry is copied; the stored name and the other properties of
                        // the matched entity stay as they were.
                        context.UpdateEntity(collectionFoundDb);
                    }
                }
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 1, exception.Message);
                // The bare throw rethrows with the original stack trace after the message has been
                // logged.
                throw;
            }
            finally
            {
                Directory.Delete(tempDirecotry, true);
            }
        }

        private void ExtractZipContent(byte[] fileContent, string directory)
        {
            // The archive is named by the UTC time down to the millisecond (yyyyMMddHHmmssfff) and
            // is written into the same directory it is extracted into.
            var filePath = Path.Combine(directory, $"{DateTime.UtcNow.ToString("yyyyMMddHHmmssfff")}.zip");
            File.WriteAllBytes(filePath, fileContent);
            ZipHelper.UnZipFile(filePath, directory);

        }
    }
}
