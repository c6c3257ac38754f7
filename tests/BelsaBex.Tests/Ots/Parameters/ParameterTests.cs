/*
 * Builds parameter managers from the test database for two definitions, each with a rating, and
 * checks what the grid relies on. Range, list, binary and log parameters are found by id, object
 * id and name, and values convert between raw and display text. Lua formulas and legacy
 * expressions recompute limits, units, options and group visibility when other parameters change.
 * Out-of-range or unparsable input is refused without marking a change. A Lua service shared with
 * the manager reads and writes parameters as script globals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using MoonSharp.Interpreter;
using Xunit;

namespace BelsaBex.Tests.Ots.Parameters
{
    /// <summary>
    /// The shipped database's two drive types built into parameters, as a drive does it.
    /// </summary>
    public class ParameterTests
    {
        private static readonly DriveDefinitionRepro Repro = new DriveDefinitionRepro(Path.Combine(AppContext.BaseDirectory, "Databases"));

        public ParameterTests()
        {
            // Display strings such as "50.0" are compared literally, so the decimal separator must
            // not depend on the machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// The manager registers its parameters with the Lua service it is given, so a test that
        /// runs scripts passes in its own service to reach them.
        /// </summary>
        private static ParameterManager Build(ushort idCode, string version, ushort ratingCode, ILuaService lua = null)
        {
            var definition = Repro.GetDefinition(idCode, new IdlVersion(version, ""));
            return new ParameterManager(definition, Repro.GetRating(definition, ratingCode), lua ?? new LuaServiceFactory().GetNewService(true));
        }

        [Fact]
        public void Gen3DriveParametersFromTheDatabase()
        {
            var manager = Build(0x3000, "25.1.7", 0x0101);

            var maxSpeed = Assert.IsType<RangeParameter>(manager.FindDriveParameterById("P1-01"));
            // One decimal place of scaling: a display of 50.0 is raw 500, which matches the raw
            // limits asserted in the tests below.
            Assert.Equal(("50.0", "Hz", "0.0", "500.0"), (maxSpeed.DisplayValue, maxSpeed.Units, maxSpeed.DisplayMin, maxSpeed.DisplayMax));
            // The same parameter object is reached by drive id, by the object id parsed from "PUID
            // - 101" and by name.
            Assert.Same(maxSpeed, manager.GetParameter(Parameter.GetObjectIdFrom("PUID - 101")));
            Assert.Same(maxSpeed, manager.GetParameter("MaxSpeed"));
            Assert.Equal("Basic parameters", maxSpeed.OwnerGroup.Description);
            Assert.True(manager.FindDriveParameterById("P0-01").IsReadOnly);

            var stopMode = Assert.IsType<ListParameter>(manager.GetParameter("StopMode"));
            Assert.Equal("Ramp to stop", stopMode.DisplayValue);
            // Setting the option's text stores that option's index, here 1.
            stopMode.DisplayValue = "Coast to stop";
            Assert.Equal(1, stopMode.ValueRaw.AsInt);

            var inputs = Assert.IsType<BinaryParameter>(manager.GetParameter("DigitalInputs"));
            // 5 is binary 101, shown as four bits "0101", while Bits lists inputs lowest first:
            // true, false, true, false.
            inputs.ValueRaw = new ValueWithStatus(5);
            Assert.Equal("0101", inputs.DisplayValue);
            Assert.Equal(new[] { true, false, true, false }, inputs.Bits.Select(b => b.Value));
            Assert.Equal("Digital input 3", inputs.Bits.ElementAt(2).Caption);

            var log = Assert.IsType<LogParameter>(manager.FindDriveParameterById("P0-10"));
            // A log parameter owns its base uid and sub-indices 1 to 3, and looking up any
            // sub-index returns the log itself.
            Assert.Equal(new ObjectIdentifier[] { new ParameterUid(10), new ParameterUid(10, 1), new ParameterUid(10, 2), new ParameterUid(10, 3) }, log.SubIndexs);
            Assert.Same(log, manager.GetParameter(new ParameterUid(10, 3)));
        }

        [Fact]
        public void Gen3LuaFormulasGiveDisplayRangeAndVisibility()
        {
            var manager = Build(0x3000, "25.1.7", 0x0101);
            var visibilityChanges = 0;
            // Counts visibility events so the test can check that one change of the Visibility
            // parameter raises exactly one.
            manager.VisibilityParameterValueChanged += (_, _) => visibilityChanges++;

            var current = manager.GetParameter("MotorCurrent");
            Assert.Equal("5.8", current.DisplayValue);
            // 3.2 at one decimal place is stored as raw 32.
            current.DisplayValue = "3.2";
            Assert.Equal(32, current.ValueRaw.AsInt);

            var minSpeed = manager.GetParameter("MinSpeed");
            Assert.Equal(500, minSpeed.MaxRaw.AsInt);
            // The MinSpeed limit is a formula over MaxSpeed: 50.0 gives raw 500, and 40.0 gives
            // raw 400 as soon as MaxSpeed is set.
            manager.GetParameter("MaxSpeed").DisplayValue = "40.0";
            Assert.Equal(400, minSpeed.MaxRaw.AsInt);

            var extended = manager.GetAllParameterGroups().Single(g => g.Description == "Extended parameters");
            Assert.False(extended.IsVisible);
            manager.GetParameter("Visibility").DisplayValue = "101";
            Assert.True(extended.IsVisible);
            Assert.Equal(1, visibilityChanges);
        }

        [Fact]
        public void Gen2LegacyExpressionsGiveRangeUnitsDisplayAndConditions()
        {
            // The same definition gives MaxSpeed a raw limit of 5000 with rating 0x0203 and 6000
            // with rating 0x0242, so limits depend on the rating.
            var kw = Build(0x1000, "2.31", 0x0203);
            Assert.Equal(5000, kw.GetParameter("MaxSpeed").MaxRaw.AsInt);
            Assert.Equal(6000, Build(0x1000, "2.31", 0x0242).GetParameter("MaxSpeed").MaxRaw.AsInt);

            var minSpeed = Assert.IsType<RangeParameter>(kw.GetParameter("MinSpeed"));
            Assert.Equal(500, minSpeed.MaxRaw.AsInt);
            Assert.Equal("Hz", minSpeed.Units);
            var unitsChanged = false;
            minSpeed.UnitsChanged += (_, _) => unitsChanged = true;
            // Setting MotorSpeed switches MinSpeed's units from Hz to rpm and raises UnitsChanged.
            kw.GetParameter("MotorSpeed").DisplayValue = "1500";
            Assert.Equal("rpm", minSpeed.Units);
            Assert.True(unitsChanged);

            var file = new ParameterFile();
            file.Parameters.Items.Add(new LogParam { Id = "P0-13", SubParams = { new LogSubParam { Value = 3 }, new LogSubParam { Value = 6 } } });
            // The file gives only two log entries. They become the first two trip names, and the
            // remaining sub-entries show "No trip".
            kw.UpdateParametersFromFile(file);
            Assert.Equal("Over current, Over voltage, No trip, No trip", kw.FindDriveParameterById("P0-13").DisplayValue);

            var controlSource = Assert.IsType<ListParameter>(kw.GetParameter("ControlSource"));
            Assert.Equal(2, controlSource.Options.Count());
            Assert.False(kw.GetAllParameterGroups().Last().IsVisible);
            // With Visibility at 101, ControlSource gains a third option and the last group
            // becomes visible.
            kw.GetParameter("Visibility").DisplayValue = "101";
            Assert.Equal(3, controlSource.Options.Count());
            Assert.True(kw.GetAllParameterGroups().Last().IsVisible);

            var frequency = kw.GetParameter(new IdlParameterObject(0, 1));
            frequency.ValueRaw = new ValueWithStatus(255);
            // A monitor expression is evaluated against the parameter: with the raw value 255 it
            // gives 30.
            Assert.Equal(30, new MonitorExpressionProcessor().Process(frequency, "CURRENT(0) / 10 + MAX(0) / 1000"));
        }

        [Fact]
        public void ValueOutsideItsRangeIsRefused()
        {
            var manager = Build(0x3000, "25.1.7", 0x0101);
            var maxSpeed = manager.GetParameter("MaxSpeed");
            var notified = new List<string>();
            maxSpeed.PropertyChanged += (_, e) => notified.Add(e.PropertyName);
            ObjectIdentifier changed = null;
            manager.ParameterValueChanged += (_, id) => changed = id;

            // 600.0 is above the 500.0 maximum, "fast" does not parse and "Brake to stop" is not
            // an option, so all three are refused.
            maxSpeed.DisplayValue = "600.0";
            maxSpeed.DisplayValue = "fast";
            manager.GetParameter("StopMode").DisplayValue = "Brake to stop";

            Assert.Equal("50.0", maxSpeed.DisplayValue);
            Assert.Equal(0, manager.GetParameter("StopMode").ValueRaw.AsInt);
            Assert.False(manager.HasParametersChanged);
            Assert.Null(changed);
            // A refused entry still raises PropertyChanged for DisplayValue, although nothing is
            // marked changed and ParameterValueChanged is not raised.
            Assert.Contains(nameof(IParameter.DisplayValue), notified);

            // A value inside the range is stored as raw 455, marks the manager changed and reports
            // the parameter's object id.
            maxSpeed.DisplayValue = "45.5";
            Assert.Equal(455, maxSpeed.ValueRaw.AsInt);
            Assert.True(manager.HasParametersChanged);
            Assert.Equal(maxSpeed.ObjectId, changed);
            // Dropping the pending writes clears the changed flag.
            manager.CancelWriteRequests();
            Assert.False(manager.HasParametersChanged);
        }

        [Fact]
        public void LuaScriptReadsAndWritesParameters()
        {
            var lua = new LuaServiceFactory().GetNewService(false);
            var manager = Build(0x3000, "25.1.7", 0x0101, lua);
            var printed = new List<string>();
            lua.DebugPrint = printed.Add;

            // Script globals carry raw values: MaxSpeed is 500, so MinSpeed becomes 250 and the
            // script returns 501. Lua numbers come back as double.
            var result = lua.RunLuaCode<object>("print('max ' .. MaxSpeed)\nMinSpeed = MaxSpeed / 2\nAccelTime = -1\nreturn MaxSpeed + 1");

            Assert.Equal(501d, result);
            Assert.Equal(new[] { "max 500" }, printed);
            Assert.Equal(250, manager.GetParameter("MinSpeed").ValueRaw.AsInt);
            Assert.True(manager.GetParameter("MinSpeed").WriteRequired);
            // -1 is refused, so AccelTime keeps its raw value of 500.
            Assert.Equal(500, manager.GetParameter("AccelTime").ValueRaw.AsInt);
            // Every parameter name is a script global, including ones the script never touched.
            Assert.Contains(((LuaService)lua).ScriptGlobals, g => g.Key.String == "StopMode");
        }

        [Fact]
        public void ScriptErrorsAreThrownAsInterpreterExceptions()
        {
            var lua = new LuaServiceFactory().GetNewService(true);
            // Text outside braces comes back unchanged, and only code inside braces is evaluated,
            // so "{ 2 * 3 }" gives 6.
            Assert.Equal("plain text", lua.GetStringFromLuaCode("plain text"));
            Assert.Equal(6, lua.GetDoubleFromLuaCode("{ 2 * 3 }"));

            // Indexing a nil value at run time throws an InterpreterException, and its decorated
            // message carries the Lua error.
            var runtime = Assert.ThrowsAny<InterpreterException>(() => lua.RunLuaCode<object>("{ return nothing.here }"));
            Assert.Contains("attempt to index a nil", runtime.DecoratedMessage);
            // Bad syntax throws SyntaxErrorException, which is a subtype of InterpreterException.
            Assert.IsType<SyntaxErrorException>(Assert.ThrowsAny<InterpreterException>(() => lua.GetBoolFromLuaCode("{ x = = 1 }")));
        }
    }
}
