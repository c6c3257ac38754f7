/*
 * Builds a parameter manager from the shipped P2 definition and a rating, then creates monitor
 * values from the definition's monitor section. It checks that the first value follows parameter
 * P0-01 and that its text comes from a display format read at each access.
 */
using System;
using System.IO;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.FileUtilities;
using BelsaBex.Ots.ControlAndMonitor;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Xunit;

namespace BelsaBex.Tests.Ots.CustomLayout
{
    /// <summary>
    /// The dashboard's values from the shipped P2 definition's monitor variables.
    /// </summary>
    public class MonitorValueTests
    {
        [Fact]
        public void MonitorValuesFollowTheirParametersAndEvaluateTheirExpression()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Databases", "P2_2.31.xml");
            var definition = new XmlDataProcessor().DeserialiseXmlData<OptiDriveDefinition>(File.ReadAllBytes(path));
            var frequencyDefinition = definition.ParameterDefinition.ParameterSet[0].Items.OfType<RangeParameterType>().First();
            var repro = new DriveDefinitionRepro(Path.Combine(AppContext.BaseDirectory, "Databases"));
            var manager = new ParameterManager(definition, repro.GetRating(definition, 0x0203), new LuaServiceFactory().GetNewService(true));

            var values = MonitorValue.Create(definition.MonitorDefinition, manager);

            var frequency = Assert.IsType<RangeMonitorValue>(values[0]);
            // The first value is not user-configurable and the second is.
            Assert.Equal(("Output frequency", false), (frequency.Caption, frequency.IsUserConfigurable));
            Assert.True(values[1].IsUserConfigurable);
            var changed = false;
            frequency.PropertyChanged += (_, e) => changed |= e.PropertyName == nameof(MonitorValue.Value);
            // Raw 255 shows as "25.5", and the change raises PropertyChanged for Value.
            manager.GetParameter(new IdlParameterObject(0, 1)).ValueRaw = new ValueWithStatus(255);
            Assert.True(changed);
            Assert.Equal("25.5", frequency.Value);

            // Changing the definition's format after creation changes Value at once, so the format
            // is read anew each time.
            frequencyDefinition.FormatDisplay = new DisplayFormatSpecification { FormatString = "CURRENT(0) / 10 + MAX(0) / 1000" };
            Assert.Equal("30", frequency.Value);
            // Inside Lua braces, value is the raw 255, giving 255 × 2 = 510.
            frequencyDefinition.FormatDisplay.FormatString = "{ value * 2 }";
            Assert.Equal("510", frequency.Value);
        }
    }
}
