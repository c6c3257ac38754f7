// Stand-in for WPF-UI's navigation and dialog services (Wpf.Ui, Wpf.Ui.Abstractions): they hand the calls to the bound NavigationView.
using Wpf.Ui.Abstractions;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Abstractions
{
    /// <summary>Gives the page object to show for a page type.</summary>
    public interface INavigationViewPageProvider
    {
        object? GetPage(Type pageType);
    }
}

namespace Wpf.Ui.Abstractions.Controls
{
    /// <summary>A page that exposes its view model.</summary>
    public interface INavigableView<out T>
    {
        T ViewModel { get; }
    }
}

namespace Wpf.Ui
{
    public interface INavigationService
    {
        bool Navigate(Type pageType);

        bool Navigate(Type pageType, object? dataContext);

        bool NavigateWithHierarchy(Type pageType);

        bool GoBack();

        void SetNavigationControl(INavigationView navigation);
    }

    /// <summary>Navigates the view it was last bound to, with pages from the given provider.</summary>
    public class NavigationService(INavigationViewPageProvider pageProvider) : INavigationService
    {
        private INavigationView? _navigationControl;

        public void SetNavigationControl(INavigationView navigation)
        {
            _navigationControl = navigation;
            navigation.SetPageProviderService(pageProvider);
        }

        public bool Navigate(Type pageType) => Control.Navigate(pageType);

        public bool Navigate(Type pageType, object? dataContext) => Control.Navigate(pageType, dataContext);

        public bool NavigateWithHierarchy(Type pageType) => Control.NavigateWithHierarchy(pageType);

        public bool GoBack() => Control.GoBack();

        private INavigationView Control =>
            _navigationControl ?? throw new InvalidOperationException("No navigation control is set.");
    }

    /// <summary>Registered by the program; it calls nothing on it.</summary>
    public interface IThemeService;

    public class ThemeService : IThemeService;

    /// <summary>Registered by the program; it calls nothing on it.</summary>
    public interface IContentDialogService;

    public class ContentDialogService : IContentDialogService;
}

namespace Wpf.Ui.Hardware
{
    /// <summary>Only named by a using line in the program.</summary>
    internal static class HardwareNamespace;
}
