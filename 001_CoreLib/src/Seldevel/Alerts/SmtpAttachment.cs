/*
 * Names an email attachment and holds the stream its contents are read from.
 */
using System.IO;

namespace Seldevel.Alerts
{
    public class SmtpAttachment
    {
		public string FileName { get; set; }
		public Stream DataStream { get; set; }
    }
}
