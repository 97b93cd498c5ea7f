/*
 * Maps the UpdateInfo root of the remote update XML, and of the decoded local version file, for
 * XmlSerializer. The child elements Version, Url, Checksum, Mandatory and ChangelogURL fill the
 * properties of the same names.
 */
using System;
using System.Xml.Serialization;

namespace AutoUpdate2
{
    /// <remarks />
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false, ElementName = "UpdateInfo")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class UpdateInfo
    {
        private string versionField;

        private string urlField;

        private string checksumField;

        /// <remarks />
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        /// <remarks />
        public string Url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }

        /// <remarks />
        public string Checksum
        {
            get
            {
                return this.checksumField;
            }
            set
            {
                this.checksumField = value;
            }
        }

        /// <remarks />
        public AutoUpdaterDotNET.Mandatory Mandatory { get; set; }

        /// <summary>
        /// Missing elements leave their properties null. A null Mandatory makes the parse handler
        /// fall back to the options' value.
        /// </summary>
        public string ChangelogURL { get; set; }
    }
}
