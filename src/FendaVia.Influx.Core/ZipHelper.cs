using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace FendaVia.Influx
{
    /// <summary>
    /// Zip files of the module: imports (shapefiles), publications and configuration exports.
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// Maps each archive from CreateInfluxZipArchive to its stream without keeping the archive
        /// alive. An entry goes away when its archive is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<ZipArchive, Stream> ArchiveStreams = new ConditionalWeakTable<ZipArchive, Stream>();

        /// <summary>
        /// Extracts <paramref name="zipFile"/> into <paramref name="directory"/>, overwriting the files already there.
        /// </summary>
        public static void UnZipFile(string zipFile, string directory)
        {
            // A blank or whitespace path throws here too, as ArgumentNullException. The directory
            // argument is not checked.
            if (string.IsNullOrWhiteSpace(zipFile))
            {
                throw new ArgumentNullException(nameof(zipFile));
            }

            Directory.CreateDirectory(directory);
            ZipFile.ExtractToDirectory(zipFile, directory, overwriteFiles: true);
        }

        /// <summary>
        /// Creates <paramref name="zipFileName"/> holding the content of <paramref name="directory"/> (replacing an older zip).
        /// </summary>
        public static void ZipDirectory(string zipFileName, string directory)
        {
            // CreateFromDirectory throws IOException when the target file already exists, so an
            // older zip is deleted first.
            if (File.Exists(zipFileName))
            {
                File.Delete(zipFileName);
            }

            // The entry paths are relative to the directory, with no top folder named after it.
            ZipFile.CreateFromDirectory(directory, zipFileName, CompressionLevel.Optimal, includeBaseDirectory: false);
        }

        /// <summary>
        /// Starts a zip archive written into <paramref name="stream"/>; add entries with
        /// <see cref="AddEntryToStreamInfluxZipArchive"/> and get the zip with <see cref="DisposeInfluxZipArchiveAndGetContent"/>.
        /// </summary>
        public static ZipArchive CreateInfluxZipArchive(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // leaveOpen keeps the stream usable after the archive is disposed, so
            // DisposeInfluxZipArchiveAndGetContent can read it.
            var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
            ArchiveStreams.Add(archive, stream);
            return archive;
        }

        /// <summary>
        /// Adds an entry named <paramref name="entryName"/> holding <paramref name="content"/>.
        /// </summary>
        public static void AddEntryToStreamInfluxZipArchive(this ZipArchive archive, string entryName, byte[] content)
        {
            var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
            using (var entryStream = entry.Open())
            {
                // A null content gives an empty entry.
                entryStream.Write(content ?? Array.Empty<byte>(), 0, content?.Length ?? 0);
            }
        }

        /// <summary>
        /// Closes the archive (writing its central directory) and returns the zip's bytes.
        /// </summary>
        public static byte[] DisposeInfluxZipArchiveAndGetContent(this ZipArchive archive)
        {
            // The central directory is written only on Dispose. Bytes read before this are not a
            // complete zip. Any archive is disposed, even one that then throws below.
            archive.Dispose();

            if (!ArchiveStreams.TryGetValue(archive, out var stream))
            {
                throw new InvalidOperationException("The archive was not created by " + nameof(CreateInfluxZipArchive) + ".");
            }

            // Once removed, a second call for the same archive throws.
            ArchiveStreams.Remove(archive);
            if (stream is MemoryStream memoryStream)
            {
                return memoryStream.ToArray();
            }

            using (var copy = new MemoryStream())
            {
                // The stream must be seekable. It is copied from its start, so bytes it held
                // before the archive are included.
                stream.Position = 0;
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
