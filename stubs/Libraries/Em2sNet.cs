// Stand-in for the Em2s platform's web file providers (FendaVia.Em2s.Net): list, download, upload and
// delete the files at a URI; the module adds providers (e.g. SFTP), the platform's own serves file:// URIs.
namespace FendaVia.Em2s.Net
{
    /// <summary>A remote (or local) file: its address and last write time.</summary>
    public sealed class WebFileInfo
    {
        public WebFileInfo(Uri uri, DateTime lastWriteTimeUtc)
        {
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));
            LastWriteTimeUtc = lastWriteTimeUtc;
        }

        public Uri Uri { get; }

        public DateTime LastWriteTimeUtc { get; }

        public string Name => System.IO.Path.GetFileName(Uri.LocalPath);

        public override string ToString() => Uri.ToString();
    }

    /// <summary>Gives access to the files of a kind of URI.</summary>
    public interface IWebFileProvider
    {
        /// <summary>The files of the directory at <paramref name="uri"/> (empty when it does not exist).</summary>
        WebFileInfo[] GetFiles(Uri uri);

        void DownloadFile(Uri uri, Stream output);

        void UploadFile(Uri uri, Stream input);

        /// <summary>Deletes the file; false when there was none.</summary>
        bool DeleteFile(Uri uri);
    }

    /// <summary>Serves file:// URIs from the local file system.</summary>
    public sealed class LocalWebFileProvider : IWebFileProvider
    {
        public WebFileInfo[] GetFiles(Uri uri)
        {
            string directory = LocalPath(uri);
            if (!Directory.Exists(directory))
            {
                return Array.Empty<WebFileInfo>();
            }
            return Directory.GetFiles(directory)
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new WebFileInfo(new Uri(f), File.GetLastWriteTimeUtc(f)))
                .ToArray();
        }

        public void DownloadFile(Uri uri, Stream output)
        {
            ArgumentNullException.ThrowIfNull(output);
            using FileStream input = File.OpenRead(LocalPath(uri));
            input.CopyTo(output);
        }

        public void UploadFile(Uri uri, Stream input)
        {
            ArgumentNullException.ThrowIfNull(input);
            string path = LocalPath(uri);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
            using FileStream output = File.Create(path);
            input.CopyTo(output);
        }

        public bool DeleteFile(Uri uri)
        {
            string path = LocalPath(uri);
            if (!File.Exists(path))
            {
                return false;
            }
            File.Delete(path);
            return true;
        }

        private static string LocalPath(Uri uri)
        {
            ArgumentNullException.ThrowIfNull(uri);
            if (!uri.IsFile)
            {
                throw new NotSupportedException($"The local file provider serves file:// URIs only, not '{uri}'.");
            }
            return uri.LocalPath;
        }
    }
}
