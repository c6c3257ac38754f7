namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Kinds of Bluetooth Low Energy device found by a scan.
    /// </summary>
    public enum BluetoothLowEnergyDeviceType
    {
        Unknown,
        OptistickSmart,
        Gen2DriveBle,
        IxviVelDrive = Gen2DriveBle,
        OptiStickSmart = OptistickSmart,
    }
}
