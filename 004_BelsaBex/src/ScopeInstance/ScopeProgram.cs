namespace BelsaBex.ScopeInstance {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.elrivia.co.uk/ScopeProgram.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.elrivia.co.uk/ScopeProgram.xsd", IsNullable=false)]
    public partial class ScopeProgram {
        
        private DriveScopeStore driveScopeDataField;
        
        /// <remarks/>
        public DriveScopeStore driveScopeData {
            get {
                return this.driveScopeDataField;
            }
            set {
                this.driveScopeDataField = value;
            }
        }

        [XmlIgnore]
        public string FilePath { get; set; } = string.Empty;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/ScopeProgram.xsd")]
    public partial class DriveScopeStore {
        
        private string driveTypeField;
        
        private decimal driveVersionField;
        
        private decimal driveFileVersionField;

        private int driveCodeField;

        private int driveSubCodeField;

        private int driveAddressField;

        private string driveNameField;

        private string drivePowerUnitsField;

        private string driveCompanyNameField;

        private double intervalField;

        private double maxTimeTagField;

        private bool isTriggerModeField;

        private string registerNameField;

        private string channelSettingField;

        private string channelValuesField;

        private string loggingSettingField;

        public DriveScopeStore() {
            this.driveSubCodeField = 0;
            this.drivePowerUnitsField = "kW";
            this.driveCompanyNameField = "";
        }

        /// <remarks/>
        public string DriveType {
            get {
                return this.driveTypeField;
            }
            set {
                this.driveTypeField = value;
            }
        }
        
        /// <remarks/>
        public decimal DriveVersion {
            get {
                return this.driveVersionField;
            }
            set {
                this.driveVersionField = value;
            }
        }
        
        /// <remarks/>
        public decimal DriveFileVersion {
            get {
                return this.driveFileVersionField;
            }
            set {
                this.driveFileVersionField = value;
            }
        }
        
        /// <remarks/>
        public int DriveCode {
            get {
                return this.driveCodeField;
            }
            set {
                this.driveCodeField = value;
            }
        }
        
        /// <remarks/>
        public int DriveSubCode {
            get {
                return this.driveSubCodeField;
            }
            set {
                this.driveSubCodeField = value;
            }
        }
        
        /// <remarks/>
        public int DriveAddress {
            get {
                return this.driveAddressField;
            }
            set {
                this.driveAddressField = value;
            }
        }
        
        /// <remarks/>
        public string DriveName {
            get {
                return this.driveNameField;
            }
            set {
                this.driveNameField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("kW")]
        public string DrivePowerUnits {
            get {
                return this.drivePowerUnitsField;
            }
            set {
                this.drivePowerUnitsField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string DriveCompanyName {
            get {
                return this.driveCompanyNameField;
            }
            set {
                this.driveCompanyNameField = value;
            }
        }
        
        /// <remarks/>
        public double interval {
            get {
                return this.intervalField;
            }
            set {
                this.intervalField = value;
            }
        }
        
        /// <remarks/>
        public double maxTimeTag {
            get {
                return this.maxTimeTagField;
            }
            set {
                this.maxTimeTagField = value;
            }
        }
        
        /// <remarks/>
        public bool isTriggerMode {
            get {
                return this.isTriggerModeField;
            }
            set {
                this.isTriggerModeField = value;
            }
        }
        
        /// <remarks/>
        public string registerName {
            get {
                return this.registerNameField;
            }
            set {
                this.registerNameField = value;
            }
        }
        
        /// <remarks/>
        public string channelSetting {
            get {
                return this.channelSettingField;
            }
            set {
                this.channelSettingField = value;
            }
        }
        
        /// <remarks/>
        public string channelValues {
            get {
                return this.channelValuesField;
            }
            set {
                this.channelValuesField = value;
            }
        }
        
        /// <remarks/>
        public string LoggingSetting {
            get {
                return this.loggingSettingField;
            }
            set {
                this.loggingSettingField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/ScopeProgram.xsd")]
    public partial class DriveScopeSettingStore {
        
        private decimal driveVersionField;
        
        private decimal driveFileVersionField;
        
        private int driveCodeField;
        
        private string drivePowerUnitsField;
        
        private string driveCompanyNameField;
        
        private string driveScopeChannelsField;
        
        private string driveScopeChannelsSettingField;
        
        private string driveLoggingSettingField;

        public DriveScopeSettingStore() {
            this.drivePowerUnitsField = "kW";
            this.driveCompanyNameField = "";
        }

        /// <remarks/>
        public decimal driveVersion {
            get {
                return this.driveVersionField;
            }
            set {
                this.driveVersionField = value;
            }
        }
        
        /// <remarks/>
        public decimal driveFileVersion {
            get {
                return this.driveFileVersionField;
            }
            set {
                this.driveFileVersionField = value;
            }
        }
        
        /// <remarks/>
        public int driveCode {
            get {
                return this.driveCodeField;
            }
            set {
                this.driveCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("kW")]
        public string drivePowerUnits {
            get {
                return this.drivePowerUnitsField;
            }
            set {
                this.drivePowerUnitsField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("")]
        public string driveCompanyName {
            get {
                return this.driveCompanyNameField;
            }
            set {
                this.driveCompanyNameField = value;
            }
        }
        
        /// <remarks/>
        public string driveScopeChannels {
            get {
                return this.driveScopeChannelsField;
            }
            set {
                this.driveScopeChannelsField = value;
            }
        }
        
        /// <remarks/>
        public string driveScopeChannelsSetting {
            get {
                return this.driveScopeChannelsSettingField;
            }
            set {
                this.driveScopeChannelsSettingField = value;
            }
        }
        
        /// <remarks/>
        public string driveLoggingSetting {
            get {
                return this.driveLoggingSettingField;
            }
            set {
                this.driveLoggingSettingField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.elrivia.co.uk/ScopeProgram.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.elrivia.co.uk/ScopeProgram.xsd", IsNullable=false)]
    public partial class ScopeSetting {
        
        private DriveScopeSettingStore driveScopeSettingField;
        
        /// <remarks/>
        public DriveScopeSettingStore driveScopeSetting {
            get {
                return this.driveScopeSettingField;
            }
            set {
                this.driveScopeSettingField = value;
            }
        }
    }
}
