using System.ComponentModel;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Ots.Parameters.Compare
{
    /// <summary>
    /// One row of a compare: the same parameter of the left and the right drive.
    /// </summary>
    public class ParameterComparison : INotifyPropertyChanged
    {
        private bool _isVisible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public ParameterComparison(IParameter leftParameter, IParameter rightParameter)
        {
            LeftParameter = leftParameter;
            RightParameter = rightParameter;
            LeftParameter.PropertyChanged += Parameter_PropertyChanged;
            RightParameter.PropertyChanged += Parameter_PropertyChanged;
        }

        public IParameter LeftParameter { get; }

        public IParameter RightParameter { get; }

        public bool IsDifferent => !LeftParameter.Equals(RightParameter);

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
            }
        }

        /// <summary>
        /// A differing value of a parameter that can be written.
        /// </summary>
        public bool CanCopyParameter()
        {
            return IsDifferent && !LeftParameter.IsReadOnly && !RightParameter.IsReadOnly;
        }

        /// <summary>
        /// The parameter whose value decides which other parameters are shown: its value is copied
        /// before the others.
        /// </summary>
        public bool IsParameterProcessPriority()
        {
            return LeftParameter is Parameter parameter && parameter.IsVisibilityCodeDefinition;
        }

        /// <summary>
        /// Gives the value of one side to the other, which marks it to be written; false when
        /// nothing changed, e.g. for a value outside the other side's range.
        /// </summary>
        public bool Copy(CopyDirection direction)
        {
            var (source, target) = direction switch
            {
                CopyDirection.LeftToRight => (LeftParameter, RightParameter),
                CopyDirection.RightToLeft => (RightParameter, LeftParameter),
                _ => (null, null)
            };
            return target is Parameter parameter && IsDifferent && parameter.TrySetRaw(source.ValueRaw.AsDecimal);
        }

        internal void DeInitialise()
        {
            LeftParameter.PropertyChanged -= Parameter_PropertyChanged;
            RightParameter.PropertyChanged -= Parameter_PropertyChanged;
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IParameter.ValueRaw))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDifferent)));
            }
        }
    }
}
