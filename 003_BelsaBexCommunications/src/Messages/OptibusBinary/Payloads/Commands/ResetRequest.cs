/*
 * Byte code picking a normal (0) or partial (1) reset.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

public enum ResetRequest : byte
{
    Normal = 0x00,
	Partial = 0x01,
}
