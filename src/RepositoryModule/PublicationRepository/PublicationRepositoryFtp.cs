/*
 * Uploads a publication to an FTP server. The folder is zipped through the base class, read fully
 * into memory, and sent as a single binary upload to a URI built from Address plus the zip's file
 * name. The active or passive choice and the optional credentials come from configuration.
 */
namespace FendaVia.Influx {
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using Microsoft.Extensions.Logging;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    [DataContract(Namespace="http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "PublicationRepositoryFtp")]
    public class PublicationRepositoryFtp : FileTransferProtocolRepository {
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "UseActiveMode")]
        public bool UseActiveMode {
            get;
            set;
        }

        public override void SavePublication(PublicationBase publication, string publicationDirectory, string publicationName, ILogger<PublicationBase> logger) {
            string zipFileName = CreateZipFile(publicationDirectory, publicationName);

            byte[] bytes = File.ReadAllBytes(zipFileName);
            // This is relative URI resolution: if Address ends with a slash, the zip lands inside
            // that path; without the slash, the last path segment of Address is replaced by the
            // file name.
            var uri = new Uri(new Uri(Address), Path.GetFileName(zipFileName));
            var request = (FtpWebRequest)WebRequest.Create(uri);
            // UseActiveMode defaults to false, which gives passive mode.
            request.UsePassive = !UseActiveMode;
            request.UseBinary = true;
            request.KeepAlive = false;
            request.Method = WebRequestMethods.Ftp.UploadFile;

            // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
            if (!string.IsNullOrEmpty(UserName)) {
                request.Credentials = new NetworkCredential(UserName, Password);
            }

            // The length must be set before GetRequestStream opens the upload.
            request.ContentLength = bytes.Length;
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(bytes, 0, bytes.Length);
            requestStream.Close();
            // GetResponse completes the transfer. A server or network failure surfaces here as an
            // exception and escapes SavePublication, so the success log is skipped.
            var response = (FtpWebResponse)request.GetResponse();
            response.Close();

            logger.LogInformation($"File {zipFileName} uploaded successfully to {uri} using FTP");
        }
    }
}
