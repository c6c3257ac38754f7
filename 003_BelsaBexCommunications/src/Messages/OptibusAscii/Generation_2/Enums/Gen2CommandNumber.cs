namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2
{
    /// <summary>
    /// Command numbers of the E-drive specific Gen2 commands.
    /// </summary>
    internal enum Gen2CommandNumber : byte
    {
        DownLoadSpeedRef1 = 20,
        DownLoadSpeedRef2 = 21,
        DigitalPotFreeze = 22,
        ParameterSetRead = 23,
        ParameterSetWrite = 24,
        FactoryDefaultDrive = 25,
        GetParameterIndex = 28,
        DallatiaVssDxeExtSetcommand = 31,
    }
}
