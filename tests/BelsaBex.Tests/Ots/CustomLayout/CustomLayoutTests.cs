/*
 * Shows a layout file on a test canvas for a drive taken from the shared online fixture. It checks
 * what each control shows offline, while monitoring live values, and after monitoring stops.
 * ShowAsync writes the layout into a temporary folder and loads it through a CustomLayoutManager.
 * That manager's dispatcher runs work at once, its factory builds controls that evaluate Lua, and
 * its canvas records controls and positions. The manager adds each control the factory returns and
 * updates it, and Shown reads a control's text by item name. A second test saves and reloads the
 * layout and checks that a malformed file throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.CustomLayout;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.Tests.Ots.Online;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Nito.AsyncEx;
using Xunit;

namespace BelsaBex.Tests.Ots.CustomLayout
{
    /// <summary>
    /// A layout file shown through the layout manager for the stand-in's Gen2 drive, with a plain
    /// canvas and factory in place of the program's WPF ones.
    /// </summary>
    [Collection("Online drives")]
    public class CustomLayoutTests(OnlineDriveFixture fixture) : IDisposable
    {
        /// <summary>
        /// Braced texts are Lua expressions: Y { 20 + 5 } gives 25, and Speed prints value / 10.
        /// &amp;gt; is the XML escape for &gt; in Running's expression. Spare's Var carries Value
        /// 7, so it shows True before any drive value is read. Missing names a parameter the drive
        /// lacks, so only four of the five items get controls.
        /// </summary>
        private const string LayoutXml = @"<Canvas PresetSize=""A4Landscape"">
  <TextBlock Name=""Speed""><Position><X>10</X><Y>{ 20 + 5 }</Y></Position><Var Parameter=""P0-01"" /><Text>{ ""Speed "" .. value / 10 }</Text></TextBlock>
  <Led Name=""Running""><Var Parameter=""OutputFrequency"" Name=""f"" /><OnValue>{ f &gt; 0 }</OnValue></Led>
  <Parameter Name=""Frequency""><Var Parameter=""P0-01"" /></Parameter>
  <Led Name=""Spare""><Var Parameter=""P9-99"" Value=""7"" /><OnValue>{ value == 7 }</OnValue></Led>
  <Parameter Name=""Missing""><Var Parameter=""P9-98"" /></Parameter>
</Canvas>";

        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own folder, which
        /// Dispose removes.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("layout").FullName;
        private readonly Canvas _canvas = new Canvas();

        public void Dispose() => Directory.Delete(_folder, true);

        private async Task<(IDrive, CustomLayoutManager)> ShowAsync()
        {
            // Invariant culture makes decimal displays use a point, as in "0.0" and "30.0".
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var drive = await fixture.Discovery.GetDriveAsync(CancellationToken.None, fixture.Gen2Address, 1);
            var lua = new LuaServiceFactory().GetNewService(true);
            // The canvas must be set before UpdateFromFile, which places the controls on it.
            var manager = new CustomLayoutManager(drive, lua, new Dispatcher(), new Factory(lua, drive.ParameterManager)) { CanvasWrapper = _canvas };
            manager.UpdateFromFile(Write("view.xml", LayoutXml));
            return (drive, manager);
        }

        private string Write(string name, string xml)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, xml);
            return path;
        }

        private string Shown(string name) => _canvas.Controls.Single(c => c.Item.Name == name).Shown;

        /// <summary>
        /// Run in a context of its own, as on the program's UI thread, which the monitor's values come back to.
        /// </summary>
        [Fact]
        public void LayoutItemsFollowAParameterTheDriveChangesWhileMonitored() => AsyncContext.Run(async () =>
        {
            // P0-01 starts at 0, so the first display reads "Speed 0" and "0.0".
            fixture.StandIn.Gen2.ReadOnly[1] = 0;
            var (drive, manager) = await ShowAsync();

            Assert.Equal(new[] { "Speed", "Running", "Frequency", "Spare" }, _canvas.Controls.Select(c => c.Item.Name));
            Assert.Equal((10, 25), _canvas.Positions[_canvas.Controls[0]]);
            Assert.Equal(CanvasSize.A4Landscape, _canvas.Size);
            Assert.Equal(("Speed 0", "False", "0.0", "True"), (Shown("Speed"), Shown("Running"), Shown("Frequency"), Shown("Spare")));

            await drive.GoOnLine();
            manager.StartMonitor();
            var frequency = drive.ParameterManager.GetParameter(new IdlParameterObject(0, 1));
            var followed = new TaskCompletionSource();
            // The event fires for any parameter, so the handler checks P0-01's value. TrySetResult
            // tolerates the event firing again after the result is set.
            drive.ParameterManager.ParameterValueChanged += (_, _) => { if (frequency.ValueRaw.AsInt == 300) followed.TrySetResult(); };
            // The value 300 traces to "Speed 30" (300 / 10), "30.0" and Running True.
            fixture.StandIn.Gen2.ReadOnly[1] = 300;   // P0-01, output frequency
            await followed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(("Speed 30", "True", "30.0"), (Shown("Speed"), Shown("Running"), Shown("Frequency")));

            // Once the monitor stops and the drive goes offline, a local change of P0-01 to 0
            // leaves Running at True, because the controls no longer update from it.
            manager.StopMonitor();
            await drive.GoOffLine();
            fixture.StandIn.Gen2.ReadOnly[1] = 0;
            frequency.ValueRaw = new ValueWithStatus(0);
            Assert.Equal("True", Shown("Running"));
        });

        [Fact]
        public async Task SavedLayoutLoadsBack()
        {
            var (_, manager) = await ShowAsync();
            var saved = Path.Combine(_folder, "view.xmltest");

            manager.SaveView(saved);
            manager.UpdateFromFile(saved);

            // A count of 4, not 8, shows that reloading cleared the canvas before adding.
            Assert.Equal(4, _canvas.Controls.Count);
            // The escaped > comes back unescaped in OnValue.
            Assert.Equal("{ f > 0 }", ((LedItem)_canvas.Controls[1].Item).OnValue);
            Assert.Equal(("OutputFrequency", "f"), (_canvas.Controls[1].Item.Vars[0].Parameter, _canvas.Controls[1].Item.Vars[0].Name));
            // The XML is truncated, and XmlSerializer reports read errors as
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => manager.UpdateFromFile(Write("bad.xml", "<Canvas><Led>")));
        }

        /// <summary>
        /// Runs the work at once on the calling thread.
        /// </summary>
        private class Dispatcher : IDispatcherService
        {
            public bool InvokeRequired => false;
            public void Invoke(Action action) => action();
            /// <summary>
            /// Both InvokeAsync forms run the work before returning a completed task, so any
            /// exception reaches the caller directly.
            /// </summary>
            public Task InvokeAsync(Action action) { action(); return Task.CompletedTask; }
            public Task<T> InvokeAsync<T>(Func<T> callback) => Task.FromResult(callback());
            public void BeginInvoke(Action action) => action();
        }

        private class Canvas : ICanvasWrapper
        {
            /// <summary>
            /// Controls keep the order in which they were added, and Positions holds the last
            /// position per control. SetX and SetY are ignored, so only SetPosition is recorded.
            /// </summary>
            public readonly List<Control> Controls = new List<Control>();
            public readonly Dictionary<ILayoutViewControl, (int, int)> Positions = new Dictionary<ILayoutViewControl, (int, int)>();
            public CanvasSize Size;
            public void AttachCanvas(object canvas) { }
            public void Clear() => Controls.Clear();
            public void Add(ILayoutViewControl control) => Controls.Add((Control)control);
            public void SetPosition(ILayoutViewControl control, int x, int y) => Positions[control] = (x, y);
            public void SetX(ILayoutViewControl control, int x) { }
            public void SetY(ILayoutViewControl control, int y) { }
            public void DisposeOfChildren() => Clear();
            public void SetCanvasSize(StorableLayout layout) => Size = layout.PresetSize;
        }

        /// <summary>
        /// As the program's factory: a parameter item for a parameter the drive lacks gets no control.
        /// </summary>
        private class Factory(ILuaService lua, IParameterManager parameters) : IControlFactory
        {
            public string ImagePath { get; set; }

            public ILayoutViewControl GetControl(BaseItem item)
            {
                IParameter parameter = null;
                // Only parameter items need a drive parameter, whose id is read from the item's
                // first Var. Returning null makes the manager leave the item off the canvas.
                if (item is BelsaBex.UserFiles.OTP.ParameterItem)
                {
                    parameter = parameters.GetParameter(Parameter.GetObjectIdFrom(item.Vars[0].Parameter));
                    if (parameter == null)
                        return null;
                }
                return new Control(item, lua, parameter);
            }
        }

        /// <summary>
        /// Shows what its item's expression, or its parameter, gives at each update.
        /// </summary>
        private class Control(BaseItem item, ILuaService lua, IParameter parameter) : ILayoutViewControl
        {
            public string Shown;
            public BaseItem Item => item;
            public ILuaService LuaService => lua;
            public bool CanBeMoved { get; set; }
            public HighPrecisionPoint Position { get; set; }
            public IEnumerable<ILayoutViewControl> Children => null;
            public void InitialiseFromItem() { }
            public void UpdateLanguage(string languageCode) { }

            public void Update(VariableLink link)
            {
                // Text items show the Lua result of their first text entry, and LEDs show the Lua
                // bool as "True" or "False". Any other item shows its parameter's display value.
                Shown = link.ObjectType switch
                {
                    TextItem text => lua.GetStringFromLuaCode(text.Text[0].Value),
                    LedItem led => lua.GetBoolFromLuaCode(led.OnValue).ToString(),
                    _ => parameter.DisplayValue
                };
            }
        }
    }
}
