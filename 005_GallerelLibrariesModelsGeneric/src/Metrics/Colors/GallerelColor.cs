/*
 * Colour choices in three groups: role names, F_ colours numbered 1 to 12, and plain colours from
 * 13 to 27.
 */
namespace Gallerel.Libraries.Models.Generic.Metrics.Colors;

public enum GallerelColor
{
    Gallerel_Primary = 1, // primary
    Gallerel_Secondary = 3, // secondary
    Gallerel_Success = 8, // success
    Gallerel_Info = 12, // info
    Gallerel_Warning = 10, // warning
    Gallerel_Danger = 6, // danger
    Gallerel_Light = 4, // light
    Gallerel_Dark = 2, // dark

    /// <summary>
    /// The F_ colours reuse 1 to 12, so each role name above equals one of them, e.g.
    /// Gallerel_Danger and Gallerel_F_Red_Alt are both 6; only 5, 7, 9 and 11 have no role alias.
    /// </summary>
    Gallerel_F_Brown = 1,
    Gallerel_F_Brown_Alt = 2,
    Gallerel_F_White = 3,
    Gallerel_F_White_Alt = 4,
    Gallerel_F_Red = 5,
    Gallerel_F_Red_Alt = 6,
    Gallerel_F_Green = 7,
    Gallerel_F_Green_Alt = 8,
    Gallerel_F_Orange = 9,
    Gallerel_F_Orange_Alt = 10,
    Gallerel_F_Blue = 11,
    Gallerel_F_Blue_Alt = 12,

    /// <summary>
    /// Plain colours continue from 13 with no shared values.
    /// </summary>
    Blue = 13,
    Indigo = 14,
    Purple = 15,
    Pink = 16,
    Red = 17,
    Orange = 18,
    Yellow = 19,
    Green = 20,
    Teal = 21,
    Cyan = 22,
    White = 23,
    Gray = 24,
    GrayDark = 25,
    Black = 26,
    mixed = 27
}
