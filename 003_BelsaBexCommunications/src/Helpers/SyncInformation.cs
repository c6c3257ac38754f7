namespace BelsaBex.Communications.Helpers
{
    using BelsaBex.Communications.Messages.OptibusAscii;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Class SyncInformation.
    /// </summary>
    internal class SyncInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncInformation" /> class.
        /// </summary>
        /// <param name="generation">The generation.</param>
        /// <param name="slot">The slot.</param>
        internal SyncInformation(int generation, int slot)
        {
            // Unknown generations map to an empty string, which leaves SelfSyncBytes null. The
            // slot is written in decimal, so slot 3 gives "z3T00000000" for Gen1 and
            // "#3F000000000000" for Gen2, while slot 12 takes two characters.
            var syncMessageString = generation switch
            {
                1 => $"{Gen1StartChar}{slot}T00000000",
                2 => $"{Gen2StartChar}{slot}F000000000000",
                _ => string.Empty
            };

            // Null, rather than an empty array, marks an unsupported generation. SyncLength and
            // SyncSlotNumber check for it.
            if (string.IsNullOrEmpty(syncMessageString))
            {
                SelfSyncBytes = null;
            }
            else
            {
                using var writer = new AsciiWriter();

                // Convert our sync message string to a byte array and write that into the output stream
                var syncMessageBytes = Encoding.ASCII.GetBytes(syncMessageString);
                // The checksum covers every byte except the start character, from index 1 to the
                // end. It never includes the checksum or the end flag.
                writer.Write(syncMessageBytes);

                if (generation is 1 or 2)
                {
                    // Only Gen1 and Gen2 require the end flag and checksum

                    // Add the checksum of the messages on our bytes
                    writer.WriteByte(OptibusMessageAscii.CalculateChecksum(syncMessageBytes, 1, syncMessageBytes.Length - 1));

                    // Add the end flag
                    ((BinaryWriter)writer).Write(EndFlag);
                }

                // With checksum and end flag added, Gen1 slot 3 comes to 11 + 2 = 13 bytes and
                // Gen2 slot 3 to 15 + 2 = 17 bytes.
                SelfSyncBytes = writer.Serialise();
            }
        }

        /// <summary>
        /// Gets the gen1 start char.
        /// </summary>
        /// <value>The gen1 start char.</value>
        internal static char Gen1StartChar => 'z';

        /// <summary>
        /// The slots a self sync message can name.
        /// </summary>
        internal const int Slot0 = 0, Slot1 = 1, Slot2 = 2;

        /// <summary>
        /// The generations of a sync message.
        /// </summary>
        internal const int Gen1 = 1, Gen2 = 2;

        /// <summary>
        /// The end flag of a sync message as a byte.
        /// </summary>
        internal const byte CarriageReturnSendInHex = 0x0D;

        /// <summary>
        /// Gets the gen2 start char.
        /// </summary>
        /// <value>The gen2 start char.</value>
        internal static char Gen2StartChar => '#';

        /// <summary>
        /// Gets the self sync bytes.
        /// </summary>
        /// <value>The self sync bytes.</value>
        internal byte[] SelfSyncBytes { get; }

        /// <summary>
        /// Gets the sync slot number.
        /// </summary>
        /// <value>The sync slot number.</value>
        internal char SyncSlotNumber
        {
            get
            {
                // This returns char 0 when there is no message.
                var number = (char)0;
                if (SelfSyncBytes != null)
                {
                    // Only the first slot character is read, so slot 12 yields '1'.
                    number = (char)SelfSyncBytes[1];
                }

                return number;
            }
        }

        /// <summary>
        /// Gets the length of the sync.
        /// </summary>
        /// <value>The length of the sync.</value>
        internal int SyncLength => SelfSyncBytes?.Length ?? 0;

        /// <summary>
        /// Gets the end flag.
        /// </summary>
        /// <value>The end flag.</value>
        internal char EndFlag => '\r';
    }
}
