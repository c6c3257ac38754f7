namespace BelsaBex.Communications.Helpers.Generation_2
{
    /// <summary>
    /// Actions of one output of the E9 LED and button control.
    /// </summary>
    internal enum Gen2CmdE915Button3LedActions
    {
        NoEffect = 0,
        TurnOff = 1,
        TurnOn = 2,
    }
}
