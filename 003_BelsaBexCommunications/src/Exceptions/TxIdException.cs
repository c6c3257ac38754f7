/*
 * Reports mismatched transaction ids. Message is built from the stored pair, so sent 5 and
 * received 6 reads "Tx ID mismatch, sent 5 but got 6".
 */
namespace BelsaBex.Communications.Exceptions;

public class TxIdException : BelsaBexCommunicationException
{
    private readonly int _sendTxId;
    private readonly int _receiveTxId;

    public TxIdException(int sendTxId, int receiveTxId)
    {
        _sendTxId = sendTxId;
        _receiveTxId = receiveTxId;
    }

    public override string Message => $"Tx ID mismatch, sent {_sendTxId} but got {_receiveTxId}";
}
