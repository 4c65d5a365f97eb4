/*
 * Lists, downloads and uploads files on an SFTP server, using password authentication with the
 * credentials given at construction. Each operation builds its own SftpClient through
 * CreateClient, connects, works on "." plus the unescaped URI path, and disposes the client. Host
 * keys are checked trust-on-first-use against a known_hosts file in the data directory. That file
 * is shared by every instance under one static lock. Deletion throws NotSupportedException.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using FendaVia.Em2s;
using FendaVia.Em2s.Net;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace FendaVia.Influx
{
    /// <summary>
    /// Provides information (and gives access to) a directory on a SFTP server.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class UdSftpProvider : IWebFileProvider
    {
        /// <summary>
        /// Static, so every instance and thread serialises its reads and appends of the single
        /// known_hosts file.
        /// </summary>
        private static readonly object KnownHostsLock = new object();

        private readonly NetworkCredential credentials;

        public UdSftpProvider(NetworkCredential credentials)
        {
            ValidationHelper.IsNotNull(credentials, nameof(credentials));
            this.credentials = credentials;
        }

        public NetworkCredential Credentials
        {
            get
            {
                return credentials;
            }
        }

        /// <summary>
        /// Gets the files.
        /// </summary>
        public WebFileInfo[] GetFiles(System.Uri uri)
        {
            ValidationHelper.IsDirectory(uri, nameof(uri));

            using (var client = CreateClient(uri))
            {
                client.Connect();

                var list = new List<WebFileInfo>();

                // The "." prefix makes the path relative to the session's starting directory, and
                // unescaping turns "/in%20box/" into "./in box/".
                string remotePath = "." + Uri.UnescapeDataString(uri.AbsolutePath);
                if (!client.Exists(remotePath))
                {
                    // A missing remote directory yields an empty array rather than an error.
                    return [];
                }

                // Only non-directory entries are kept, and each is cast to SftpFile to read its
                // LastWriteTimeUtc.
                foreach (var entry in client.ListDirectory(remotePath).Where(f => f.IsDirectory == false))
                {
                    var fileInfo = (SftpFile)entry;
                    // The file URI is built by concatenating the directory URI and the file name,
                    // so the directory URI must end with a separator to point inside it.
                    WebFileInfo webFileInfo = new WebFileInfo(
                        new System.Uri(uri + fileInfo.Name),
                        fileInfo.LastWriteTimeUtc);
                    list.Add(webFileInfo);
                }

                return list.ToArray();

            }
        }

        /// <summary>
        /// Downloads the file.
        /// </summary>
        public void DownloadFile(System.Uri uri, Stream output)
        {
            ValidationHelper.IsNotNull(uri, nameof(uri));
            ValidationHelper.IsNotNull(output, nameof(output));
            ValidationHelper.IsTrue<System.ArgumentException>(output.CanWrite, "CanWrite");

            using (var client = CreateClient(uri))
            {
                client.Connect();
                client.DownloadFile("." + Uri.UnescapeDataString(uri.AbsolutePath), output);
            }
        }

        /// <summary>
        /// Uploads the file.
        /// </summary>
        public void UploadFile(System.Uri uri, Stream input)
        {
            ValidationHelper.IsNotNull(uri, nameof(uri));
            ValidationHelper.IsNotNull(input, nameof(input));
            ValidationHelper.IsTrue<System.ArgumentException>(input.CanRead, "CanRead");

            using (var client = CreateClient(uri))
            {
                client.Connect();
                client.UploadFile(input, "." + Uri.UnescapeDataString(uri.AbsolutePath));
            }
        }

        /// <summary>
        /// Not supported
        /// </summary>
        bool IWebFileProvider.DeleteFile(System.Uri uri)
        {
            ValidationHelper.IsNotNull(uri, nameof(uri));
            throw new System.NotSupportedException();
        }

        private SftpClient CreateClient(System.Uri uri)
        {
            // A Port of -1 means the URI gave no port, so the SSH default 22 is used.
            int port = uri.Port == -1 ? 22 : uri.Port;

            var client = new SftpClient(
                new ConnectionInfo(uri.Host, port, credentials.UserName, [
                    new PasswordAuthenticationMethod(credentials.UserName, credentials.Password)
                ]));
            // The host is named as OpenSSH does: the bare host on port 22, otherwise
            // "[host]:port", such as "[host]:2222"; a false CanTrust makes SSH.NET refuse the
            // connection.
            client.HostKeyReceived += (sender, e) => e.CanTrust = IsKnownHostKey(port == 22 ? uri.Host : $"[{uri.Host}]:{port}", e);
            return client;
        }

        /// <summary>
        /// Trusts the host key recorded for the host in the data directory's known_hosts file (OpenSSH format);
        /// the key of a host met for the first time is recorded there.
        /// </summary>
        private static bool IsKnownHostKey(string host, Renci.SshNet.Common.HostKeyEventArgs e)
        {
            string path = Path.Combine(InfluxEnvironment.DataDirectory, "known_hosts");
            // Built as a known_hosts line: host, key type name and base64 key, separated by single
            // spaces.
            string line = $"{host} {e.HostKeyName} {System.Convert.ToBase64String(e.HostKey)}";
            lock (KnownHostsLock)
            {
                // Only lines that start with the host followed by a space count, so a
                // "[host]:2222" entry never matches a plain "host" lookup.
                string[] known = File.Exists(path) ? File.ReadAllLines(path).Where(l => l.StartsWith(host + " ")).ToArray() : [];
                if (known.Length == 0)
                {
                    // A host seen for the first time has its key appended and is trusted.
                    File.AppendAllLines(path, [line]);
                    return true;
                }

                // A known host is trusted only on an exact match of the whole line, so a changed
                // key for a recorded host is rejected.
                return known.Contains(line);
            }
        }
    }
}
