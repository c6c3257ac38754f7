/*
 * Modbus error reply that holds the function and error codes. Message is formatted in two-digit
 * hex, so function 3 with error 2 reads "Function code 03 has error code 02".
 */
namespace BelsaBex.Communications.Exceptions;

public class ModbusException : BelsaBexCommunicationException
{
    public byte FunctionCode { get; }
    public byte ErrorCode { get; }

    /// <summary>
    /// The chained private constructor runs first and stores the formatted text; the two codes are
    /// assigned afterwards.
    /// </summary>
    public ModbusException(byte functionCode, byte errorCode) : this($"Function code {functionCode:X2} has error code {errorCode:X2}")
    {
        FunctionCode = functionCode;
        ErrorCode = errorCode;
    }

    private ModbusException(string msg)
    {
        Message = msg;
    }

    public override string Message { get; }
}
