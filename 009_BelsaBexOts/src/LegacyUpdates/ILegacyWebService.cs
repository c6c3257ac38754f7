namespace BelsaBex.LegacyUpdates
{
    /// <summary>
    /// The download web service of the older update system, kept for the files it still serves.
    /// </summary>
    public interface ILegacyWebService
    {
    }
}
