/*
 * States that INfcManager reports and passes through its state-change event.
 */
namespace BelsaBex.Nfc
{
    public enum NfcAdapterState
    {
        NotSupported,
        Inhibited,
        Idle,
        Read,
        Reading,
        Write,
        Writing
    }
}
