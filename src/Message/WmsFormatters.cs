namespace DRAVEVIA.CIU.Message
{
    // Formatters turning the PLC's numbers into the WMS's code texts. A number a formatter does
    // not know gives empty text.

    /// <summary>
    /// A status code the WMS takes as the PLC's number in two digits: 0..99 give "00".."99".
    /// Each Def_* class below that adds nothing is such a code, named after its WMS field.
    /// </summary>
    public abstract class WmsCode
    {
        public static string Format(int value)
        {
            return value >= 0 && value <= 99 ? value.ToString("00") : string.Empty;
        }

        /// <summary>
        /// The text at the number's place in the table.
        /// </summary>
        internal static string Pick(int value, params string[] table)
        {
            return value >= 0 && value < table.Length ? table[value] : string.Empty;
        }
    }

    public abstract class JobStatusCode : WmsCode { }
    public abstract class ParkStatusCode : WmsCode { }
    public abstract class Def_ack_st_c : WmsCode { }
    public abstract class Def_authentication_mode_selected_c : WmsCode { }
    public abstract class Def_cdrs_recording_status : WmsCode { }
    public abstract class Def_cnrs_check_status : WmsCode { }
    public abstract class Def_cntr_on_landing_pad_c : WmsCode { }
    public abstract class Def_coning_status : WmsCode { }
    public abstract class Def_curr_lift_type_c : WmsCode { }
    public abstract class Def_curr_location_type_c : WmsCode { }
    public abstract class Def_curr_manual_active_mode : WmsCode { }
    public abstract class Def_curr_mode : WmsCode { }
    public abstract class Def_flipper_st_c : WmsCode { }
    public abstract class Def_linkup_type_c : WmsCode { }
    public abstract class Def_manual_contl_mode : WmsCode { }
    public abstract class Def_marking_calibration_status : WmsCode { }
    public abstract class Def_mi_console_type_c : WmsCode { }
    public abstract class Def_mi_type_c : WmsCode { }
    public abstract class Def_ops_mode : WmsCode { }
    public abstract class Def_ship_profile_scanning_status : WmsCode { }
    public abstract class Def_trolley_auto_stop_c : WmsCode { }

    /// <summary>
    /// The automatic action a trolley is doing; 0 means none, the trolley is idle.
    /// </summary>
    public abstract class Def_curr_auto_active_mode : WmsCode
    {
        public static bool IsIdle(int value)
        {
            return value == 0;
        }
    }

    /// <summary>
    /// State of a console port: 0..99 as two digits.
    /// </summary>
    public static class ConsolePortState
    {
        public static string Format_QCOS_WSLRR(int value)
        {
            return WmsCode.Format(value);
        }
    }

    /// <summary>
    /// 1 yes "Y"; 0 and 2 no "N" (the PLC sends 2 for "no" on some signals).
    /// </summary>
    public static class BooleanIndicator
    {
        public static string Format(int value)
        {
            return WmsCode.Pick(value, "N", "Y", "N");
        }
    }

    /// <summary>
    /// 1 on "ON"; 0 and 2 off "OFF".
    /// </summary>
    public static class SwitchIndicator
    {
        public static string Format(int value)
        {
            return WmsCode.Pick(value, "OFF", "ON", "OFF");
        }
    }

    /// <summary>
    /// A spreader or container size code as its length in feet: 1 "20", 2 "40", 3 "45".
    /// </summary>
    public static class FeetInLength
    {
        public static string Format(int value)
        {
            return WmsCode.Pick(value, "", "20", "40", "45");
        }
    }

    /// <summary>
    /// Container size; the recognition system (CNRSRR) and the PLC use the same size codes.
    /// </summary>
    public static class Def_cntr_size_q
    {
        public static string FormatFromCNRSRR(int value)
        {
            return FeetInLength.Format(value);
        }
    }

    /// <summary>
    /// Landing pad: 1 seaside "1", 2 landside "2".
    /// </summary>
    public static class Def_landing_pad_id
    {
        public static string Format(int value)
        {
            return WmsCode.Pick(value, "", "1", "2");
        }
    }

    /// <summary>
    /// Place on a pad (also a door's side): 1 left "1", 2 right "2", 3 center "3".
    /// </summary>
    public static class Def_cntr_position_c
    {
        public const string Left = "1";
        public const string Right = "2";
        public const string Center = "3";

        public static string Format(int value)
        {
            return WmsCode.Pick(value, "", Left, Right, Center);
        }
    }

    /// <summary>
    /// A spreader as its trolley letter and two-digit number, e.g. "P01"; 0 means no spreader.
    /// </summary>
    public static class Def_spreader_id
    {
        public static string Format(string trolley, int value)
        {
            return value > 0 && value <= 99 ? trolley + value.ToString("00") : string.Empty;
        }
    }

    /// <summary>
    /// Bay numbers as at least two digits, e.g. 2 "02"; 0 means no bay.
    /// </summary>
    public static class VesselLocations
    {
        public static string FormatBayNumber(int value)
        {
            return value > 0 ? value.ToString("00") : string.Empty;
        }
    }

    /// <summary>
    /// Where a trolley is: on a vessel (location type 1) the bay number, elsewhere the PLC's
    /// location number; 0 means none.
    /// </summary>
    public static class Def_curr_location
    {
        public static string Format(int locationType, int value)
        {
            return locationType == 1 ? VesselLocations.FormatBayNumber(value) : value > 0 ? value.ToString() : string.Empty;
        }
    }

    /// <summary>
    /// The text of a QCIM: one line (line breaks become spaces) of at most 500 characters.
    /// </summary>
    public static class InvalidMessageContents
    {
        public const int MaxLength = 500;

        public static string Format(string text)
        {
            text = (text ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
            return text.Length > MaxLength ? text.Substring(0, MaxLength) : text;
        }
    }
}
