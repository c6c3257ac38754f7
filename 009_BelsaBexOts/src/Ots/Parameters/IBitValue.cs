using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// One allocated bit of a binary parameter.
    /// </summary>
    public interface IBitValue
    {
        ParameterBitAllocation Allocation { get; }
        IParameter BackingParameter { get; }
        string Caption { get; }
        bool Value { get; }
    }
}
