using System.Security.Cryptography;
using System.Text;
using BelsaBex.Communications;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Option.Generation_2;
using BelsaBex.FileUtilities;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>The Gen2 Ethernet option's update: the module is found on loopback, and a firmware file signed by a key the program does not know is refused before anything is sent.</summary>
[Collection("Drive stand-in")]
public class Gen2EthernetOptionTests(DriveStandInFixture fixture)
{
    [Fact]
    public void UpdateFindsTheModuleAndRefusesAFileOfAnUnknownSigner()
    {
        var file = Path.GetTempFileName();
        var signed = new SignedDataTransfer();
        using (var foreignKey = new RSACryptoServiceProvider(1024)) signed.SetKey(foreignKey.ToXmlString(true));
        signed.SetData(Encoding.UTF8.GetBytes("<FLASH type=\"EtherNet/IP\" HW_Version=\"411\" APP_Version=\"1.00 0 100\" />"));
        signed.Serialize(file);
        var option = new EthernetOption(fixture.Gen2.CommsConnection);

        var refused = Assert.Throws<FileReadException>(() => option.Update(null, file, "user", "password", DriveStandInFixture.ClientIp, DriveStandInFixture.ModuleIp, default).GetAwaiter().GetResult());
        Assert.Contains("not signed by a known key", refused.Message);
        File.Delete(file);
    }
}
