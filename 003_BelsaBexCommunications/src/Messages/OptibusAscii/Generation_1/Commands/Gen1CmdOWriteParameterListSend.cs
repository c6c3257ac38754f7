/*
 * Builds the 'O' request. The group and parameter indexes are written as single digit characters,
 * so 0 to 9 become '0' to '9', followed by the value as a 16-bit field before Build.
 */
using System.IO;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

internal sealed class Gen1CmdOWriteParameterListSend : OptibusMessageGen1Send
{
    public Gen1CmdOWriteParameterListSend(int address, int groupIndex, int parameterIndex, int parameterValue)
        : base(address, 'O')
    {
        ((BinaryWriter)Writer).Write((char)(groupIndex + '0'));
        ((BinaryWriter)Writer).Write((char)(parameterIndex + '0'));
        Writer.WriteUInt16(parameterValue);

        Build();
    }
}
