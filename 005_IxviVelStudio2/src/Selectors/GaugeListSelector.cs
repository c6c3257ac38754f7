/*
 * Chooses between a gauge and a label template for monitor values. A RangeMonitorValue whose
 * variable has a format string is shown as a label, and so is every ListMonitorValue. Every other
 * range value gets a gauge, and any other item goes to the base selector.
 */
using IxviVelStudio2.Project;
using System.Windows;
using System.Windows.Controls;
using BelsaBex.Ots.ControlAndMonitor;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Selectors
{
    public class GaugeListSelector : DataTemplateSelector
    {
        public DataTemplate? GaugeTemplate { get; set; }
        

        public DataTemplate? LabelTemplate { get; set; }
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (item is RangeMonitorValue)
            {
                // A null MonitorVariableIndex, a null format string and an empty format string all
                // count as no format, so in each case the value is drawn as a gauge.
                if(!string.IsNullOrEmpty(((RangeMonitorValue)item).MonitorVariableIndex?.FormatString))
                {
                    return LabelTemplate;
                }
                else
                {
                    return GaugeTemplate;
                }
                
            }else if(item is ListMonitorValue)
            {
                return LabelTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
