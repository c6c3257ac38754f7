// Stand-in for WPF-UI's enums in Wpf.Ui.Controls, with the members the program names.
namespace Wpf.Ui.Controls;

public enum ContentDialogButton
{
    Primary,
    Secondary,
    Close
}

public enum ContentDialogResult
{
    None,
    Primary,
    Secondary
}

public enum ControlAppearance
{
    Primary,
    Secondary,
    Danger,
    Success
}

public enum InfoBarSeverity
{
    Success,
    Error
}

public enum WindowBackdropType
{
    Mica
}

public enum SymbolRegular
{
    Empty,
    Accessibility24,
    Bug16,
    Dismiss16,
    Info24,
    Library24,
    Search24,
    Settings24
}
