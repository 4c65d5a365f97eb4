/*
 * Delivers a publication to a configured local folder, creating that folder when it is absent. It
 * then moves into it either a zip of the publication or the whole publication folder.
 */
namespace FendaVia.Influx {
    using System.IO;
    using System.Runtime.Serialization;
    using Microsoft.Extensions.Logging;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    [DataContract(Namespace="http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "PublicationRepositoryLocalDirectory")]
    public class PublicationRepositoryLocalDirectory : PublicationRepository {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "CompressPublication")]
        public bool CompressPublication {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Directory")]
        public string Directory {
            get;
            set;
        }

        public override void SavePublication(PublicationBase publication, string publicationDirectory, string publicationName, ILogger<PublicationBase> logger) {
            if (!System.IO.Directory.Exists(Directory)) {
                System.IO.Directory.CreateDirectory(Directory);
            }

            if (CompressPublication) {
                string zipFileName = CreateZipFile(publicationDirectory, publicationName);

                // The zip is first created inside publicationDirectory and then moved out. For a
                // publicationName of daily, it ends up as daily.zip in Directory, and File.Move
                // throws if that file is already there.
                File.Move(zipFileName, Path.Combine(Directory, Path.GetFileName(zipFileName)));
            } else {
                // Moves the folder itself, so publicationDirectory no longer exists afterwards;
                // its new path is Directory combined with publicationName.
                System.IO.Directory.Move(publicationDirectory, Path.Combine(Directory, publicationName));
            }

            logger.LogInformation("Publication " + publication.Name + " went successfully");
        }
    }
}
