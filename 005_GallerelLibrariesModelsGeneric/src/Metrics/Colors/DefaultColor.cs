/*
 * Colour choices in two numbered groups, IM_ at 1 to 6 and plain at 20 to 30; 7 to 19 are unused.
 */
namespace Gallerel.Libraries.Models.Generic.Metrics.Colors;

public enum DefaultColor
{
    IM_Blue = 1,
    IM_Yellow = 2,
    IM_Red = 3,
    IM_LightGray = 4,
    IM_Gray = 5,
    IM_Green = 6,
    Red = 20,
    Blue = 21,
    Yellow = 22,
    Green = 23,
    Purple = 24,
    Orange = 25,
    Gray = 26,
    Black = 27,
    Default = 28,
    Olive = 29,
    TealBlue = 30
}
