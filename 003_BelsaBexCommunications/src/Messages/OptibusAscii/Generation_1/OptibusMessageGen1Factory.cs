/*
 * Turns raw received bytes into the matching Gen 1 reply object, and creates Gen 1 request
 * objects. BuildOptibusMessage screens the first byte against the three start flags, reads the
 * command letter at index 3 and switches on it to pick the reply class. That class's constructor
 * does all length, origin, checksum and command validation. Each request method just forwards its
 * arguments to the request constructor, which builds the full frame.
 */
using System;
using System.Collections.Generic;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1;

/// <inheritdoc />
internal sealed class OptibusMessageGen1Factory
{
    public OptibusMessageGen1Receive BuildOptibusMessage(byte[] messageBytes)
    {
        if (messageBytes == null)
            return null;

        if (messageBytes.Length < 1)
            return null;

        // A first byte other than '{', '|' or '}' means the data is not a Gen 1 frame, so null is
        // returned rather than an exception. Callers must therefore handle null for null, empty
        // and foreign input alike.
        if (!IsMessageOptibusInNormalOperation(messageBytes[0]))
            return null;

        char commandChar = GetCommandNumberFromBytes(messageBytes);

        return GetMessageFromCommandNumber(messageBytes, commandChar);
    }

    /// <summary>
    /// Index 3 follows the start flag at 0 and the two address characters at 1 and 2. For frames
    /// shorter than 4 bytes '\0' is returned, which matches no case below and so yields null.
    /// </summary>
    private static char GetCommandNumberFromBytes(byte[] messageBytes)
    {
        if (messageBytes.Length >= 4)
        {
            return Convert.ToChar(messageBytes[3]);
        }

        return '\0';
    }

    private OptibusMessageGen1Receive GetMessageFromCommandNumber(IReadOnlyCollection<byte> messageBytes, char commandChar)
    {
        OptibusMessageGen1Receive message;

        try
        {
            // Reply letters are the lowercase form of the request letter; for example, request 'A'
            // gets reply 'a'. 'e' and 'w' have no request method of their own here. Any
            // constructor can throw on a bad length, origin, checksum or command.
            message = commandChar switch
            {
                'r' => new Gen1CmdRStartDriveReceive(messageBytes),
                's' => new Gen1CmdSStopDriveReceive(messageBytes),
                'x' => new Gen1CmdXResetReceive(messageBytes),
                'n' => new Gen1CmdNFullDefaultReceive(messageBytes),
                'l' => new Gen1CmdLPartialDefaultReceive(messageBytes),
                't' => new Gen1CmdTStatusRequestReceive(messageBytes),
                'a' => new Gen1CmdADisplayValueReceive(messageBytes),
                'q' => new Gen1CmdQDisplayValue2Receive(messageBytes),
                'o' => new Gen1CmdOWriteParameterListReceive(messageBytes),
                'v' => new Gen1CmdVWriteParameterValueReceive(messageBytes),
                'y' => new Gen1CmdYReadParameterValueReceive(messageBytes),
                'p' => new Gen1CmdPWriteSpeedReferenceReceive(messageBytes),
                'e' => new Gen1CmdEErrorReceive(messageBytes),
                'w' => new Gen1CmdWDriveBusyReceive(messageBytes),
                'm' => new Gen1CmdMDriveStatusReceive(messageBytes),
                _ => null
            };

            // An unknown letter is only logged at information level and returns null, unlike a
            // malformed known reply, which throws.
            if (message == null)
                BelsaBexCommunicationsLogger.LogInformation($"Command [{commandChar}] is not recogised");
        }
        catch
        {
            // The exception is logged with the command letter and rethrown unchanged, so callers
            // still see the specific length, checksum or command exception.
            BelsaBexCommunicationsLogger.LogError($"Gen 1 Response with ID: {commandChar} was invalid");
            throw;
        }

        return message;
    }

    /* Send Messages */
    public Gen1CmdRStartDriveSend CmdRStartDriveSend(int address)
    {
        return new Gen1CmdRStartDriveSend(address);
    }

    public Gen1CmdSStopDriveSend CmdSStopDriveSend(int address)
    {
        return new Gen1CmdSStopDriveSend(address);
    }

    public Gen1CmdXResetSend CmdXResetSend(int address)
    {
        return new Gen1CmdXResetSend(address);
    }

    public Gen1CmdNFullDefaultSend CmdNFullDefaultSend(int address)
    {
        return new Gen1CmdNFullDefaultSend(address);
    }

    public Gen1CmdLPartialDefaultSend CmdLPartialDefaultSend(int address)
    {
        return new Gen1CmdLPartialDefaultSend(address);
    }

    public Gen1CmdTStatusRequestSend CmdTStatusRequestSend(int address)
    {
        return new Gen1CmdTStatusRequestSend(address);
    }

    public Gen1CmdADisplayValueSend CmdADisplayValueSend(int address)
    {
        return new Gen1CmdADisplayValueSend(address);
    }

    public Gen1CmdQDisplayValue2Send CmdQDisplayValue2Send(int address)
    {
        return new Gen1CmdQDisplayValue2Send(address);
    }

    public Gen1CmdOWriteParameterListSend CmdOWriteParameterListSend(int address, int groupIndex, int parameterIndex, int parameterValue)
    {
        return new Gen1CmdOWriteParameterListSend(address, groupIndex, parameterIndex, parameterValue);
    }

    public Gen1CmdYReadParameterValueSend CmdYReadParameterValueSend(int address, int groupIndex, int parameterIndex, int subParameterIndex)
    {
        return new Gen1CmdYReadParameterValueSend(address, groupIndex, parameterIndex, subParameterIndex);
    }

    public Gen1CmdVWriteParameterValueSend CmdVWriteParameterValueSend(int address, int groupIndex, int parameterIndex, int parameterValue)
    {
        return new Gen1CmdVWriteParameterValueSend(address, groupIndex, parameterIndex, parameterValue);
    }

    public Gen1CmdPWriteSpeedReferenceSend CmdPWriteSpeedReferenceSend(int address, int speedReference)
    {
        return new Gen1CmdPWriteSpeedReferenceSend(address, speedReference);
    }

    public Gen1CmdMDriveStatusSend CmdMDriveStatusSend(int address)
    {
        // This sends the same 'M' request as Ping below; only RetryOnNoResponse differs, true here
        // and false there.
        return new Gen1CmdMDriveStatusSend(address, retryOnNoResponse: true);
    }

    public Gen1CmdMDriveStatusSend Ping(int address)
    {
        return new Gen1CmdMDriveStatusSend(address, retryOnNoResponse: false);
    }

    /// <summary>
    /// Accepts any of the three start flags; IsMessageGeneration1 exposes this same test publicly.
    /// </summary>
    private static bool IsMessageOptibusInNormalOperation(byte startFlag)
    {
        return startFlag == OptibusMessageGen1.StartFlag0Receive ||
               startFlag == OptibusMessageGen1.StartFlag1Receive ||
               startFlag == OptibusMessageGen1.StartFlag2Receive;
    }

    public static bool IsMessageGeneration1(byte startFlag)
    {
        return IsMessageOptibusInNormalOperation(startFlag);
    }
}
