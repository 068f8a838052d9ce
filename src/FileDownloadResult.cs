/*
 * Carries a downloaded file's stream with its content type, name and optional length.
 */
using System.IO;

namespace DemoFacture
{
    public class FileDownloadResult
    {
        public string ContentType { get; set; }
        public string FileName { get; set; }
        public long? ContentLength { get; set; }
        public Stream Stream { get; set; }
    }
}
