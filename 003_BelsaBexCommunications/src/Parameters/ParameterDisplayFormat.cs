using System;

namespace BelsaBex.Communications.Parameters;

/// <summary>
/// Format to be used to render the value of a particular parameter.
/// </summary>
[Serializable]
public enum ParameterDisplayFormat
{
    /// <summary>
    /// Values are persisted with the Serializable attribute, so existing numbers must not change.
    /// </summary>
    Normal = 0,
    /// <summary>
    /// Suggested the value be zero-padded based on the its maximum range.
    /// </summary>
    ZeroPad = 1,
    /// <summary>
    /// Implies value is a set of bit-explanations held in a single integer value. Each bit-field can be extracted 
    /// and handled as a bit parameter rather than treating the value in its entirety.
    /// </summary>
    GroupPar = 2,
    /// <summary>
    /// Value represents a date.
    /// </summary>
    Date = 3,
    /// <summary>
    /// Value represents a time.
    /// </summary>
    Time = 4,
    /// <summary>
    /// Implicit it is a byte-based array or ascii encoded value.
    /// This would apply typically to gen2 parameters where each parameter would be represent
    /// as a set of one-byte characters.
    /// </summary>
    Char = 5,
    /// <summary>
    /// Value represents a solar-based version number.
    /// </summary>
    Version = 6,
    /// <summary>
    /// Value is to be interpreted as an ip-address (eg: 192.168.1.254)
    /// </summary>    
    IpAddress = 7,
    /// <summary>
    /// Value should be interpreted as an Ethernet mac-address (eg: 0a-33-dd-23-67-2e)
    /// </summary>
    MacAddress = 8,
    /// <summary>
    /// Value is sensitive and normally is to be hidden from display (when shared on-screen with a 3rd party).
    /// </summary>
    Secret = 9,
    /// <summary>
    /// Value is a collection of bits.
    /// </summary>
    Binary = 10,
    /// <summary>
    /// Value should be shown in hexadecimal.
    /// </summary>
    Hex = 11,
    /// <summary>
    /// Value is usually a collection of bitfields where specific fie
    /// </summary>
    TripCode = 12,
    Decimal = Normal
}
