using BelsaBex.Logging;
using Microsoft.Extensions.Logging;
using SciChart.Core.Utility;

namespace IxviVelStudio2.Scicharts;

/// <summary>
/// Logging for Scichart that uses Serilog for debug writing so the logs are captured in the Logging folder.
/// </summary>
public class MyScichartLogger : ISciChartLoggerFacade
{
    private static readonly ILogger Logger = LogFactoryManager.CreateLogger(nameof(MyScichartLogger));

    /// <summary>
    /// Logging for Scichart that uses Serilog for debug writing so the logs are captured in the Logging folder.
    /// </summary>
    /// <param name="formatString">
    /// The log message
    /// </param>
    /// <param name="args">
    /// The log parameter
    /// </param>
   public void Log(string formatString, params object[] args)
    {
        // Written at Debug level, so these entries appear only when the log is configured to
        // include Debug. formatString is used as the message template for args.
        Logger.LogDebug(formatString, args);
    }
}
