/*
 * Synchronizes a catchment collection's sub-catchments with a zipped shapefile. Update writes the
 * bytes to a temporary directory, and LoadZipContent unzips them and fills the shapes and
 * projection fields. ConvertShapeToCatchment then turns each named shape into a Catchment in WGS
 * coordinates. Update matches the results to the existing sub-catchments by name, then deletes,
 * adds or updates entities through the import context. The two fields are shared between these
 * steps, so LoadZipContent must run before the conversion.
 */
namespace FendaVia.Influx.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using FendaVia.Em2s;
    using FendaVia.Influx.Configuration;
    using FendaVia.Influx.Entities.ReceivingWater;
    using FendaVia.Influx.Utils;
    using FendaVia.Shapefile;
    using FendaVia.Influx.Spatial;

    using static FendaVia.Em2s.ValidationHelper;

    /// <summary>
    /// Provides means to import catchment from a shapefile.
    /// </summary>
    internal class CatchmentImportService : ICatchmentImportService, IConfigurationImport
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
        private readonly IShapeFileReader shapeFileReader;
        private Shape[] shapes;
        private ProjectionSystem projection;

        /// <summary>
        /// Initializes a new instance of the <see cref="CatchmentImportService"/> class.
        /// </summary>
        public CatchmentImportService()
            : this(new ShapeFileReader())
        { }

        /// <summary>
        /// Takes the reader as a parameter so another IShapeFileReader can be supplied; the public
        /// constructor passes a ShapeFileReader.
        /// </summary>
        internal CatchmentImportService(IShapeFileReader shapeFileReader)
        {
            this.shapeFileReader = shapeFileReader;
        }

        /// <summary>
        /// Imports the specified points.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="fileContent">Content of the points file.</param>
        public void Import(IConfigurationImportContext context, byte[] fileContent)
            => throw new NotSupportedException();

        /// <summary>
        /// Deletes the subcatchments missing from the file, adds the new ones
        /// and replaces the points of the existing ones.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="entityTargetId">The entity target identifier.</param>
        /// <param name="fileContent">Content of the points file.</param>
        public void Update(IConfigurationImportContext context, Guid entityTargetId, byte[] fileContent)
        {
            IsNotNull(context);
            IsNotNull(fileContent);

            // Single throws unless exactly one CatchmentCollection carries the target id.
            var catchment = context.AllEntities.OfType<CatchmentCollection>().Single(m => m.Id == entityTargetId);
            var subcatchments = catchment.GetSubCatchments(context.AllEntities).ToList();
            var tempDirectory = InfluxEnvironment.CreateTemporaryDirectory();
            try
            {
                LoadZipContent(fileContent, tempDirectory);
                // The reported count covers every shape read, including unnamed ones that the
                // conversion then skips.
                context.ReportMessage(EntitiesResources.CatchementsFound, this.shapes.Length);

                var catchments = ConvertShapeToCatchment();
                // Names match case-insensitively, with only the file's name trimmed. A file shape
                // named "North " keeps an existing "north", while an existing sub-catchment with
                // no counterpart in the file is deleted.
                foreach (var subCatchment in subcatchments)
                {
                    if (catchments.FirstOrDefault(c => subCatchment.Name.Equals(c.Name.Trim(), StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        context.DeleteEntity(subCatchment);
                    }
                }

                foreach (var catchmenttmp in catchments)
                {
                    var trimedName = catchmenttmp.Name.Trim();
                    // When the file holds two shapes with the same trimmed name, both reach this
                    // lookup. For an existing match, the second overwrites the points written by
                    // the first; otherwise both are added.
                    var existingSubCatchmentAtThisPOint = subcatchments.FirstOrDefault(c => c.Name.Equals(trimedName, StringComparison.OrdinalIgnoreCase));
                    if (existingSubCatchmentAtThisPOint == null)
                    {
                        catchmenttmp.Parent = catchment;
                        context.AddEntity(catchmenttmp);
                    }
                    else
                    {
                        // Points are replaced in place, so the existing entity keeps its id and
                        // its other settings.
                        existingSubCatchmentAtThisPOint.Points.Clear();
                        existingSubCatchmentAtThisPOint.Points.AddRange(catchmenttmp.Points);
                        context.UpdateEntity(existingSubCatchmentAtThisPOint);
                    }
                }
            }
            finally
            {
                // Runs both on success and on any exception, removing the unzipped files
                // recursively.
                Directory.Delete(tempDirectory, true);
            }
        }

        private List<Catchment> ConvertShapeToCatchment()
        {
            var catchmentPointsCollection = new List<Catchment>();
            foreach (var shape in this.shapes)
            {
                var catchmentPointName = ShapeHelper.GetShapeName(shape);
                // Shapes without a usable name cannot be matched to sub-catchments and are left
                // out.
                if (!String.IsNullOrWhiteSpace(catchmentPointName))
                {
                    TraceSource.TraceVerbose(
                        StringHelper.FormatCurrentCulture(
                            EntitiesResources.LoadingShapeDefinition,
                            catchmentPointName));
                    var vertices = ShapeHelper.GetShapeVertices(shape);
                    // Only the first vertex array of each shape is used as the outline.
                    var points = vertices[0];
                    var catchment = new Catchment { Name = catchmentPointName };
                    for (int i = 0; i < points.Length; i++)
                    {
                        // Each projected point is converted with the projection read from the
                        // archive, which LoadZipContent must already have set.
                        var wsg = projection.ConvertToWgs(points[i].X, points[i].Y);
                        catchment.Points.Add(new Location(wsg.Latitude, wsg.Longitude));
                    }

                    catchmentPointsCollection.Add(catchment);
                }
            }

            return catchmentPointsCollection;
        }

        private void LoadZipContent(byte[] fileContent, string directory)
        {
            var zipFile = Path.Combine(directory, "catchs.zip");
            File.WriteAllBytes(zipFile, fileContent);
            ZipHelper.UnZipFile(zipFile, directory);

            // Files are searched in all subdirectories, and the first match for each extension is
            // used if the archive holds several.
            var allFiles = Directory.EnumerateFiles(directory, "*.*", System.IO.SearchOption.AllDirectories);
            var shapeFullPath = allFiles.FirstOrDefault(f => f.EndsWith(".shp", StringComparison.OrdinalIgnoreCase));
            var projFileFullPath = allFiles.FirstOrDefault(f => f.EndsWith(".proj", StringComparison.OrdinalIgnoreCase));

            if (string.IsNullOrEmpty(shapeFullPath))
            {
                throw new FileNotFoundException(EntitiesResources.MissingShapeFile);
            }

            if (string.IsNullOrEmpty(projFileFullPath))
            {
                throw new FileNotFoundException(EntitiesResources.MissingProjFile);
            }

            this.shapes = this.shapeFileReader.Read(shapeFullPath);

            // A readable shapefile with no shapes is rejected like a missing one.
            if (this.shapes == null || this.shapes.Length == 0)
            {
                throw new InvalidDataException(EntitiesResources.MissingShapeFile);
            }

            var proj = File.ReadAllText(projFileFullPath);

            // Only projection text beginning with "+proj=" is accepted, as a Proj4 definition; any
            // other text does not set a projection here.
            if (proj.StartsWith("+proj=", StringComparison.OrdinalIgnoreCase))
            {
                this.projection = new ProjectionSystem { Proj4 = proj };
            }

            if (this.projection == null)
            {
                throw new InvalidDataException(EntitiesResources.InvalidProjectionString);
            }
        }
    }
}
