// ReSharper disable once CheckNamespace
namespace IxviVelStudio2.ViewModels;

public enum ToolLocation
{
    Top,
    Bottom,
    Left,
    Right
}
