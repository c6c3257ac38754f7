namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Drive families. Values 2 to 5 are fixed by Gen2DriveMaster.GetDriveTypeFromDriveCode, which casts the drive code to them.
    /// </summary>
    public enum OptiDriveType
    {
        Unknown = 0,
        Plus = 1,
        E2 = 2,
        E3 = 3,
        P2 = 4,
        Eco = 5,
        P3 = 6,
        Gen2P2,
        Gen2P2SD,
        Gen2P2SDD,
        Gen2Eco,
        PedalDrive = E2,
        PerformanceDrive = P2,
        EcoDrive = Eco,
    }
}
