namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// Matches parameters against the terms of a search.
    /// </summary>
    public interface IParameterSearch
    {
        /// <summary>
        /// True when the parameter's id, description or user description holds any of the terms,
        /// or each of them when matchAllTerms is set. Terms are given lower case; empty terms are
        /// ignored, and no terms at all match every parameter.
        /// </summary>
        bool ShowThisParameter(IParameter parameter, string[] terms, bool matchAllTerms = false);
    }
}
