/*
 * Error codes for NFC operations; NoErrors is the first member, so it is the enum's default value.
 */
namespace BelsaBex.Nfc
{
    public enum NfcErrors
    {
        NoErrors,
        NoReaderFound,
        CouldNotReadData,
        InvalidData,
        CouldNotWriteData,
        NoPayloadData,
        IncorrectEraseParameter,
        NoOptistickPresent,
        CouldNotConnectToTag,
        ReadFailureError,
        WriteFailureError,
        OptistickFormatError,
        InvalidDriveType,
    };
}
