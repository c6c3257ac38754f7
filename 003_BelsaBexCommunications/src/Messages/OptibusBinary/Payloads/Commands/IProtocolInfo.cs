namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    /// <summary>
    /// One kind of information a Protocol Info reply carries.
    /// </summary>
    internal interface IProtocolInfo
    {
    }
}
