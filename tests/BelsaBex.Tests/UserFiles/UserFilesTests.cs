using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Xunit;

namespace BelsaBex.Tests.UserFiles
{
    public class UserFilesTests
    {
        private static T RoundTrip<T>(T value, out string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using var writer = new StringWriter();
            serializer.Serialize(writer, value);
            xml = writer.ToString();
            using var reader = new StringReader(xml);
            return (T)serializer.Deserialize(reader);
        }

        [Fact]
        public void ParameterFileWrittenAndReadBack()
        {
            var file = new ParameterFile
            {
                Drive = new DriveRecord { Generation = 3, IdCode = 0x1234, SerialNumber = "S1", DatabaseVersion = new IdlVersion(2.31m) },
                Connection = new EthernetFileConnection { PeerIp = "127.0.0.1" },
            };
            file.Parameters.Items.Add(new Param { Id = "P1-01", Value = 50.5m, Max = 60 });
            file.Parameters.Items.Add(new LogParam { Id = "P0-13", SubParams = { new LogSubParam { Value = 7 } } });

            var read = RoundTrip(file, out _);

            Assert.Equal(0x1234, read.Drive.IdCode);
            Assert.Equal(new Version(2, 31), read.Drive.DatabaseVersion.IdlVersion.Version);
            Assert.Equal("127.0.0.1", Assert.IsType<EthernetFileConnection>(read.Connection).PeerIp);
            Assert.Equal(50.5m, Assert.IsType<Param>(read.Parameters.Items[0]).Value);
            Assert.Equal(7, Assert.IsType<LogParam>(read.Parameters.Items[1]).SubParams.Single().Value);
        }

        [Fact]
        public void ScopeFileWrittenAndReadBack()
        {
            var file = new ScopeFile
            {
                Settings = new ScopeSettings { SampleTime = 4, TriggerLevel = 1.5 },
                ChannelData = new byte[] { 1, 2 },
            };
            file.Channels.Add(new ChannelRecord { Id = 3, ChannelNumber = 1, IsAutoScaling = true });

            var read = RoundTrip(file, out _);

            Assert.Equal(4u, read.Settings.SampleTime);
            Assert.Equal(1.5, read.Settings.TriggerLevel);
            Assert.True(read.Channels.Single().IsAutoScaling);
        }

        [Fact]
        public void LayoutVariablesAreWrittenAsVarElements()
        {
            var led = new LedItem { OnValue = "{ return value > 1 }" };
            led.Vars.Add(new Variable { Parameter = "P1-01", Name = "value" });
            var layout = new StorableLayout { Header = "Pump" };
            layout.Items.Add(led);

            var read = RoundTrip(layout, out var xml);

            Assert.Contains("<Var Parameter=\"P1-01\"", xml);
            var readLed = Assert.IsType<LedItem>(read.Items.Single());
            Assert.Equal("P1-01", readLed.Vars.Single().Parameter);
            Assert.True(readLed.IsOnValueLua);
        }

        [Fact]
        public void IdlVersionFromJson()
        {
            Assert.True(IdlVersion.TryParseFromJson("{\"io\":{\"v\":\"2.31.4.0\",\"c\":\"b\",\"g\":\"ab12\"}}", "io", out var version));
            Assert.Equal(new Version(2, 31, 4, 0), version.Version);
            Assert.Equal("B", version.ExtraIdentifier);
            Assert.Equal(2.31m, version.GetLegacyVersionNumber());

            Assert.False(IdlVersion.TryParseFromJson("{\"io\":{\"c\":\"b\"}}", "io", out _));
            Assert.False(IdlVersion.TryParseFromJson("not json", "io", out _));
        }
    }
}
