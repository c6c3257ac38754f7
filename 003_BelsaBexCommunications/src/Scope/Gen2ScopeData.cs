using System;
using BelsaBex.Communications.Utils;

namespace BelsaBex.Communications.Scope;

/// <summary>
/// Represents the parameter data for a gen-2 scope
/// </summary>
public class Gen2ScopeData
{
    ///<summary>
    /// The data for channel 1
    ///</summary>
    public int Channel1Data { get; set; }

    ///<summary>
    /// The data for channel 2
    ///</summary>
    public int Channel2Data { get; set; }

    ///<summary>
    /// The data for channel 3
    ///</summary>
    public int Channel3Data { get; set; }

    ///<summary>
    /// The data for channel 4
    ///</summary>
    public int Channel4Data { get; set; }

    ///<summary>
    /// The status information of the scope
    ///</summary>
    public ScopeStatusInfo Status { get; set; }

    ///<summary>
    /// Informs how to convert Encoder 4 parameter to screen speed
         ///</summary>
    public int PolePairs { get; set; }

    ///<summary>
    /// Informs the speed for base frequency...
    /// </summary>
    public int BaseSpeed { get; set; }

    /// <summary>
    /// The timestamp of this set of data
    /// </summary>
    public DateTime TimeTag { get; set; }

}
