using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.CustomLayout;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Xunit;

namespace BelsaBex.Tests.Ots.CustomLayout
{
    /// <summary>
    /// A layout file shown for a P2 drive through the layout manager, with a plain canvas and
    /// factory in place of the program's WPF ones.
    /// </summary>
    public class CustomLayoutTests : IDisposable
    {
        private const string LayoutXml = @"<Canvas PresetSize=""A4Landscape"">
  <TextBlock Name=""Speed""><Position><X>10</X><Y>{ 20 + 5 }</Y></Position><Var Parameter=""P0-01"" /><Text>{ ""Speed "" .. value / 10 }</Text></TextBlock>
  <Led Name=""Running""><Var Parameter=""OutputFrequency"" Name=""f"" /><OnValue>{ f &gt; 0 }</OnValue></Led>
  <Parameter Name=""Frequency""><Var Parameter=""P0-01"" /></Parameter>
  <Led Name=""Spare""><Var Parameter=""P9-99"" Value=""7"" /><OnValue>{ value == 7 }</OnValue></Led>
  <Parameter Name=""Missing""><Var Parameter=""P9-98"" /></Parameter>
</Canvas>";

        private readonly string _folder = Directory.CreateTempSubdirectory("layout").FullName;
        private readonly IDrive _drive;
        private readonly Canvas _canvas = new Canvas();
        private readonly CustomLayoutManager _manager;

        public CustomLayoutTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var repro = new DriveDefinitionRepro(Path.Combine(AppContext.BaseDirectory, "Databases"));
            var definition = repro.GetDefinition(0x1000, new IdlVersion("2.31", ""));
            _drive = DriveFactory.CreateFromVirtualDrive(new ParameterFavouritesService(Path.Combine(_folder, "Favourites")), new LuaServiceFactory().GetNewService(true),
                definition, "P2", repro.GetRating(definition, 0x0203), "Fan");
            var lua = new LuaServiceFactory().GetNewService(true);
            _manager = new CustomLayoutManager(_drive, lua, new Dispatcher(), new Factory(lua, _drive.ParameterManager)) { CanvasWrapper = _canvas };
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private string Write(string name, string xml)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, xml);
            return path;
        }

        private string Shown(string name) => _canvas.Controls.Single(c => c.Item.Name == name).Shown;

        [Fact]
        public void LayoutItemsFollowTheDrivesParameterWhileMonitored()
        {
            _manager.UpdateFromFile(Write("view.xml", LayoutXml));

            Assert.Equal(new[] { "Speed", "Running", "Frequency", "Spare" }, _canvas.Controls.Select(c => c.Item.Name));
            Assert.Equal((10, 25), _canvas.Positions[_canvas.Controls[0]]);
            Assert.Equal(CanvasSize.A4Landscape, _canvas.Size);
            Assert.Equal(("Speed 0", "False", "0.0", "True"), (Shown("Speed"), Shown("Running"), Shown("Frequency"), Shown("Spare")));

            var frequency = _drive.ParameterManager.GetParameter(new IdlParameterObject(0, 1));
            frequency.ValueRaw = new ValueWithStatus(255);
            Assert.Equal("Speed 0", Shown("Speed"));

            _manager.StartMonitor();
            frequency.ValueRaw = new ValueWithStatus(300);
            Assert.Equal(("Speed 30", "True", "30.0"), (Shown("Speed"), Shown("Running"), Shown("Frequency")));

            _manager.StopMonitor();
            frequency.ValueRaw = new ValueWithStatus(0);
            Assert.Equal("True", Shown("Running"));
        }

        [Fact]
        public void SavedLayoutLoadsBack()
        {
            _manager.UpdateFromFile(Write("view.xml", LayoutXml));
            var saved = Path.Combine(_folder, "view.xmltest");

            _manager.SaveView(saved);
            _manager.UpdateFromFile(saved);

            Assert.Equal(4, _canvas.Controls.Count);
            Assert.Equal("{ f > 0 }", ((LedItem)_canvas.Controls[1].Item).OnValue);
            Assert.Equal(("OutputFrequency", "f"), (_canvas.Controls[1].Item.Vars[0].Parameter, _canvas.Controls[1].Item.Vars[0].Name));
            Assert.Throws<InvalidOperationException>(() => _manager.UpdateFromFile(Write("bad.xml", "<Canvas><Led>")));
        }

        /// <summary>
        /// Runs the work at once on the calling thread.
        /// </summary>
        private class Dispatcher : IDispatcherService
        {
            public bool InvokeRequired => false;
            public void Invoke(Action action) => action();
            public Task InvokeAsync(Action action) { action(); return Task.CompletedTask; }
            public Task<T> InvokeAsync<T>(Func<T> callback) => Task.FromResult(callback());
            public void BeginInvoke(Action action) => action();
        }

        private class Canvas : ICanvasWrapper
        {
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
