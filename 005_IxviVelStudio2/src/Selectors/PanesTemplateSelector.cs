/*
 * Builds a pane's template at run time by looking up the item's exact type in a fixed map from
 * view-model type to view type. It then creates a DataTemplate whose visual tree is a new instance
 * of that view. Unmapped items that implement INotifyPropertyChanged get a placeholder TextBlock
 * saying the template is missing. All other items go to the base selector.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IxviVelStudio2.ViewModels;
using IxviVelStudio2.Views;

namespace IxviVelStudio2.Selectors
{
    public class PanesTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Keys are matched on the exact runtime type through GetType, so a subclass of a listed
        /// view model is not found and needs its own entry. Each view type is instantiated by
        /// FrameworkElementFactory rather than declared in XAML.
        /// </summary>
        private static readonly Dictionary<Type, Type> ViewModelToViewMap = new()
        {
            { typeof(StartViewModel), typeof(StartView) },
            { typeof(DashboardViewModel), typeof(DashboardView) },
            { typeof(SettingsViewModel), typeof(Settings) },
            { typeof(TripCodeViewModel), typeof(TripCodeView) },
            { typeof(DriveControlViewModel), typeof(DriveControl) },
            { typeof(ParameterSetViewModel), typeof(ParameterSetView) },
            { typeof(ParameterChartViewModel), typeof(ParameterChart) },
            { typeof(ParameterWatchViewModel), typeof(ParameterWatch) },
            { typeof(ScopeViewModel), typeof(ScopeView) },
            { typeof(CustomLayoutViewModel), typeof(Views.CustomLayout)},
            { typeof(BlockDiagramLayoutViewModel), typeof(BlockDiagramLayout) },
            { typeof(NetworkOverviewViewModel), typeof(NetworkOverviewView) },

            { typeof(LuaDebugViewModel), typeof(LuaDebug) },
            { typeof(UserNotesViewModel), typeof(UserNotes) },
            { typeof(DeviceCloningViewModel), typeof(DeviceCloningView) },
            { typeof(IpConfigViewModel), typeof(IpConfigView) },
            { typeof(ParameterTableCompareViewModel), typeof(ParameterTableCompare) },
            { typeof(OptistickLegacyDashboardViewModel), typeof(OptistickLegacyDashboardView) },
            { typeof(EthernetModuleDashboardViewModel), typeof(EthernetModuleDashboard) }



        };
        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            // A new template is created on every call, so panes never share a template instance.
            var template = new DataTemplate();
            var viewType = GetTemplateType(item);

            if (viewType is null)
            {
                // Treats a notifying object without a map entry as a view model that lacks its
                // view, so the gap shows up as visible text instead of an empty pane.
                if (item is System.ComponentModel.INotifyPropertyChanged)
                {
                    template.DataType = typeof(System.Windows.Controls.TextBlock);
                    var textFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
                    textFactory.SetValue(System.Windows.Controls.TextBlock.TextProperty, "Missing template for view model!");
                    template.VisualTree = textFactory;
                }
                else
                {
                    return base.SelectTemplate(item, container);
                }
            }
            else
            {
                // The view type is used both as DataType and as the root element of the visual
                // tree. For example, a SettingsViewModel item yields a template whose tree builds
                // a Settings view.
                template.DataType = viewType;
                template.VisualTree = new FrameworkElementFactory(viewType);
            }

            return template;
        }

        private static Type? GetTemplateType(object? item)
        {
            // A null item yields null. That leads to the base selector, because null never matches
            // the INotifyPropertyChanged check.
            return item is null ? null : ViewModelToViewMap.GetValueOrDefault(item.GetType());
        }
    }
}
