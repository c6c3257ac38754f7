using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaBex.Communications.Parameters;
using BelsaBex.FileUtilities;
using BelsaBex.Logging;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.CustomLayout
{
    /// <summary>
    /// Shows a layout file for a drive: its items built by the control factory onto the canvas,
    /// and, while monitoring, the parameters the items' Var entries name polled from the drive by a
    /// parameter monitor, each item brought up to date when one of its parameters changes. A Var
    /// is given to the item's { } expressions as a Lua global of its name.
    /// </summary>
    public class CustomLayoutManager : IDisposable
    {
        #region Fields
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<CustomLayoutManager>();
        private readonly IDrive _drive;
        private readonly ILuaService _luaService;
        private readonly IDispatcherService _dispatcher;
        private readonly IControlFactory _controlFactory;
        private readonly List<VariableLink> _links = new List<VariableLink>();
        private readonly List<ILayoutViewControl> _controls = new List<ILayoutViewControl>();
        private StorableLayout _layout;
        private bool _isMonitoring;
        private IParameterMonitor _monitor;
        #endregion

        #region Constructor
        public CustomLayoutManager(IDrive drive, ILuaService luaService, IDispatcherService dispatcher, IControlFactory controlFactory)
        {
            _drive = drive;
            _luaService = luaService;
            _dispatcher = dispatcher;
            _controlFactory = controlFactory;
            _luaService.ParameterManager = drive.ParameterManager;
        }
        #endregion

        #region Properties
        public ICanvasWrapper CanvasWrapper { get; set; }

        /// <summary>
        /// The folder the layout's images are read from.
        /// </summary>
        public string ImagePath
        {
            get => _controlFactory.ImagePath;
            set => _controlFactory.ImagePath = value;
        }
        #endregion

        #region Layout
        /// <summary>
        /// Reads the layout file and builds its items in place of any shown before. Items the
        /// factory gives no control, e.g. a parameter the drive lacks, are left out.
        /// </summary>
        public void UpdateFromFile(string filePath)
        {
            var layout = new XmlDataProcessor().DeserialiseXmlData<StorableLayout>(File.ReadAllBytes(filePath));
            var wasMonitoring = _isMonitoring;
            StopMonitor();
            ClearControls();
            _layout = layout;
            CanvasWrapper.SetCanvasSize(layout);
            foreach (var item in layout.Items)
            {
                var control = _controlFactory.GetControl(item);
                if (control == null)
                {
                    Log.LogWarning("Layout item {Name} ({Type}) is not shown", item.Name, item.GetType().Name);
                    continue;
                }
                CanvasWrapper.Add(control);
                Link(control);
                var x = _luaService.GetDoubleFromLuaCode(item.Position.X);
                var y = _luaService.GetDoubleFromLuaCode(item.Position.Y);
                control.Position = new HighPrecisionPoint(x, y);
                CanvasWrapper.SetPosition(control, (int)x, (int)y);
            }
            foreach (var link in _links)
                Update(link);
            if (wasMonitoring)
                StartMonitor();
        }

        /// <summary>
        /// Writes the layout shown to a file.
        /// </summary>
        public void SaveView(string filePath)
        {
            File.WriteAllBytes(filePath, new XmlDataProcessor().SerializeXmlData(_layout, true));
        }

        /// <summary>
        /// Keeps the control, and those inside it, with the parameters their Var entries name.
        /// </summary>
        private void Link(ILayoutViewControl control)
        {
            _controls.Add(control);
            var item = control.Item;
            if (item.Vars.Count > 0)
            {
                var variables = item.Vars.ToDictionary(v => v, v => FindParameter(v.Parameter));
                _links.Add(new VariableLink(item, control, variables));
            }
            foreach (var child in control.Children ?? Enumerable.Empty<ILayoutViewControl>())
                Link(child);
        }

        /// <summary>
        /// By the id shown to the user (P1-01, PUID - 101) or else by the use id; null if the
        /// drive lacks it.
        /// </summary>
        private IParameter FindParameter(string name)
        {
            var id = Parameter.GetObjectIdFrom(name);
            var parameter = id != null ? _drive.ParameterManager.GetParameter(id) : _drive.ParameterManager.GetParameter(name);
            if (parameter == null)
                Log.LogWarning("The layout's parameter {Name} is not a parameter of this drive; its Var value is used", name);
            return parameter;
        }

        /// <summary>
        /// Gives the item's Var values to Lua and has its control re-evaluate its expressions.
        /// </summary>
        private void Update(VariableLink link)
        {
            foreach (var variable in link.Variables)
            {
                if (variable.Value != null)
                    _luaService.UpdateGlobal(variable.Key.Name, GetValue(variable.Value, variable.Key.ParamValue));
                else if (decimal.TryParse(variable.Key.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var number))
                    _luaService.UpdateGlobal(variable.Key.Name, number);
                else
                    _luaService.UpdateGlobal(variable.Key.Name, variable.Key.Value);
            }
            link.Control.Update(link);
        }

        private static decimal GetValue(IParameter parameter, ParamValue which)
        {
            return which switch
            {
                ParamValue.Min => parameter.MinRaw.AsDecimal,
                ParamValue.Max => parameter.MaxRaw.AsDecimal,
                ParamValue.FactoryDefault => parameter.FactoryDefaultRaw.AsDecimal,
                ParamValue.UserDefault => parameter.UserDefaultRaw.AsDecimal,
                _ => parameter.ValueRaw.AsDecimal
            };
        }

        private void ClearControls()
        {
            CanvasWrapper?.DisposeOfChildren();
            _controls.Clear();
            _links.Clear();
        }
        #endregion

        #region Monitoring
        /// <summary>
        /// Polls the items' parameters from the drive; from now on a change of a parameter an
        /// item reads updates that item. The monitor is started on the dispatcher, whose thread
        /// its values come back to, and before its parameters are added, as the monitor's loop
        /// drops what is added while it is stopped.
        /// </summary>
        public void StartMonitor()
        {
            if (_isMonitoring)
                return;
            _isMonitoring = true;
            _drive.ParameterManager.ParameterValueChanged += ParameterManager_ParameterValueChanged;
            _monitor = _drive.GetParameterMonitor("Custom layout");
            _monitor.ParameterValueChanged += Monitor_ParameterValueChanged;
            _dispatcher.Invoke(_monitor.Start);
            foreach (var objectId in _links.SelectMany(l => l.Variables.Values).Where(p => p != null).Select(p => p.ObjectId).Distinct())
                _monitor.AddParameter(objectId);
        }

        public void StopMonitor()
        {
            if (!_isMonitoring)
                return;
            _isMonitoring = false;
            _drive.ParameterManager.ParameterValueChanged -= ParameterManager_ParameterValueChanged;
            _monitor.Stop();
            _monitor.ParameterValueChanged -= Monitor_ParameterValueChanged;
            _monitor = null;
        }

        /// <summary>
        /// Takes the value read into the drive's parameter, which then updates the items reading it.
        /// </summary>
        private void Monitor_ParameterValueChanged(object sender, ParameterChangedEventArgs e)
        {
            var parameter = _drive.ParameterManager.GetParameter(e.Parameter);
            if (parameter != null && e.Value.IsStatusOk)
                parameter.ValueRaw = e.Value;
        }

        private void ParameterManager_ParameterValueChanged(object sender, ObjectIdentifier objectId)
        {
            _dispatcher.Invoke(() =>
            {
                foreach (var link in _links.Where(l => l.Reads(objectId)).ToList())
                {
                    try
                    {
                        Update(link);
                    }
                    catch (Exception ex)
                    {
                        Log.LogError(ex, "Failed to update layout item {Name}", link.ObjectType.Name);
                    }
                }
            });
        }
        #endregion

        #region Language and closing
        public void UpdateLanguage(string languageCode)
        {
            foreach (var control in _controls)
                control.UpdateLanguage(languageCode);
        }

        /// <summary>
        /// Stops monitoring, so that nothing updates the controls while the view closes.
        /// </summary>
        public void PrepareToClose()
        {
            StopMonitor();
        }

        public void Dispose()
        {
            StopMonitor();
            ClearControls();
        }
        #endregion
    }
}
