namespace FieldBus.Torrelio.SHICP;

using System.Collections.Generic;

/// <summary>
///     Contains the data and methods available to objects encapsulating an SHICP command or response.
/// </summary>
internal class ShicpEncapsulation
{
    /// <summary>
    ///     Length of a SHICP message header.
    /// </summary>
    private const int HeaderLength = 18;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ShicpEncapsulation" /> class.
    /// </summary>
    /// <remarks>
    ///     This constructor should be used when encapsulating an outgoing SHICP command.
    /// </remarks>
    public ShicpEncapsulation()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ShicpEncapsulation" /> class.
    /// </summary>
    /// <param name="responseBytes">The response bytes.</param>
    /// <remarks>
    ///     This constructor should be used when encapsulating a response from the module.
    /// </remarks>
    public ShicpEncapsulation(IReadOnlyList<byte> responseBytes)
    {
        // Decoding reads fixed offsets 0 to 17, so input shorter than the 18-byte header throws.
        Decode(responseBytes);
    }

    /// <summary>
    /// Gets or sets the flags.
    /// </summary>
    public byte Flags { get; set; }

    /// <summary>
    ///     Gets a value indicating whether this instance is a response to an outgoing command.
    /// </summary>
    public bool MessageClass => (Flags & 0x01) > 0;

    /// <summary>
    ///     Gets a value indicating whether this instance is an error response.
    /// </summary>
    public bool IsError => (Flags & 0x02) > 0;

    /// <summary>
    /// Gets the response message type.
    /// </summary>
    public ShicpResponseMessageId ResponseMsgType { get; private set; }

    /// <summary>
    /// Gets the type of the MSG.
    /// </summary>
    public byte MsgType { get; set; }

    /// <summary>
    /// Gets the length of the payload.
    /// </summary>
    /// <value>
    /// The length of the payload.
    /// </value>
    public ushort PayloadLength => (ushort)(PayloadBytes.Count & 0xFFFF);

    /// <summary>
    /// Gets or sets the SHICP version.
    /// </summary>
    /// <value>
    /// The SHICP version.
    /// </value>
    public byte ShicpVersion { get; set; } = 0x01;

    /// <summary>
    /// Gets or sets the header bytes.
    /// </summary>
    /// <value>
    /// The header bytes.
    /// </value>
    public byte[] HeaderBytes { get; set; } = new byte[] { 0xC0, 0xAB };

    /// <summary>
    /// Gets or sets the destination mac address bytes.
    /// </summary>
    /// <value>
    /// The destination mac address bytes.
    /// </value>
    public byte[] DestinationMacAddressBytes { get; set; } = new byte[6];

    /// <summary>
    /// Gets or sets the source mac address bytes.
    /// </summary>
    /// <value>
    /// The source mac address bytes.
    /// </value>
    public byte[] SourceMacAddressBytes { get; set; } = new byte[6];

    /// <summary>
    /// Gets the payload bytes.
    /// </summary>
    /// <value>
    /// The payload bytes.
    /// </value>
    public List<byte> PayloadBytes { get; } = new();

    /// <summary>
    ///     Decodes the specified array of bytes into its respective properties.
    /// </summary>
    /// <param name="responseBytes">The array bytes.</param>
    private void Decode(IReadOnlyList<byte> responseBytes)
    {
        // The low nibble of byte 0 carries the version. HeaderBytes keeps both raw bytes, with the
        // version still included.
        HeaderBytes = new byte[] { responseBytes[0], responseBytes[1] };

        // Store the SHICP version.
        ShicpVersion = (byte)(responseBytes[0] & 0x0F);

        // Decode the Destination MAC Address.
        DestinationMacAddressBytes[0] = responseBytes[2];
        DestinationMacAddressBytes[1] = responseBytes[3];
        DestinationMacAddressBytes[2] = responseBytes[4];
        DestinationMacAddressBytes[3] = responseBytes[5];
        DestinationMacAddressBytes[4] = responseBytes[6];
        DestinationMacAddressBytes[5] = responseBytes[7];

        // Decode the Source MAC Address.
        SourceMacAddressBytes[0] = responseBytes[8];
        SourceMacAddressBytes[1] = responseBytes[9];
        SourceMacAddressBytes[2] = responseBytes[10];
        SourceMacAddressBytes[3] = responseBytes[11];
        SourceMacAddressBytes[4] = responseBytes[12];
        SourceMacAddressBytes[5] = responseBytes[13];

        // Bit 0x01 marks a response and bit 0x02 marks an error, as read by MessageClass and
        // IsError.
        Flags = responseBytes[14];
        var responseType = responseBytes[15];
        if (System.Enum.IsDefined(typeof(ShicpResponseMessageId), responseType))
        {
            ResponseMsgType = (ShicpResponseMessageId)responseType;
        }
        else
        {
            ResponseMsgType = ShicpResponseMessageId.Unknown;
        }

        // The payload length is little-endian: byte 16 is the low byte and byte 17 the high byte.
        var payloadLength = (ushort)((responseBytes[17] << 8) + responseBytes[16]);
        // Clamping to the received size means a length field larger than the datagram yields a
        // shorter payload instead of throwing.
        var payloadEnd = System.Math.Min(payloadLength + HeaderLength, responseBytes.Count);

        // Now process the payload.
        for (int i = HeaderLength; i < payloadEnd; i++)
        {
            PayloadBytes.Add(responseBytes[i]);
        }
    }

    /// <summary>
    ///     Encodes this instance of the SHICP encapsulation into the binary format specified in the SHICP protocol
    ///     document.
    /// </summary>
    private byte[] Encode()
    {
        // The frame is always the 18-byte header plus the payload. PayloadLength keeps only the
        // low 16 bits of the count.
        var encodedBytes = new byte[HeaderLength + PayloadLength];

        // The version is added onto the first header byte. With 0xC0 and version 1, this byte
        // becomes 0xC1.
        encodedBytes[0] = (byte)(HeaderBytes[0] + ShicpVersion);
        encodedBytes[1] = HeaderBytes[1];

        // Add the Destination MAC Address
        encodedBytes[2] = DestinationMacAddressBytes[0];
        encodedBytes[3] = DestinationMacAddressBytes[1];
        encodedBytes[4] = DestinationMacAddressBytes[2];
        encodedBytes[5] = DestinationMacAddressBytes[3];
        encodedBytes[6] = DestinationMacAddressBytes[4];
        encodedBytes[7] = DestinationMacAddressBytes[5];

        // Add the Source MAC Address
        encodedBytes[8] = SourceMacAddressBytes[0];
        encodedBytes[9] = SourceMacAddressBytes[1];
        encodedBytes[10] = SourceMacAddressBytes[2];
        encodedBytes[11] = SourceMacAddressBytes[3];
        encodedBytes[12] = SourceMacAddressBytes[4];
        encodedBytes[13] = SourceMacAddressBytes[5];

        // Add the flags
        encodedBytes[14] = Flags;

        // Add the message ID
        encodedBytes[15] = MsgType;

        // Add the payload length
        encodedBytes[16] = (byte)PayloadLength;
        // The length is written little-endian to match Decode. For example, 300 bytes become 0x2C,
        // 0x01.
        encodedBytes[17] = (byte)(PayloadLength >> 8);

        // Copy the payload
        for (ushort i = 0; i < PayloadLength; i++)
        {
            encodedBytes[HeaderLength + i] = PayloadBytes[i];
        }

        return encodedBytes;
    }

    /// <summary>
    ///     Builds an array of bytes for transmission.
    /// </summary>
    /// <returns>An array of bytes</returns>
    public byte[] GetBytes() => Encode();
}
