namespace BelsaBex.LegacyUpdates
{
    /// <summary>
    /// Client of the older update system's download web service at <c>asmxUrl</c>, for one
    /// company's files under one key version. Nothing in the program asks it for a file yet, so it
    /// makes no call.
    /// </summary>
    public class LegacyWebService : ILegacyWebService
    {
        private readonly string _asmxUrl;
        private readonly string _company;
        private readonly int _keyVersion;

        public LegacyWebService(string asmxUrl, string company, int keyVersion)
        {
            _asmxUrl = asmxUrl;
            _company = company;
            _keyVersion = keyVersion;
        }
    }
}
