namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Which parameter set of a Gen2 drive is read.
    /// </summary>
    public enum ParameterSetType
    {
        ParameterSet,
        UserDefaults,
    }
}
