/*
 * Priorities ordered from Once (-3) to VeryHigh (2); the remaining names are aliases that share
 * those values.
 */
namespace BelsaBex.Communications.Parameters;

/// <summary>
/// Post-normalised 
/// </summary>
public enum ParameterPriority
  {
    Once = -3,
    VeryLow = -2,
    Low = -1,
    Normal = 0,
    High = 1,
    VeryHigh = 2,
    BackgroundVerySlow = VeryLow,
    BackgroundSlow = Low,
    HIGH = High,
    RealTime = VeryHigh
}
