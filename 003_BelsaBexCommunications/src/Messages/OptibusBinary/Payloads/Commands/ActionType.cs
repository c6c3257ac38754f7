/*
 * Byte codes for actions: parameter set load, save and clear, firmware program request, and
 * statistics reset.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

internal enum ActionType : byte
{
    LoadParameterSet = 0x00,
    SaveParameterSet = 0x01,
    ClearParameterSet = 0x02,
    FirmwareProgramRequest = 0x03,
    ResetStatistics = 0x04,
}
