namespace BelsaBex.DriveInstance {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.elrivia.co.uk/ParamProgram.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.elrivia.co.uk/ParamProgram.xsd", IsNullable=false)]
    public partial class ParamProgram {
        
        private DriveParamStore driveParameterSetField;
        
        private DrivePLCStore drivePlcProgramField;
        
        /// <remarks/>
        public DriveParamStore driveParameterSet {
            get {
                return this.driveParameterSetField;
            }
            set {
                this.driveParameterSetField = value;
            }
        }
        
        /// <remarks/>
        public DrivePLCStore drivePlcProgram {
            get {
                return this.drivePlcProgramField;
            }
            set {
                this.drivePlcProgramField = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/ParamProgram.xsd")]
    public partial class DriveParamStore {
        
        private string driveTypeField;
        
        private decimal driveVersionField;
        
        private decimal driveFileVersionField;
        
        private int driveCodeField;
        
        private int driveSubCodeField;
        
        private string driveNameField;
        
        private string drivePowerUnitsField;
        
        private string driveCompanyNameField;

        private bool userParamValidField;

        private bool plcValidField;

        private object[] itemsField;

        public DriveParamStore() {
            this.driveSubCodeField = 0;
            this.drivePowerUnitsField = "kW";
            this.driveCompanyNameField = "";
            this.userParamValidField = false;
            this.plcValidField = false;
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
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool UserParamValid {
            get {
                return this.userParamValidField;
            }
            set {
                this.userParamValidField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool PlcValid {
            get {
                return this.plcValidField;
            }
            set {
                this.plcValidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CParam", typeof(CompositeParam))]
        [System.Xml.Serialization.XmlElementAttribute("LParam", typeof(ListParam))]
        [System.Xml.Serialization.XmlElementAttribute("RParam", typeof(RangeParam))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/ParamProgram.xsd")]
    public partial class CompositeParam {
        
        private int groupNumField;
        
        private int paramNumField;
        
        private int currentValueField;
        
        private bool visibleField;
        
        private int userValueField;
        
        /// <remarks/>
        public int groupNum {
            get {
                return this.groupNumField;
            }
            set {
                this.groupNumField = value;
            }
        }
        
        /// <remarks/>
        public int paramNum {
            get {
                return this.paramNumField;
            }
            set {
                this.paramNumField = value;
            }
        }
        
        /// <remarks/>
        public int currentValue {
            get {
                return this.currentValueField;
            }
            set {
                this.currentValueField = value;
            }
        }
        
        /// <remarks/>
        public bool visible {
            get {
                return this.visibleField;
            }
            set {
                this.visibleField = value;
            }
        }
        
        /// <remarks/>
        public int userValue {
            get {
                return this.userValueField;
            }
            set {
                this.userValueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/ParamProgram.xsd")]
    public partial class DrivePLCStore {
        
        private byte[] valuesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Values")]
        public byte[] Values {
            get {
                return this.valuesField;
            }
            set {
                this.valuesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/ParamProgram.xsd")]
    public partial class ListParam {
        
        private int groupNumField;
        
        private int paramNumField;
        
        private int currentValueField;
        
        private bool visibleField;
        
        private int userValueField;
        
        /// <remarks/>
        public int groupNum {
            get {
                return this.groupNumField;
            }
            set {
                this.groupNumField = value;
            }
        }
        
        /// <remarks/>
        public int paramNum {
            get {
                return this.paramNumField;
            }
            set {
                this.paramNumField = value;
            }
        }
        
        /// <remarks/>
        public int currentValue {
            get {
                return this.currentValueField;
            }
            set {
                this.currentValueField = value;
            }
        }
        
        /// <remarks/>
        public bool visible {
            get {
                return this.visibleField;
            }
            set {
                this.visibleField = value;
            }
        }
        
        /// <remarks/>
        public int userValue {
            get {
                return this.userValueField;
            }
            set {
                this.userValueField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/ParamProgram.xsd")]
    public partial class RangeParam {
        
        private int groupNumField;
        
        private int paramNumField;
        
        private int[] currentValueField;
        
        private string unitsField;
        
        private int[] maxField;
        
        private int[] minField;
        
        private byte[] boundaryField;
        
        private byte[] symbolField;
        
        private bool visibleField;
        
        private bool signFlagField;
        
        private bool showPlcParamField;
        
        private string descriptionField;
        
        private int decimalField;
        
        private int userValueField;

        /// <remarks/>
        public int groupNum {
            get {
                return this.groupNumField;
            }
            set {
                this.groupNumField = value;
            }
        }
        
        /// <remarks/>
        public int paramNum {
            get {
                return this.paramNumField;
            }
            set {
                this.paramNumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("currentValue")]
        public int[] currentValue {
            get {
                return this.currentValueField;
            }
            set {
                this.currentValueField = value;
            }
        }
        
        /// <remarks/>
        public string units {
            get {
                return this.unitsField;
            }
            set {
                this.unitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("max")]
        public int[] max {
            get {
                return this.maxField;
            }
            set {
                this.maxField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("min")]
        public int[] min {
            get {
                return this.minField;
            }
            set {
                this.minField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("boundary")]
        public byte[] boundary {
            get {
                return this.boundaryField;
            }
            set {
                this.boundaryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("symbol")]
        public byte[] symbol {
            get {
                return this.symbolField;
            }
            set {
                this.symbolField = value;
            }
        }
        
        /// <remarks/>
        public bool visible {
            get {
                return this.visibleField;
            }
            set {
                this.visibleField = value;
            }
        }
        
        /// <remarks/>
        public bool signFlag {
            get {
                return this.signFlagField;
            }
            set {
                this.signFlagField = value;
            }
        }
        
        /// <remarks/>
        public bool showPlcParam {
            get {
                return this.showPlcParamField;
            }
            set {
                this.showPlcParamField = value;
            }
        }
        
        /// <remarks/>
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        public int @decimal {
            get {
                return this.decimalField;
            }
            set {
                this.decimalField = value;
            }
        }
        
        /// <remarks/>
        public int userValue {
            get {
                return this.userValueField;
            }
            set {
                this.userValueField = value;
            }
        }
    }
}
