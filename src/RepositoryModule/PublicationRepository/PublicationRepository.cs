/*
 * Provides the shared base for publication targets: each subclass implements SavePublication, and
 * CreateZipFile packs a publication folder into a single zip that ends up inside that same folder.
 */
namespace FendaVia.Influx {
    using System.IO;
    using System.Runtime.Serialization;
    using Microsoft.Extensions.Logging;

    [DataContract(Name="PublicationRepository", Namespace="http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class PublicationRepository {
        public abstract void SavePublication(PublicationBase publication, string publicationDirectory, string publicationName, ILogger<PublicationBase> logger);

        protected string CreateZipFile(string publicationDirectory, string publicationName) {
            // The archive is built in the temp folder first, so it cannot be swept into the very
            // directory it is compressing.
            string tempZipFileName = Path.Combine(Path.GetTempPath(), publicationName + ".zip");
            ZipHelper.ZipDirectory(tempZipFileName, publicationDirectory);
            string destinationZipFileName = Path.Combine(publicationDirectory, publicationName + ".zip");
            // File.Move throws if a zip with this name is already in the publication folder.
            File.Move(tempZipFileName, destinationZipFileName);
            return destinationZipFileName;
        }
    }
}
