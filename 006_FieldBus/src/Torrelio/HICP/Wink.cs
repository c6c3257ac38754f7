namespace FieldBus.Torrelio.HICP
{
    using System.Text;

    /// <summary>
    ///     Contains data and methods available to the wink command for HICP devices.
    /// </summary>
    /// <seealso cref="IHicpMessage" />
    internal class Wink : IHicpMessage
    {
        /// <summary>
        ///     Gets the wink command.
        /// </summary>
        private string winkCommand { get; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Wink" /> class.
        /// </summary>
        /// <param name="macAddress">The MAC Address of the module to wink.</param>
        public Wink(string macAddress)
        {
            // The wink is addressed by the MAC in the text itself, with no password or challenge.
            this.winkCommand = "To: " + macAddress + ";WINK;";
        }

        /// <summary>
        ///     Returns an array of bytes that represents an HICP command.
        /// </summary>
        public byte[] GetBytes() => Encoding.ASCII.GetBytes(this.winkCommand);

        /// <summary>
        ///     Returns the TORRELIO command code for this command object.
        /// </summary>
        /// <returns>An TorrelioCommandEnum value that identifies the TORRELIO command type for this message.</returns>
        public TorrelioCommandEnum GetCommandId()
        {
            return TorrelioCommandEnum.Wink;
        }

        /// <summary>
        ///     Updates the state of this message object.
        /// </summary>
        /// <param name="challengeBytes">The challenge bytes.</param>
        /// <remarks>This is intentionally empty as this instance of the IHicpMessage does not need to be updated.</remarks>
        public void UpdateChallengeBytes(byte[] challengeBytes)
        {
        }
    }
}
