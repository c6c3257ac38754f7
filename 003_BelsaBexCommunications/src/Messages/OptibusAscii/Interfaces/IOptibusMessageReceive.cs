/*
 * Declares checks on a received reply: its checksum, expected length, start flag and command
 * number, plus its smallest response length.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

internal interface IOptibusMessageReceive
{
    bool CheckChecksum();
    bool CheckLength(int expectedLength);
    bool CheckMessageOrigin(byte startFlag);
    int SmallestResponseLength();
    void CheckCommandNumber(int commandNumber);
}
