/*
 * Named option sets used across the program; where a member has a Description,
 * EnumDescriptionTypeConverter.GetEnumDescription returns that text instead of the member name.
 */
using System.ComponentModel;

namespace ZENRORIX.Enums
{
    public enum ParallelRoleEnum { Single, Master, Slave }

    public enum ParallelGroupEnum { A, B, C, D }

    public enum LinkModeEnum { OUTPut, VOLTage, CURRent }

    public enum PowerOnModeEnum
    {
        [Description("RST")] Reset,
        [Description("LAST")] Last,
        [Description("LAST+OFF")] Last_off,
    }

    public enum SourceFuncModeEnum { Fixed, List, Battery }

    public enum SourceFunctionEnum { CV, CC }

    /// <summary>
    /// Keypad is shown as "MANual", so its displayed text differs from the member name.
    /// </summary>
    public enum TriggerSourceEnum
    {
        [Description("MANual")] Keypad,
        [Description("BUS")] Bus,
        [Description("EXTernal")] External,
    }

    public enum TriggerExternalDirectionEnum { IN, OUT }

    public enum FoldbackEnum { OFF, CC, CV }

    public enum InhibitModeEnum { Off, Living, Latch }

    public enum InhibitPolarityEnum { Normal, Inverted }

    public enum ListTerminateEnum { Normal, Last }

    public enum InterfaceTypeEnum { Com, Gpib, Usb, Lan, Any }

    /// <summary>
    /// Filter values for the log view; Logger tags each entry with one of these.
    /// </summary>
    public enum LoggerLevelEnum { Info, Warnning, Error }

    public enum MessageTypeEnum { Offline, OnSystemRecall, OnCommand, OnSize }
}
