namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

/// <summary>
/// Base class for message sends where there are no additional attributes.
/// </summary>
internal abstract class OptibusMessageGen2SimpleSend : OptibusMessageGen2Send
{
    protected OptibusMessageGen2SimpleSend(int address, int commandNumber) : base(address, (byte) commandNumber)
    {
        // Subclasses add no fields, so the message is complete and built inside the constructor.
        Build();
    }
}
