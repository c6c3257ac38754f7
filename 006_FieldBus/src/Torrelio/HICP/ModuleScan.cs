namespace FieldBus.Torrelio.HICP
{
    using System.Text;

    /// <summary>
    ///     Contains data and methods available to an HICP scan broadcast message.
    /// </summary>
    /// <seealso cref="IHicpMessage" />
    internal class ModuleScan : IHicpMessage
    {
        /// <summary>
        ///     Returns an array of bytes that represents an HICP command.
        /// </summary>
        public byte[] GetBytes() => Encoding.ASCII.GetBytes(HicpString.ModuleScanString);

        /// <summary>
        ///     Returns the TORRELIO command code for this command object.
        /// </summary>
        /// <returns>An TorrelioCommandEnum value that identifies the TORRELIO command type for this message.</returns>
        public TorrelioCommandEnum GetCommandId()
        {
            // The scan is the fixed resource text, with no target and no signature.
            return TorrelioCommandEnum.Scan;
        }

        /// <summary>
        ///     Updates the state of this message object.
        /// </summary>
        /// <param name="challengeBytes">The challenge bytes.</param>
        /// <remarks>This empty implementation is not needed for the module scan command.</remarks>
        public void UpdateChallengeBytes(byte[] challengeBytes)
        {
        }
    }
}
