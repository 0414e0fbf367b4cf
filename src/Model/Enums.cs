/*
 * Small enums for a focus color, a settings tab and the kind of a warning dialog.
 */
namespace garvafen.Model
{
    public enum FocusColor
    {
        Blue,
        Green,
        Orange
    }

    /// <summary>
    /// The explicit numbers give each tab the fixed integer 0, 1 or 2.
    /// </summary>
    public enum SettingTabColor
    {
        Tab_General = 0,
        Tab_Conferencing = 1,
        Tab_About = 2
    }

    public enum WarningMsgWinType
    {
        Warning,
        OK,
        Error
    }
}
