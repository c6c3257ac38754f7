namespace BelsaBex.Ots.Messages
{
    /// <summary>
    /// The parameter views now compare values with the user defaults, or with the factory defaults.
    /// </summary>
    public class IsComparingToUserDefaultsChanged
    {
        public IsComparingToUserDefaultsChanged(bool isComparingToUserDefaults)
        {
            IsComparingToUserDefaults = isComparingToUserDefaults;
        }

        public bool IsComparingToUserDefaults { get; }
    }
}
