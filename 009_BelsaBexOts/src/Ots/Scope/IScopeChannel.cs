using BelsaBex.Communications.Parameters;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// A value the drive's scope can record on one of its channels.
    /// </summary>
    public interface IScopeChannel
    {
        #region Identity
        /// <summary>
        /// The parameter behind the channel; null for a channel that is no parameter.
        /// </summary>
        ObjectIdentifier Id { get; }

        /// <summary>
        /// The id shown to the user, e.g. P0-01.
        /// </summary>
        string Uid { get; }

        /// <summary>
        /// The number the drive knows the channel by; 0 is "off".
        /// </summary>
        int Index { get; }

        int Bit { get; }

        string Name { get; }

        string Description { get; }
        #endregion

        #region Values
        string Units { get; set; }

        int DecimalPlaces { get; set; }

        double Minimum { get; }

        double Maximum { get; }

        double Default { get; }

        /// <summary>
        /// The scaling a trace of this channel starts with.
        /// </summary>
        double Scale { get; }

        /// <summary>
        /// Read the 16 bit value the drive sends as signed.
        /// </summary>
        bool ForceValueToBeSigned { get; set; }

        /// <summary>
        /// The value to show for a value as the scope recorded it.
        /// </summary>
        double GetTrueValue(double value);
        #endregion
    }
}
