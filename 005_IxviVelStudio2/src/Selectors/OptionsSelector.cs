/*
 * Maps device option objects to detail templates by runtime type. OptiStick legacy devices, lift
 * encoders and Ethernet modules each get their own template. Anything else, including items that
 * are not IOption, goes to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using BelsaBex.Communications;
using BelsaBex.Communications.Discovery;
using BelsaBex.Ots.ControlAndMonitor;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Enums;
using IxviVelStudio2.Project;
using IxviVelStudio2.ViewModels;

namespace IxviVelStudio2.Selectors
{
    public class OptionsSelector : DataTemplateSelector
    {
        public DataTemplate? OptistickTemplate
        {
            get;

            set;
        }
        
        public DataTemplate? EncoderTemplate
        {
            get;

            set;
        }
        
        public DataTemplate? EthernetTemplate
        {
            get;

            set;
        }
        


        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (item is not IOption option) return base.SelectTemplate(item, container);
            // Type patterns also match derived types, so an option derived from one of these
            // classes gets that class's template. The first matching arm wins.
            return option switch
            {
                OptiStickLegacy => OptistickTemplate,
                LiftEncoder => EncoderTemplate,
                EthernetModule => EthernetTemplate,
                _ => base.SelectTemplate(item, container)
            };
        }
    }
    
}
