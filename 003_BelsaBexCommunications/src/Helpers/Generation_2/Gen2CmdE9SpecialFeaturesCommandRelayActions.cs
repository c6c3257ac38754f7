namespace BelsaBex.Communications.Helpers.Generation_2
{
    /// <summary>
    /// Output actions of the E9 LED and button control.
    /// </summary>
    internal enum Gen2CmdE9SpecialFeaturesCommandRelayActions
    {
        NoEffect = 0,
        TurnOff = 1,
        TurnOn = 2,
    }
}
