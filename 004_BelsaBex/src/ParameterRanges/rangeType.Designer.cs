#pragma warning disable 1591

namespace BelsaBex.ParameterRanges {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/DriveDefinition.xsd")]
    public partial class rangeType : parameterType {
        
        private string validRangesField;
        
        private string multiplierField;
        
        private string internalResolutionField;
        
        private resolutionDefinition[] displayResolutionField;
        
        private string displayDivisorField;
        
        private string defaultValueField;
        
        private string unitsField;
        
        private plcParamUnitList plcUnitsField;
        
        private bool signedField;
        
        private displayFormatSpecification displayFormatField;
        
        private bool readonlyField;
        
        private bool editableInConnectModeField;
        private bool noCtrlModeChangeInConnectModeField;

        private bool visibleField;

        private bool isAddressParamField;

        private bool affectsGroupVisibilityField;

        private int numberOfSubParamsField;

        private string lockedField;

        private string lockmessageField;

        public rangeType() {
            this.internalResolutionField = "0";
            this.displayDivisorField = "1";
            this.readonlyField = false;
            this.editableInConnectModeField = false;
            this.noCtrlModeChangeInConnectModeField = false;
            this.visibleField = true;
            this.isAddressParamField = false;
            this.affectsGroupVisibilityField = false;
            this.numberOfSubParamsField = 1;
            this.lockedField = "false";
            this.lockmessageField = "";
        }

        /// <remarks/>
        public string validRanges {
            get {
                return this.validRangesField;
            }
            set {
                this.validRangesField = value;
            }
        }
        
        /// <remarks/>
        public string multiplier {
            get {
                return this.multiplierField;
            }
            set {
                this.multiplierField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("0")]
        public string internalResolution {
            get {
                return this.internalResolutionField;
            }
            set {
                this.internalResolutionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("displayResolution")]
        public resolutionDefinition[] displayResolution {
            get {
                return this.displayResolutionField;
            }
            set {
                this.displayResolutionField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute("1")]
        public string displayDivisor {
            get {
                return this.displayDivisorField;
            }
            set {
                this.displayDivisorField = value;
            }
        }
        
        /// <remarks/>
        public string defaultValue {
            get {
                return this.defaultValueField;
            }
            set {
                this.defaultValueField = value;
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
        public plcParamUnitList plcUnits {
            get {
                return this.plcUnitsField;
            }
            set {
                this.plcUnitsField = value;
            }
        }
        
        /// <remarks/>
        public bool signed {
            get {
                return this.signedField;
            }
            set {
                this.signedField = value;
            }
        }
        
        /// <remarks/>
        public displayFormatSpecification displayFormat {
            get {
                return this.displayFormatField;
            }
            set {
                this.displayFormatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool @readonly {
            get {
                return this.readonlyField;
            }
            set {
                this.readonlyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool editableInConnectMode {
            get {
                return this.editableInConnectModeField;
            }
            set {
                this.editableInConnectModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool noCtrlModeChangeInConnectMode {
            get {
                return this.noCtrlModeChangeInConnectModeField;
            }
            set {
                this.noCtrlModeChangeInConnectModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool visible {
            get {
                return this.visibleField;
            }
            set {
                this.visibleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isAddressParam {
            get {
                return this.isAddressParamField;
            }
            set {
                this.isAddressParamField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool affectsGroupVisibility {
            get {
                return this.affectsGroupVisibilityField;
            }
            set {
                this.affectsGroupVisibilityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int numberOfSubParams {
            get {
                return this.numberOfSubParamsField;
            }
            set {
                this.numberOfSubParamsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("false")]
        public string locked {
            get {
                return this.lockedField;
            }
            set {
                this.lockedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string lockmessage {
            get {
                return this.lockmessageField;
            }
            set {
                this.lockmessageField = value;
            }
        }
    }
}

#pragma warning restore 1591
