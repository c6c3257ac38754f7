namespace BelsaBex.Communications.Exceptions;

/// <summary>
/// When trying to read or write data using a certain message type (Older generation)
/// to normally Read Drive Config or params etc.
/// In such a case the read will still proceed because the <see cref="IBaseMessage"/> types can be used
/// for reading between generations, however this is an unsupported operation on the link layer and thus should
/// normally error at the read level.
/// </summary>
public class GenerationMisMatchException : BelsaBexCommunicationException
{
    public int MsgGeneration { get; }
    public int ExpectedGeneration { get; }

    public GenerationMisMatchException(int msgGeneration, int expectedGeneration)
    {
        MsgGeneration = msgGeneration;
        ExpectedGeneration = expectedGeneration;
    }
}
