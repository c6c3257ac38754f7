/*
 * Signed font size steps: Normal is zero and Tiny is the lowest.
 */
namespace IxviVelStudio2.Converters;

public enum FontScaling
{
    Tiny = -2,
    Small = -1,
    Normal = 0,
    SubTitle = 1,
    Title = 2,
}
