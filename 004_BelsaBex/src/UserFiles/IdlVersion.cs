using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles
{
    /// <summary>
    /// Version number plus an optional short identifier and hash. Plain XML serialization needs the
    /// parameterless constructor, which yields 0.0.0.0.
    /// </summary>
    [Serializable]
    public class IdlVersion
    {
        /// <summary>
        /// Short identifier hinting at a changed loader (e.g. some 'platform' code)
        /// </summary>
        public string ExtraIdentifier { get; set; } = string.Empty;
        /// <summary>
        /// A shortened commit hash for indentifying updates to sub-processor code
        /// </summary>
        public string GitHash { get; set; } = string.Empty;
        /// <summary>
        /// Create an instance of an IdlVersion with an exising .NET Version instance
        /// </summary>
        /// <param name="version"></param>
        /// <param name="extraIdentifier"></param>
        /// <param name="gitHash"></param>
        public IdlVersion(Version version, string extraIdentifier, string gitHash = "")
        {
            Version = version;
            ExtraIdentifier = extraIdentifier;
            GitHash = gitHash;
        }
        /// <summary>
        /// Create an instance of an IdlVersion with a value to be parsed into a .NET Version instance
        /// </summary>
        /// <param name="version"></param>
        /// <param name="extraIdentifier"></param>
        /// <param name="gitHash"></param>
        public IdlVersion(string version, string extraIdentifier = "", string gitHash = "")
        {
            // Version.Parse throws on null or malformed text and needs at least two parts, so "2"
            // alone fails.
            Version = Version.Parse(version);
            ExtraIdentifier = extraIdentifier;
            GitHash = gitHash;
        }

        public IdlVersion(decimal version, string extraIdentifier = "", string gitHash = "")
        {
            // Takes two decimal places as the minor number, e.g. 2.31 gives 2.31 and 2.305 gives
            // 2.30. A single place reads as tens, so 2.3 gives minor 30.
            var major = (int)decimal.Truncate(version);
            // The cast truncates, so any digits past the second decimal place are dropped.
            var minor = (int)((version - major) * 100);

            Version = new Version(major, minor);
            ExtraIdentifier = extraIdentifier;
            GitHash = gitHash;
        }
        /// <summary>
        /// An empty IdlVersion with a 0.0.0.0 version number
        /// </summary>
        public IdlVersion()
        {
            Version = Version.Parse("0.0.0.0");
        }
        /// <summary>
        /// Indicate the number of parts to display when outputting as a string
        /// </summary>
        [XmlIgnore]
        public VersionDisplay NumberOfPartsToShow { get; set; }
        /// <summary>
        /// A string representation of this version, based on the specified number of parts to show
        /// and whether a non empty ExtraIdentifier is specified
        /// </summary>
        [XmlIgnore]
        public string AsString => ToString();
        /// <summary>
        /// Returns a string representation of this version, based on the specified number of parts to show
        /// and whether a non empty ExtraIdentifier is specified
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string version;
            if (NumberOfPartsToShow == VersionDisplay.FourPart)
            {
                // Version.ToString(4) throws when revision is undefined (-1), so this falls back
                // to the parts that are present.
                version = Version.Revision > -1 ? Version.ToString(4) : Version.ToString();
            }
            else if (NumberOfPartsToShow == VersionDisplay.ThreePart)
            {
                // The same guard for three parts: ToString(3) throws when build is -1.
                version = Version.Build > -1 ? Version.ToString(3) : Version.ToString();
            }
            else
            {
                // Legacy format, always two decimals, e.g. 2.31. Build and revision are not shown.
                version = $"{GetLegacyVersionNumber():F2}";
            }
            // A null or empty identifier gives the bare number. Otherwise the output is "2.31 :
            // X".
            return string.IsNullOrEmpty(ExtraIdentifier) ? version : $"{version} : {ExtraIdentifier}";
        }
        /// <summary>
        /// A 4 part version
        /// </summary>
        [XmlIgnore]
        public Version Version { get; set; }
        /// <summary>
        /// The version as text, used by XML serialization under the Version element
        /// </summary>
        [XmlElement("Version")]
        public string VersionText
        {
            get => Version?.ToString();
            set { if (System.Version.TryParse(value, out var v)) { Version = v; } }
        }
        /// <summary>
        /// Returns the legacy 2.2 equivalent of this version eg. 2.31
        /// </summary>
        /// <returns></returns>
        public decimal GetLegacyVersionNumber() => Version.Major + Version.Minor / 100m;
        /// <summary>
        /// Tries to parse a JSON string into an IdlVersion instance
        /// </summary>
        /// <param name="json"></param>
        /// <param name="propertyName"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool TryParseFromJson(string json, string propertyName, out IdlVersion version)
        {
            try
            {
                if (JObject.Parse(json).TryGetValue(propertyName, out JToken jTokenValue))
                {
                    // A scalar value or an empty object has no children, so it is rejected as not
                    // found.
                    if (jTokenValue.HasValues)
                    {
                        // An absent or unparseable "v" makes the whole result false, even when "c"
                        // or "g" are present.
                        if (Version.TryParse(jTokenValue["v"]?.ToString() ?? string.Empty, out Version v))
                        {
                            var s = (jTokenValue["c"]?.ToString() ?? string.Empty).ToUpper();
                            var h = jTokenValue["g"]?.ToString() ?? string.Empty;
                            version = new IdlVersion(v, s, h);
                            return true;
                        }
                    }
                }
                version = null;
                return false;
            }
            catch (JsonReaderException)
            {
                version = null;
                return false;
            }
        }
    }
}
