using System.Collections.ObjectModel;
using System.Linq;
using BelsaBex.Ots.Devices;

namespace BelsaBex.Ots.Parameters.Compare
{
    /// <summary>
    /// The rows of a compare of two drives: every parameter the left drive shares with the right.
    /// </summary>
    public class ParameterComparisonCollection : ObservableCollection<ParameterComparison>
    {
        public void Update(IDrive left, IDrive right)
        {
            Clear();
            foreach (var leftParameter in left.ParameterManager.Parameters)
            {
                var rightParameter = right.ParameterManager.GetParameter(leftParameter.ObjectId);
                if (rightParameter != null)
                {
                    Add(new ParameterComparison(leftParameter, rightParameter));
                }
            }
        }

        /// <summary>
        /// Shows the rows the visibility asks for; read-only parameters only with showReadonly.
        /// </summary>
        public void UpdateComparisonVisibility(ParameterDiffVisibility visibility, bool showReadonly)
        {
            foreach (var comparison in this)
            {
                comparison.IsVisible = (showReadonly || !comparison.LeftParameter.IsReadOnly) && visibility switch
                {
                    ParameterDiffVisibility.OnlyParametersThatAreDifferent => comparison.IsDifferent,
                    ParameterDiffVisibility.OnlyParametersThatAreTheSame => !comparison.IsDifferent,
                    _ => true
                };
            }
        }

        public ComparisonStorage GetStorableData()
        {
            var storage = new ComparisonStorage();
            storage.LeftValues.AddRange(this.Select(c => c.LeftParameter.ValueRaw));
            storage.RightValues.AddRange(this.Select(c => c.RightParameter.ValueRaw));
            return storage;
        }

        /// <summary>
        /// Puts back the values of a snapshot of these rows.
        /// </summary>
        public void SetFromStorableData(ComparisonStorage storage)
        {
            for (var i = 0; i < Count; i++)
            {
                this[i].LeftParameter.ValueRaw = storage.LeftValues[i];
                this[i].RightParameter.ValueRaw = storage.RightValues[i];
            }
        }

        /// <summary>
        /// Lets go of the parameters of both drives.
        /// </summary>
        public void DeInitialise()
        {
            Clear();
        }

        protected override void ClearItems()
        {
            foreach (var comparison in this)
            {
                comparison.DeInitialise();
            }
            base.ClearItems();
        }
    }
}
