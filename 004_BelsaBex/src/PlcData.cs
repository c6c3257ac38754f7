using System.Xml;
using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/DriveDefinition.xsd")]
public enum plcPinType {
    Logical = 0,
    
    Data = 1,
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrivia.co.uk/DriveDefinition.xsd")]
public enum plcEntryType {
    
    Input = 0,
    
    Output = 1,
    
    Function = 2,
    
    Composite = 3,
    
    LinkTo = 4,
    
    LinkFrom = 5,
    
    InternalOutput = 6,
    
    InternalInput = 7,
    
    Dummy = 8,
}
