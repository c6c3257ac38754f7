namespace BelsaBex.Communications.Helpers.Generation_2
{
    /// <summary>
    /// Whether the E9 LED and button control takes or releases the outputs.
    /// </summary>
    internal enum Gen2CmdE9SpecialFeaturesCommandLedAndButtonControlValues
    {
        Release = 0,
        Take = 1,
    }
}
