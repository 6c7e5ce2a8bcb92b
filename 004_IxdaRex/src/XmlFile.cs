/*
 * Holds the version-check server's JSON reply, which Newtonsoft.Json deserializes by property
 * name; StreamSettings reads these fields to choose messages and the download link.
 */
using System;

namespace IxdaRex
{
    public class XmlFile
    {
        public String ValidMessage { get; set; }
        public String ExpiredMessage { get; set; }
        public String FreeMessage { get; set; }

        public String UpdateUrl { get; set; }
        public String DownloadUrl { get; set; }
        public String NewVersion { get; set; }
        public String UpdateNeeded { get; set; }
        public String ReleaseDate { get; set; }
        public long EligibilityDate { get; set; }
    }
}
