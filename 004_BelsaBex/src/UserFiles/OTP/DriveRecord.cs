using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    public class DriveRecord
    {
        public int Generation { get; set; }
        public IdlVersionXml IoVersion { get; set; }
        public IdlVersionXml PowerVersion { get; set; }
        public IdlVersionXml DatabaseVersion { get; set; }
        /// <summary>
        /// This is what the drive actually thinks it has for a database version.
        /// If the drive reports this value as being earlier than the latest available database, then after applying the latest databases, the drive
        /// may report a newer version
        /// </summary>
        public IdlVersionXml DrivesActualDatabaseVersion { get; set; }
        /// <summary>
        /// As it's been programmed at the factory
        /// </summary>
        public string ProductModelCode { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// An idcode is therefore linked to a single database version
        /// </summary>
        [XmlIgnore]
        public ushort IdCode { get; set; }
        [XmlElement("IdCode")]
        public string IdCodeHex { get => OptiDriveDefinitionFunctions.GetHexString(IdCode, 4); set => IdCode = OptiDriveDefinitionFunctions.GetUshortFromString(value); }
        /// <summary>
        /// A rating code can be linked to multiple drives if they share a current/voltage/power value
        /// </summary>
        [XmlIgnore]
        public ushort RatingCode { get; set; }
        [XmlElement("RatingCode")]
        public string RatingCodeHex { get => OptiDriveDefinitionFunctions.GetHexString(RatingCode, 4); set => RatingCode = OptiDriveDefinitionFunctions.GetUshortFromString(value); }
        /// <summary>
        /// Defaults to 1 when the element is absent.
        /// </summary>
        public int Address { get; set; } = 1;
        public string Name { get; set; }
        public PowerUnitXml PowerUnit { get; set; }
    }

    /// <summary>
    /// A class to override the serialization of this one version component type
    /// so that it can be loaded using the WinForms designer while still
    /// retaining the original serialized type in the output
    /// </summary>
    [Serializable]
    public class IdlVersionXml
    {
        /// <summary>
        /// Compares through the IdlVersion reference. IdlVersion does not override Equals, so two
        /// separately built versions are unequal here even when == returns true.
        /// </summary>
        protected bool Equals(IdlVersionXml other)
        {
            return Equals(IdlVersion, other.IdlVersion);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match is required, so a derived type never equals this base type.
            if (obj.GetType() != GetType()) return false;
            return Equals((IdlVersionXml) obj);
        }

        public override int GetHashCode()
        {
            // Uses IdlVersion's reference hash, consistent with Equals but not with ==.
            return (IdlVersion != null ? IdlVersion.GetHashCode() : 0);
        }

        public IdlVersionXml()
        {
            IdlVersion = new IdlVersion();
        }

        public IdlVersionXml(IdlVersion idlVersion)
        {
            IdlVersion = idlVersion;
        }

        [XmlIgnore]
        public IdlVersion IdlVersion { get; private set; }

        [XmlElement]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public string Version
        {
            get { return this.IdlVersion?.Version.ToString() ?? string.Empty; }
            // Unparseable text is ignored silently and the version stays as it was. The setters
            // throw if IdlVersion is null, which only the second constructor can cause.
            set { if (System.Version.TryParse(value, out var v)) { this.IdlVersion.Version = v; } }
        }

        [XmlElement]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public string ExtraIdentifier
        {
            get => this.IdlVersion?.ExtraIdentifier ?? string.Empty;
            set => this.IdlVersion.ExtraIdentifier = value;
        }

        [XmlElement]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public string GitHash
        {
            get { return this.IdlVersion?.GitHash ?? string.Empty; }
            set { this.IdlVersion.GitHash = value; }
        }

        public static implicit operator IdlVersion(IdlVersionXml versionXml)
        {
            // A null inner version converts to a fresh 0.0.0.0. A null wrapper throws.
            return versionXml.IdlVersion ?? new IdlVersion();
        }

        public static implicit operator IdlVersionXml(IdlVersion version)
        {
            // Wraps the same instance, so later edits through either object are shared.
            return new IdlVersionXml(version);
        }

        /// <summary>
        /// Throws if IdlVersion is null.
        /// </summary>
        public override string ToString()
        {
            return IdlVersion.ToString();
        }

        /// <summary>
        /// Compares version numbers only. ExtraIdentifier and GitHash are not part of equality.
        /// </summary>
        public static bool operator==(IdlVersionXml a, IdlVersionXml b)
        {
            // The object casts avoid recursing into this operator.
            if (((object)a == null) && ((object)b == null))
                return true;
            if (((object)a == null) || ((object)b == null))
                return false;
            if ((a.IdlVersion == null) && (b.IdlVersion == null))
                return true;
            if ((a.IdlVersion == null) || (b.IdlVersion == null))
                return false;
            return a.IdlVersion.Version == b.IdlVersion.Version;
        }

        public static bool operator!=(IdlVersionXml a, IdlVersionXml b)
        {
            return !(a == b);
        }
    }
}
