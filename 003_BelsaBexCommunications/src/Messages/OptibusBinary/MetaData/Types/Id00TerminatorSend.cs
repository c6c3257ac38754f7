/*
 * Outgoing terminator metadata. It adds no fields, so it carries only its id.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.MetaData.Types;

internal class Id00TerminatorSend: MetaDataSend
{
  public Id00TerminatorSend() : base(MetaDataId.Terminator) {}
}
