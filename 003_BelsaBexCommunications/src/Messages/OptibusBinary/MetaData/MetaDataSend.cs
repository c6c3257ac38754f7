/*
 * Base for outgoing binary metadata. The constructor writes the id first, so subclasses append
 * after it, and Build returns every byte written.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.MetaData;

internal abstract class MetaDataSend : IMetaData
{
    protected BigEndianBinaryWriter Writer { get; } = new();

    protected MetaDataSend(MetaDataId id)
    {
        Id = id;
        Writer.WriteEnum(id);
    }

    public byte[] Build() => Writer.Serialise();
    public MetaDataId? Id { get; }
}
