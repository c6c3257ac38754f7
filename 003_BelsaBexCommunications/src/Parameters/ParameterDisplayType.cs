namespace BelsaBex.Communications.Parameters;

public enum ParameterDisplayType
{
    /// <summary>
    /// Non-zero members are codes in the 0x6D to 0x7A range, declared out of order, and must keep
    /// their values.
    /// </summary>
    Normal = 0,
    /// <summary>
    ///     meta units - cm/sec
    /// </summary>
    Speed = 0x76,
    /// <summary>
    ///     meta units - mA
    /// </summary>   
    Current = 0x77,
    /// <summary>
    ///     meta units - ms
    /// </summary>          
    Time = 0x78,
    /// <summary>
    ///     Parameter value represents one of a discrete set of alphabetic/alphanumeric (char-based) values.
    /// </summary>      
    Enum = 0x6D,
    /// <summary>
    ///     Parameter value should treated as an three-byte trip-code.
    /// </summary>      
    Special = 0x7A,
}
