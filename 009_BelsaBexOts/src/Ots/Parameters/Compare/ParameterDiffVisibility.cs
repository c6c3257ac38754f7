namespace BelsaBex.Ots.Parameters.Compare
{
    /// <summary>
    /// Which rows of a compare are shown.
    /// </summary>
    public enum ParameterDiffVisibility
    {
        ShowAllDifferences,
        OnlyParametersThatAreDifferent,
        OnlyParametersThatAreTheSame
    }
}
