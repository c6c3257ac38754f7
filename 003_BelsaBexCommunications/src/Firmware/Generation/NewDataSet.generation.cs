using System.Xml.Serialization;

namespace BelsaBex.Communications.Firmware.Generation
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class NewDataSet
    {

        private FLASH[] itemsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FLASH", IsNullable = true)]
        public FLASH[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }
}
