using System.Linq;
using BelsaBex.Communications;
using BelsaBex.Ots.BlockDiagram.Storage;
using BelsaBex.Ots.BlockDiagram.Views;
using BelsaBex.Tests.Communications;
using Xunit;

namespace BelsaBex.Tests.Ots.BlockDiagram
{
    /// <summary>
    /// The diagram's program to and from the Gen2 drive stand-in's PLC, over the serial line
    /// the communications tests share.
    /// </summary>
    [Collection("Drive stand-in")]
    public class BlockDiagramPlcTests(DriveStandInFixture fixture)
    {
        [Fact]
        public void TheProgramIsWrittenToTheDriveAndReadBack()
        {
            using var system = BlockDiagramTests.NewSystem();
            var diagram = BlockDiagramTests.InputNotLed(system);
            ((DecimalPropertyView)diagram.BlockViews[0].Properties[0]).Value = 1;
            var program = BlockDiagramProgram.Compile(system.DiagramSystem);

            system.DownloadToDriveAsync(fixture.Gen2, DeviceAddress.AddressDrive(1), null).Wait();
            var body = program.Skip(BlockDiagramProgram.FileHeader.Length).ToArray();
            Assert.Equal(body, fixture.StandIn.Gen2.Plc.Take(body.Length));

            using var other = BlockDiagramTests.NewSystem();
            other.UploadFromDriveAsync(fixture.Gen2, DeviceAddress.AddressDrive(1), null).Wait();
            Assert.Equal(program, BlockDiagramProgram.Compile(other.DiagramSystem));
            Assert.Equal(2, other.SelectedDiagram.NetViews.Count);
        }
    }
}
