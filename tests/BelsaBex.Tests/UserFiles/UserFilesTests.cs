/*
 * Checks the user-file models: an XML round trip of a layout holding an LED bound to a variable,
 * and the parsing of version entries from JSON.
 */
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
        /// <summary>
        /// Serializes to a string, hands that XML out and deserializes it back, so a test can check
        /// both the written form and the object read again.
        /// </summary>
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
            // The entry is found under the key io. Its lowercase c value comes back upper-case,
            // and the legacy number here is 2.31, taken from the major and minor parts of
            // 2.31.4.0.
            Assert.True(IdlVersion.TryParseFromJson("{\"io\":{\"v\":\"2.31.4.0\",\"c\":\"b\",\"g\":\"ab12\"}}", "io", out var version));
            Assert.Equal(new Version(2, 31, 4, 0), version.Version);
            Assert.Equal("B", version.ExtraIdentifier);
            Assert.Equal(2.31m, version.GetLegacyVersionNumber());

            // An entry without v, or text that is not JSON, gives false rather than an exception.
            Assert.False(IdlVersion.TryParseFromJson("{\"io\":{\"c\":\"b\"}}", "io", out _));
            Assert.False(IdlVersion.TryParseFromJson("not json", "io", out _));
        }
    }
}
