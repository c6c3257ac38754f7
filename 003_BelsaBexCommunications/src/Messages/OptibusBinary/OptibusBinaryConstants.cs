namespace BelsaBex.Communications.Messages.OptibusBinary;

internal static class OptibusBinaryConstants
{
    /// <summary>
    /// The body is being encoded specifically for a modbus stream
    /// </summary>
    internal const byte ElriviaFunctionCode = 0x51; // 81;

    /// <summary>
    /// Length of the header outside of the modbus wrapper
    ///  (StartFlag, Address & LengthLSB & MSB) - not part of
    /// the body length
    /// </summary>
    internal const int ModbusWrapperOverheadLength = 4;
}
