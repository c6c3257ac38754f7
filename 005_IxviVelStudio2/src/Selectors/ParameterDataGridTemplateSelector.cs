/*
 * Chooses the WPF data template for each parameter item: read-only parameters always get the
 * read-only template, and other items get the template matching their parameter type, with
 * anything unmatched passed to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using BelsaBex.Logging;
using BelsaBex.Ots.Parameters;
using Microsoft.Extensions.Logging;

namespace IxviVelStudio2.Selectors
{
    public class ParameterDataGridTemplateSelector : DataTemplateSelector
    {
        private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(ParameterDataGridTemplateSelector));

        /// <summary>
        /// These templates must be assigned before use, since an unassigned property returns null
        /// despite the non-null declaration.
        /// </summary>
        public DataTemplate ListViewTemplate { get; set; } = null!;
        public DataTemplate RangeViewTemplate { get; set; } = null!;
        public DataTemplate LogViewTemplate { get; set; } = null!;
        public DataTemplate BinaryViewTemplate { get; set; } = null!;
        public DataTemplate IpAddressTemplate { get; set; } = null!;
        public DataTemplate CompositeTemplate { get; set; } = null!;
        public DataTemplate ReadOnlyTemplate { get; set; } = null!;

        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            // Checked before the type switch, so a read-only parameter of any kind shows as
            // read-only.
            if (item is IParameter parameter && parameter.IsReadOnly)
                return ReadOnlyTemplate;

            // Arms are tested top to bottom, and non-parameter items also fall to the base
            // selector.
            return item switch
            {
                ListParameter => ListViewTemplate,
                RangeParameter => RangeViewTemplate,
                LogParameter => LogViewTemplate,
                BinaryParameter => BinaryViewTemplate,
                IPAddressParameter => IpAddressTemplate,
                CompositeParameter => CompositeTemplate,
                _ => base.SelectTemplate(item, container)
            };
        }
    }
}
