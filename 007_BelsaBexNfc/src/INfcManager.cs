/*
 * Contract for an NFC reader and writer: it reports adapter state and whether reading and writing
 * are supported, reads or writes NDEF record lists with a timeout and cancellation, and raises
 * state-change events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaBex.Nfc
{
    public interface INfcManager
    {
        NfcAdapterState CurrentNfcAdapterState { get; }

        bool IsReadingSupported { get; }

        bool IsWritingSupported { get; }

        Task WriteTagAsync(IEnumerable<NdefRecord> records, TimeSpan timeOut, CancellationToken token);

        Task<IEnumerable<NdefRecord>> ReadTagAsync(TimeSpan timeOut, CancellationToken token);

        event EventHandler<NfcAdapterState> NfcAdapterStateChanged;
    }
}
