/*
 * Holds the version read from the decrypted version.xml. Ver parses Version on each access and
 * throws when it is null or malformed.
 */
using System;

namespace AutoUpdate2
{
    public class VersionInfo
    {
        public string Version { get; set; }

        public string Url { get; set; }
        public System.Version Ver => System.Version.Parse(Version);
    }
}
