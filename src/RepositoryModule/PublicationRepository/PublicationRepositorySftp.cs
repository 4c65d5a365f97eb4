/*
 * Uploads a zipped publication over SFTP through UdSftpProvider, to a URI built from Address plus
 * the zip's file name. Failures are logged as critical and swallowed, so SavePublication does not
 * report an error to its caller.
 */
namespace FendaVia.Influx {
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using Microsoft.Extensions.Logging;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.Diagnostics;

    [DataContract(Namespace="http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "PublicationRepositorySFtp")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class PublicationRepositorySftp : FileTransferProtocolRepository {
        public override void SavePublication(PublicationBase publication, string publicationDirectory, string publicationName, ILogger<PublicationBase> logger) {
            try {
                string zipFileName = this.CreateZipFile(publicationDirectory, publicationName);

                // Upload errors are caught inside UploadFileSafely, so this catch handles zip
                // creation, URI building and opening the file.
                this.UploadFileSafely(zipFileName, logger);
            } catch (Exception e) {
                logger.LogCritical(e, "Zip creation failure");
            }
        }

        private void UploadFileSafely(string zipFileName, ILogger<PublicationBase> logger) {
            var uri = new Uri(new Uri(Address), Path.GetFileName(zipFileName));
            // Credentials are always built, even when UserName is empty.
            NetworkCredential credentials = new NetworkCredential(this.UserName, this.Password);
            // FileMode.Open requires the zip to exist. The stream is closed after the upload
            // attempt whether or not it succeeded.
            using (var localFile = new FileStream(zipFileName, FileMode.Open)) {
                var provider = new UdSftpProvider(credentials);
                try {
                    provider.UploadFile(uri, localFile);
                    logger.LogInformation($"File {zipFileName} uploaded successfully to {uri} using SFTP");
                } catch (Exception e) {
                    logger.LogCritical(e, "Upload failure");
                }
            }
        }
    }
}
