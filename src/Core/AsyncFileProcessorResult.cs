/*
 * Carries the file name, MIME type and bytes returned by a processing callback; only the
 * constructor sets them.
 */
namespace FendaVia.Influx
{
    public class AsyncFileProcessorResult
    {
		public AsyncFileProcessorResult(string fileName, string mimeType, byte[] content)
        {
			FileName = fileName;
			MimeType = mimeType;
			Content = content;
		}
		public string FileName { get; private set; }

		public string MimeType { get; private set; }

		public byte[] Content { get; private set; }
	}
}
