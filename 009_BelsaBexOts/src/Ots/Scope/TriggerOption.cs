namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// What starts a triggered capture. The values are the drive's trigger source numbers.
    /// </summary>
    public class TriggerOption
    {
        public enum Option
        {
            Channel = 1,
            DigitalInput = 2,
            Trips = 3,
            Parameter = 4
        }

        public TriggerOption(Option optionValue)
        {
            OptionValue = optionValue;
        }

        public Option OptionValue { get; }

        public override bool Equals(object obj) => obj is TriggerOption other && other.OptionValue == OptionValue;

        public override int GetHashCode() => (int)OptionValue;

        public override string ToString() => OptionValue.ToString();
    }
}
