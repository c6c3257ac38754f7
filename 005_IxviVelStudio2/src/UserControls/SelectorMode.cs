// ReSharper disable once CheckNamespace

namespace IxviVelStudio2.UserControls;

public enum SelectorMode
{
    Scope,
    Parameter
}
