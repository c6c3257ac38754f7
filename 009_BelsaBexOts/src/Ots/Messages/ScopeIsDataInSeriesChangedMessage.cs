namespace BelsaBex.Ots.Messages
{
    /// <summary>
    /// The scope chart now holds data, or no longer does.
    /// </summary>
    public class ScopeIsDataInSeriesChangedMessage
    {
        public ScopeIsDataInSeriesChangedMessage(bool isDataInSeries)
        {
            IsDataInSeries = isDataInSeries;
        }

        public bool IsDataInSeries { get; }
    }
}
