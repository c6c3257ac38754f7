using BelsaBex.Ots.Parameters;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BelsaBex.Ots.ControlAndMonitor
{
    /// <summary>
    /// One value a drive's dashboard shows: a read-only parameter of the drive, kept up to date
    /// while the drive control service monitors the drive.
    /// </summary>
    public class MonitorValue : ObservableObject
    {
        public MonitorValue(IParameter parameter)
        {
            Parameter = parameter;
            parameter.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IParameter.DisplayValue))
                {
                    OnPropertyChanged(nameof(Value));
                }
            };
        }

        public IParameter Parameter { get; }

        public string Caption => Parameter.Description;

        public string Value => Parameter.DisplayValue;

        public bool IsEnabled { get; set; } = true;

        public bool IsUserConfigurable { get; set; }
    }
}
