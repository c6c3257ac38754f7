/*
 * Declares small option enumerations in which every member has an explicit integer counting up
 * from zero; four types carry [Serializable] and two do not.
 */
using System;

namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    public enum ParamValue
    {
        Current = 0,
        Min = 1,
        Max = 2,
        FactoryDefault = 3,
        UserDefault = 4
    }

    [Serializable]
    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Stretch = 3
    }

    [Serializable]
    public enum AllowedEditModes
    {
        AllModes = 0,
        OfflineMode = 1,
        OnlineMode = 2
    }

    [Serializable]
    public enum CanvasSize
    {
        /// <summary>
        /// Custom is zero, so a CanvasSize field that was never assigned reads as Custom.
        /// </summary>
        Custom = 0,
        A4Portrait = 1,
        A4Landscape = 2,
        A3Portrait = 3,
        A3Landscape = 4
    }

    public enum ParameterIdDisplay
    {
        Custom = 0,
        GroupParameter = 1,
        Parameter = 2
    }

    public enum DefaultMonitorMode
    {
        None = 0,
        Gauge = 1,
        Value = 2
    }

}
