/*
 * Four ways to filter: by group, search, difference from default, or favourites.
 */
namespace IxviVelStudio2.ViewModels;

public enum FilterType
{
    Group,
    Search,
    DifferenceFromDefault,
    Favourites
}
