/*
 * Outcomes of a configuration write; an unset value reads as Success.
 */
namespace FieldBus.Torrelio
{
    internal enum ConfigWriteStatus
    {
        Success,
        Invalid,
        PasswordError,
        ErrorMsgReceived
    }
}
