/*
 * Builds a parameter manager from the test database and checks two parameter kinds. One is an IP
 * address, converted between a packed 32-bit raw value and dotted text. The other is a composite
 * whose raw value is shown as named fields.
 */
using System;
using System.IO;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using Xunit;

namespace BelsaBex.Tests.Ots.Parameters
{
    /// <summary>
    /// The parameter kinds the parameter grid tells apart besides range, list, binary and log:
    /// an IP address and a composite of packed fields, from the shipped database.
    /// </summary>
    public class ParameterKindsTests
    {
        private static readonly DriveDefinitionRepro Repro = new DriveDefinitionRepro(Path.Combine(AppContext.BaseDirectory, "Databases"));

        private static ParameterManager Build()
        {
            var definition = Repro.GetDefinition(0x3000, new IdlVersion("25.1.7"));
            // The Lua service is made with true as its argument, as in the other tests that only
            // build parameters.
            return new ParameterManager(definition, Repro.GetRating(definition, 0x0101), new LuaServiceFactory().GetNewService(true));
        }

        [Fact]
        public void IpAddressIsShownAndTakenAsFourParts()
        {
            var ip = Assert.IsType<IPAddressParameter>(Build().GetParameter("IpAddress"));
            // Each byte of the raw value is one part, highest byte first: hex C0, A8, 01 and 14
            // give 192.168.1.20.
            ip.ValueRaw = new ValueWithStatus(0xC0A80114L);
            Assert.Equal("192.168.1.20", ip.DisplayValue);

            ip.DisplayValue = "10.0.0.7";
            Assert.Equal(0x0A000007, ip.ValueRaw.AsInt);
            // 256 does not fit in one part, so the text is refused and the raw value stays at
            // 10.0.0.7.
            ip.DisplayValue = "10.0.0.256";
            Assert.Equal(0x0A000007, ip.ValueRaw.AsInt);
        }

        [Fact]
        public void CompositeShowsEachFieldAtItsBits()
        {
            var state = Assert.IsType<CompositeParameter>(Build().GetParameter("DriveState"));
            state.ValueRaw = new ValueWithStatus(0x31);
            Assert.Equal("Mode: Running, Restarts: 3", state.DisplayValue);
        }
    }
}
