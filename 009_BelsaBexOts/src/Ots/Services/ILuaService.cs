using System;
using System.Collections.Generic;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// Runs Lua code with the drive's parameters as globals, for formulas, layouts, block diagrams
    /// and the Lua debug screen.
    /// </summary>
    public interface ILuaService
    {
        /// <summary>
        /// The parameters offered to scripts as globals, by their use id; null gives none.
        /// </summary>
        IParameterManager ParameterManager { get; set; }

        /// <summary>
        /// The device the scripts run for; setting a drive offers its parameters as globals.
        /// </summary>
        IDevice Device { get; set; }

        /// <summary>
        /// Receives the text of the script's print calls.
        /// </summary>
        Action<string> DebugPrint { set; }

        bool PerformanceStatsEnabled { get; set; }

        /// <summary>
        /// When set, text counts as Lua only inside { }; other text is taken as a plain value.
        /// </summary>
        bool RequireStartAndEndFlagsForXml { get; set; }

        /// <summary>
        /// Runs the code and converts its return value. Script errors are thrown as MoonSharp
        /// InterpreterException.
        /// </summary>
        /// <param name="code">The Lua chunk, or a single expression.</param>
        /// <param name="values">Extra globals set for this run, e.g. "value" for a formula.</param>
        T RunLuaCode<T>(string code, IDictionary<string, object> values = null);

        string GetStringFromLuaCode(string code);

        double GetDoubleFromLuaCode(string code);

        bool GetBoolFromLuaCode(string code);

        void UpdateGlobal(string name, decimal value);

        void UpdateGlobal(string name, bool value);

        void UpdateGlobal(string name, string value);

        string GetPerformanceStats();
    }
}
