using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

/// <summary>
/// Base class for message receives that are the same length regardless of results; no additional data
/// </summary>
internal abstract class OptibusMessageGen2SimpleResponse : OptibusMessageGen2Receive
{
    /// <summary>
    /// The reply has no data, so only its eight-byte length and command number are checked.
    /// </summary>
    protected OptibusMessageGen2SimpleResponse(IReadOnlyCollection<byte> messageBytes, int commandNumber) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength,messageBytes.Count,SmallestResponseLength());
        }
        
        CheckCommandNumber(commandNumber);
    }
    
    public sealed override int MessageLength => 8;

}
