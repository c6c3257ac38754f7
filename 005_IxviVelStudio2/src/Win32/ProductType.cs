namespace IxviVelStudio2.Win32;

/// <summary>
/// Values follow the Windows product type codes: 1 is workstation, 2 domain controller, 3 server.
/// </summary>
public enum ProductType : byte
{
    // ReSharper disable once UnusedMember.Global
    Workstation = 0x0000001,
    DomainController = 0x0000002,
    Server = 0x0000003,
}
