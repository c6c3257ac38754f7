/*
 * Runs Lua text through one MoonSharp script whose globals persist from run to run, and exposes a
 * drive's parameters to it. Under a lock, RunLuaCode copies each parameter that has a use id into
 * a global as a double and adds the caller's extra values. It then runs the code and writes back,
 * through TrySetRaw, each of those globals that the script left as a different number. The Get
 * methods first ask IsLua whether the text is Lua or a plain literal. StripFlags and Load then
 * turn Lua text into a callable chunk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles;
using MoonSharp.Interpreter;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// Lua over MoonSharp. Before each run the parameters with a use id are copied into globals of
    /// that name as raw values; after the run a global the script changed is written back to its
    /// parameter, which refuses a value out of its range.
    /// </summary>
    public class LuaService : ILuaService
    {
        #region Fields
        /// <summary>
        /// One Script holds all globals, so values left by a run or set by UpdateGlobal remain for
        /// the next run. The soft-sandbox preset limits which standard modules scripts get.
        /// </summary>
        private readonly Script _script = new Script(CoreModules.Preset_SoftSandbox);
        /// <summary>
        /// Serialises RunLuaCode, so the copy-in, run and write-back of two runs cannot interleave
        /// on the shared globals.
        /// </summary>
        private readonly object _lock = new object();
        private IDevice _device;
        #endregion

        #region Constructor
        public LuaService(bool requireStartAndEndFlagsForXml)
        {
            RequireStartAndEndFlagsForXml = requireStartAndEndFlagsForXml;
        }
        #endregion

        #region Properties
        public IParameterManager ParameterManager { get; set; }

        public IDevice Device
        {
            get => _device;
            set
            {
                _device = value;
                // A device that is not a drive sets ParameterManager to null, and scripts then get
                // no parameter globals.
                ParameterManager = (value as IDrive)?.ParameterManager;
            }
        }

        public Action<string> DebugPrint
        {
            set => _script.Options.DebugPrint = value;
        }

        public bool PerformanceStatsEnabled
        {
            get => _script.PerformanceStats.Enabled;
            set => _script.PerformanceStats.Enabled = value;
        }

        public bool RequireStartAndEndFlagsForXml { get; set; }

        /// <summary>
        /// Every global of the script, the standard library included.
        /// </summary>
        public IEnumerable<TablePair> ScriptGlobals => _script.Globals.Pairs.ToList();
        #endregion

        #region Running code
        public T RunLuaCode<T>(string code, IDictionary<string, object> values = null)
        {
            lock (_lock)
            {
                // Parameters without a use id have no global name and are skipped; a null manager
                // gives an empty list.
                var parameters = ParameterManager?.Parameters
                    .OfType<Parameter>()
                    .Where(p => !string.IsNullOrEmpty(p.ParameterUseId))
                    .ToList() ?? new List<Parameter>();
                // A snapshot of each value as it was put in, so only the globals the script
                // actually changed are written back.
                var before = new Dictionary<Parameter, double>();
                foreach (var parameter in parameters)
                {
                    before[parameter] = parameter.ValueRaw.AsDouble;
                    // This overwrites whatever an earlier run left in the global, so the
                    // parameter's current raw value wins.
                    _script.Globals[parameter.ParameterUseId] = before[parameter];
                }
                if (values != null)
                {
                    // Extra values are set after the parameters. A key equal to a use id therefore
                    // replaces that value, and because it differs from the snapshot it is written
                    // back. The extra values stay in the globals after the run.
                    foreach (var pair in values)
                        _script.Globals[pair.Key] = pair.Value;
                }

                // A script error throws here, before any write-back, so the parameters stay
                // untouched.
                var result = _script.Call(Load(StripFlags(code)));

                var changes = parameters
                    .Select(p => (Parameter: p, Global: _script.Globals.Get(p.ParameterUseId)))
                    .Where(c => c.Global.Type == DataType.Number && c.Global.Number != before[c.Parameter])
                    .ToList();
                foreach (var change in changes)
                    change.Parameter.TrySetRaw((decimal)change.Global.Number);
                if (typeof(T) == typeof(DynValue))
                    return (T)(object)result;
                // nil gives default(T), for example 0 for double; any other value is converted by
                // MoonSharp.
                return result.IsNil() ? default : result.ToObject<T>();
            }
        }

        public string GetStringFromLuaCode(string code)
        {
            if (!IsLua(code))
                return code;
            var result = RunLuaCode<DynValue>(code);
            // CastToString gives null for values without a string form, such as a table or nil.
            return result?.CastToString();
        }

        public double GetDoubleFromLuaCode(string code)
        {
            // A plain value must be a number in the invariant culture, such as "1.5"; any other
            // text makes double.Parse throw.
            if (!IsLua(code))
                return double.Parse(code, CultureInfo.InvariantCulture);
            return RunLuaCode<double>(code);
        }

        public bool GetBoolFromLuaCode(string code)
        {
            if (!IsLua(code))
                return bool.Parse(code.Trim());
            // By Lua truth rules only nil and false are false, so a returned 0 counts as true.
            return RunLuaCode<DynValue>(code)?.CastToBool() ?? false;
        }

        /// <summary>
        /// Text is run as Lua when it is flagged with { }, or always when flags are not required.
        /// </summary>
        private bool IsLua(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
                return false;
            // Blank text is never run as Lua.
            return !RequireStartAndEndFlagsForXml || LuaUtils.ContainsLua(code);
        }

        private static string StripFlags(string code)
        {
            code = code.Trim();
            // When LuaUtils.ContainsLua accepts the trimmed text, its first and last characters
            // are dropped. Taking braces as the flags, "{ P1 * 2 }" becomes " P1 * 2 ". Other text
            // runs unchanged.
            return LuaUtils.ContainsLua(code) ? code.Substring(1, code.Length - 2) : code;
        }

        /// <summary>
        /// A lone expression such as "P1 * 2" is read as "return P1 * 2"; anything else as a chunk.
        /// </summary>
        private DynValue Load(string code)
        {
            try
            {
                // The return form is tried first so that an expression yields its value. A
                // statement such as "P1 = 3" is not valid after return, so it raises
                // SyntaxErrorException and is loaded as a chunk instead.
                return _script.LoadString("return " + code);
            }
            catch (SyntaxErrorException)
            {
                return _script.LoadString(code);
            }
        }
        #endregion

        #region Globals and statistics
        /// <summary>
        /// The value is stored as a double, like the parameter globals, so scripts compare numbers
        /// of the same kind.
        /// </summary>
        public void UpdateGlobal(string name, decimal value) => _script.Globals[name] = (double)value;

        public void UpdateGlobal(string name, bool value) => _script.Globals[name] = value;

        public void UpdateGlobal(string name, string value) => _script.Globals[name] = value;

        /// <summary>
        /// MoonSharp's counters collect only while PerformanceStatsEnabled is set.
        /// </summary>
        public string GetPerformanceStats() => _script.PerformanceStats.GetPerformanceLog();
        #endregion
    }
}
