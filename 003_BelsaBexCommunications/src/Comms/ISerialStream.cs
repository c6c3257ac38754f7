namespace BelsaBex.Communications.Comms
{
    using System.IO.Ports;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A serial port as the serial links and protocols use it.
    /// </summary>
    internal interface ISerialStream
    {
        string PortName { get; set; }
        int BaudRate { get; set; }
        Parity Parity { get; set; }
        StopBits StopBits { get; set; }
        int DataBits { get; set; }
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }
        Encoding Encoding { get; set; }
        string NewLine { get; set; }

        /// <summary>
        /// Gets or sets whether the port is a USB link to the drive.
        /// </summary>
        bool IsUsb { get; set; }

        bool IsOpen { get; }
        int BytesToRead { get; }

        Task Open();
        Task Close();
        void DiscardInBuffer();
        void DiscardOutBuffer();

        /// <summary>
        /// Reads up to count bytes; waits at most ReadTimeout for the first of them.
        /// </summary>
        Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token = default);

        /// <summary>
        /// Writes count bytes; gives up after WriteTimeout.
        /// </summary>
        Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token = default);
    }
}
