using System.Collections.Generic;

namespace DRAVEVIA.CIU.Message
{
    // The bodies the crane sends to the WMS. Every value is text: numbers as digits, codes as
    // the formatters in WmsFormatters.cs give them. Eqpt_m, Eqpt_id and Trolley_type_c come from
    // WmsMsgBody.

    /// <summary>
    /// Reply to a link-up request (WSLR): the link's type, acknowledgement and console port states.
    /// </summary>
    public class WmsMsgBody_Output_WSLRR : WmsMsgBody
    {
        public string Linkup_type_c { get; set; }
        public string Ack_st_c { get; set; }
        public string Control_port_st_c { get; set; }
        public string View_port_st_c { get; set; }
        public string System_i { get; set; }
        public string Console_id { get; set; }
        public string Error_msg { get; set; }
        public string Requester_id { get; set; }
    }

    /// <summary>
    /// Job order report: the trolley's position and load, and the job's stage, order status and reject code.
    /// </summary>
    public class WmsMsgBody_Output_WSJOR : WmsMsgBody
    {
        public string Job_instruction_id { get; set; }
        public string Curr_location_type_c { get; set; }
        public string Curr_location { get; set; }
        public string Curr_gantry_position { get; set; }
        public string Curr_trolley_position { get; set; }
        public string Curr_spreader_height { get; set; }
        public string Curr_spreader_sz { get; set; }
        public string Curr_lift_type_c { get; set; }
        public string Vessel_trolley_distance { get; set; }
        public string Cntr_landing_height { get; set; }
        public string Job_exe_st_c { get; set; }
        public string Job_order_st_c { get; set; }
        public string Job_reject_c { get; set; }
        public string Twistlock_i { get; set; }
        public string Landside_hoist_weight { get; set; }
        public string Seaside_hoist_weight { get; set; }
        public string Bypass_twistlock_i { get; set; }
        public string Mi_counter_n { get; set; }
    }

    /// <summary>
    /// Park report: the trolley's position and the park status and reject code.
    /// </summary>
    public class WmsMsgBody_Output_WSPKR : WmsMsgBody
    {
        public string Job_instruction_id { get; set; }
        public string Curr_location_type_c { get; set; }
        public string Curr_gantry_position { get; set; }
        public string Curr_trolley_position { get; set; }
        public string Curr_spreader_height { get; set; }
        public string Park_status_c { get; set; }
        public string Park_reject_c { get; set; }
        public string Mi_counter_n { get; set; }
    }

    /// <summary>
    /// Reply to a cancel order (WSCO).
    /// </summary>
    public class WmsMsgBody_Output_WSCOR : WmsMsgBody
    {
        public string Job_instruction_id { get; set; }
        public string Cancel_c { get; set; }
        public string Cancel_reject_c { get; set; }
        public string Cancel_event_c { get; set; }
        public string Twistlock_i { get; set; }
        public string Safe_hgt_i { get; set; }
    }

    /// <summary>
    /// Landing platform start-up: identity only.
    /// </summary>
    public class WmsMsgBody_Output_LPSU : WmsMsgBody
    {
    }

    /// <summary>
    /// Trolley start-up: operating mode and twistlock state.
    /// </summary>
    public class WmsMsgBody_Output_QCSU : WmsMsgBody
    {
        public string Ops_mode { get; set; }
        public string Twistlock_i { get; set; }
    }

    /// <summary>
    /// Manual intervention report.
    /// </summary>
    public class WmsMsgBody_Output_QCMI : WmsMsgBody
    {
        public string Job_instruction_id { get; set; }
        public string Curr_location_type_c { get; set; }
        public string Curr_location { get; set; }
        public string Curr_gantry_position { get; set; }
        public string Curr_trolley_position { get; set; }
        public string Curr_spreader_height { get; set; }
        public string Curr_spreader_size { get; set; }
        public string Mi_type_c { get; set; }
        public string Mi_console { get; set; }
        public string Console_id { get; set; }
        public string Mi_state_c { get; set; }
        public string Failure_st_i { get; set; }
        public string Failure_1_c { get; set; }
        public string Failure_2_c { get; set; }
        public string Failure_3_c { get; set; }
        public string Failure_4_c { get; set; }
        public string Failure_5_c { get; set; }
        public string Mi_op_c { get; set; }
        public string Mi_category_op_c { get; set; }
        public string Mi_handling_type_c { get; set; }
    }

    /// <summary>
    /// The bays under the crane.
    /// </summary>
    public class WmsMsgBody_Output_QCIS : WmsMsgBody
    {
        public string Curr_gantry_position { get; set; }
        public string Bay_sz_c { get; set; }
        public List<BayNumber> Bay_info { get; set; }
    }

    /// <summary>
    /// Invalid message report: the text says what was wrong.
    /// </summary>
    public class WmsMsgBody_Output_QCIM : WmsMsgBody
    {
        public string Msg_x { get; set; }
    }

    /// <summary>
    /// Reply to a trolley parameter update (WSUP): "00" applied, "01" failed.
    /// </summary>
    public class WmsMsgBody_Output_WSUPR : WmsMsgBody
    {
        public string Update_param_st_c { get; set; }
    }

    /// <summary>
    /// Trolley heartbeat.
    /// </summary>
    public class WmsMsgBody_Output_QCHB : WmsMsgBody
    {
    }

    /// <summary>
    /// Landing platform heartbeat.
    /// </summary>
    public class WmsMsgBody_Output_LPHB : WmsMsgBody
    {
    }

    /// <summary>
    /// Reply to a platform parameter update (WSUPP).
    /// </summary>
    public class WmsMsgBody_Output_WSUPPR : WmsMsgBody
    {
        public string Update_param_st_c { get; set; }
    }

    /// <summary>
    /// Operation status of one trolley; Ops_status_c tells what triggered it.
    /// </summary>
    public class WmsMsgBody_Output_QCOS : WmsMsgBody
    {
        public string Job_instruction_id { get; set; }
        public string Curr_location_type_c { get; set; }
        public string Curr_location { get; set; }
        public string Curr_gantry_position { get; set; }
        public string Curr_trolley_position { get; set; }
        public string Curr_lift_type_c { get; set; }
        public string Ops_mode { get; set; }
        public string Curr_bay { get; set; }
        public string Curr_mode { get; set; }
        public string Curr_auto_active_mode { get; set; }
        public string Curr_manual_active_mode { get; set; }
        public string Pickup_safe_hgt_i { get; set; }
        public string Setdown_safe_hgt_i { get; set; }
        public Spreader Landside_spr { get; set; }
        public Spreader Seaside_spr { get; set; }
        public string Ops_status_c { get; set; }
        public string Failure_st_i { get; set; }
        public string Failure_1_c { get; set; }
        public string Failure_2_c { get; set; }
        public string Failure_3_c { get; set; }
        public string Failure_4_c { get; set; }
        public string Failure_5_c { get; set; }
        public string Landing_pad_id_for_cone_replenishment { get; set; }
        public string Ship_profile_scanning_status { get; set; }
        public string Marking_calibration_status { get; set; }
        public string Agv_chassis_autoland_status { get; set; }
        public string Mi_status { get; set; }
        public string Maintenance_override { get; set; }
        public string Crane_i { get; set; }
        public string Manual_contl_mode { get; set; }
        public string Mi_console_type_c { get; set; }
        public string Control_port_st_c { get; set; }
        public string View_port_st_c { get; set; }
        public string Degrade_st_c { get; set; }
        public string Bypass_twistlock_i { get; set; }
        public string Trolley_auto_stop_c { get; set; }
        public string Ht_safe_travel_status { get; set; }
        public string Wind_speed { get; set; }
        public string Rain_intensity { get; set; }
    }

    /// <summary>
    /// Landing platform operation status, one LandingPadInfo per pad.
    /// </summary>
    public class WmsMsgBody_Output_LPOS : WmsMsgBody
    {
        public string Coning_mode_sel_src_c { get; set; }
        public string Authentication_mode_selected_c { get; set; }
        public string Man_in_shelter_seaside_i { get; set; }
        public string Man_in_shelter_center_i { get; set; }
        public string Man_in_shelter_landside_i { get; set; }
        public string Num_of_landing_pad { get; set; }
        public List<LandingPadInfo> Landing_pad_info { get; set; }
    }

    /// <summary>
    /// A pad was suspended; Cntr_info lists the containers on it (null when the pad code gives none).
    /// </summary>
    public class WmsMsgBody_Output_LPUSS : WmsMsgBody
    {
        public string Landing_pad_id { get; set; }
        public string Suspend_i { get; set; }
        public List<PlatformContainerInfo2> Cntr_info { get; set; }
    }

    /// <summary>
    /// Coning ("C") or deconing ("D") started on a pad.
    /// </summary>
    public class WmsMsgBody_Output_LPUCCS : WmsMsgBody
    {
        public string Landing_pad_id { get; set; }
        public string Action_performed_c { get; set; }
        public string Bypass_TCDS_i { get; set; }
        public string Cntr_height { get; set; }
    }

    /// <summary>
    /// Container recognition result for a pad.
    /// </summary>
    public class WmsMsgBody_Output_LPCRR : WmsMsgBody
    {
        public string Landing_pad_id { get; set; }
        public string Movement_type_c { get; set; }
        public string Num_of_cntr { get; set; }
        public List<PlatformContainerInfo> Cntr_info_list { get; set; }
    }

    /// <summary>
    /// One spreader's state in QCOS.
    /// </summary>
    public class Spreader
    {
        public string Spreader_id { get; set; }
        public string Spreader_height { get; set; }
        public string Spreader_size { get; set; }
        public string Twistlock_i { get; set; }
        public string Spr_land_i { get; set; }
        public string Spr_holding_cntr_i { get; set; }
        public string Hoist_weight { get; set; }
        public string T20_activated_i { get; set; }
        public string CFAS_activated_i { get; set; }
        public string Ss_r_flipper_st_c { get; set; }
        public string Ss_l_flipper_st_c { get; set; }
        public string Ls_r_flipper_st_c { get; set; }
        public string Ls_l_flipper_st_c { get; set; }
    }

    /// <summary>
    /// A bay under the crane in QCIS.
    /// </summary>
    public class BayNumber
    {
        public string Bay_n { get; set; }
    }

    /// <summary>
    /// One pad's state in LPOS.
    /// </summary>
    public class LandingPadInfo
    {
        public string Landing_pad_id { get; set; }
        public string Pad_detected_i { get; set; }
        public string Cntr_on_landing_pad_c { get; set; }
        public string Suspend_i { get; set; }
        public string Motion_stop_i { get; set; }
        public string Cntr_height { get; set; }
        public string Cnrs_check_status { get; set; }
        public string Cdrs_recording_status { get; set; }
        public string Door_direction_check_status { get; set; }
        public string Door_open_check_status { get; set; }
        public string Deconing_status { get; set; }
        public string Coning_status { get; set; }
    }

    /// <summary>
    /// One recognised container in LPCRR.
    /// </summary>
    public class PlatformContainerInfo
    {
        public string Cntr_n { get; set; }
        public string Cntr_position_on_pad_c { get; set; }
        public string Cntr_size_q { get; set; }
        public string Cnrs_confidence_lvl { get; set; }
        public string Door_direction { get; set; }
        public string Door_open_detected_i { get; set; }
        public string Dsrs_confidence_lvl { get; set; }
        public string Seal_presence_i { get; set; }
        public string Imo_class_c { get; set; }
        public string Dg_label_i { get; set; }
        public string Damage_detected_i { get; set; }
        public string Iso_c { get; set; }
        public string Max_cross_weight { get; set; }
        public string Tare_weight { get; set; }
        public string Cntr_height { get; set; }
        public string Cnrs_folder_path { get; set; }
        public string Cdrs_folder_path { get; set; }
        public string Dsrs_folder_path { get; set; }
    }

    /// <summary>
    /// One container on a suspended pad in LPUSS.
    /// </summary>
    public class PlatformContainerInfo2
    {
        public string Cntr_position_on_pad_c { get; set; }
        public string Cntr_size_q { get; set; }
        public string Cdrs_folder_path_x { get; set; }
    }
}
