/*
 * Maps the crane PLC's status frame for the QCMS side and a heartbeat reply to fields, and works
 * out what changed between two status frames. Each MapBody names its fields one call after
 * another: the status frame maps the crane words, then the primary trolley, then the secondary
 * trolley in the same order, then the bays and the lashing platform. For a trolley, the current
 * and the previous frame are each turned into thirteen arrays of boxed field values indexed by
 * OperationStatusTriggerCode. TriggerCode walks those arrays from the highest index down and
 * returns the first one that differs. The IsEqual methods build on that code, or on a flat list of
 * lashing platform values, compared item by item with the Linq SequenceEqual this using brings in.
 */
using System.Linq;

namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// What made a trolley's operation status report (QCOS) go out, sent as its Ops_status_c.
    /// The higher the code, the higher its precedence: when several groups of fields changed
    /// since the previous report, the highest code is reported. Interval means none did (the
    /// report is due to time, or only measurements such as weight or wind changed).
    /// </summary>
    public enum OperationStatusTriggerCode
    {
        /// <summary>
        /// Zero is also the index of the empty first group in the trolley group arrays, which
        /// TriggerCode never compares, so it comes back only when groups 1 to 12 all match.
        /// </summary>
        Interval = 0,
        /// <summary>
        /// Codes 1 to 3 each cover a single position field. A change in any of them alone still
        /// counts as equal for IsEqual_PrimaryTrolleyStatus and IsEqual_SecondaryTrolleyStatus.
        /// </summary>
        GantryMoved = 1,
        /// <summary>
        /// Reported only when no group above it differs; for example, a moved trolley plus a
        /// changed gantry position gives 2, not 1.
        /// </summary>
        TrolleyMoved = 2,
        /// <summary>
        /// The highest code the IsEqual status checks still treat as "no change", since they accept
        /// any result of 3 or below.
        /// </summary>
        HoistMoved = 3,
        /// <summary>An indicator or setting not named below: safe heights, ports, degraded bits, pad for cones...</summary>
        StatusChanged = 4,
        /// <summary>Location type, location or bay.</summary>
        LocationChanged = 5,
        /// <summary>Spreader id, size, lift type, T20 or CFAS, flippers.</summary>
        SpreaderChanged = 6,
        /// <summary>The spreader took or released a container.</summary>
        ContainerChanged = 7,
        /// <summary>The spreader landed or lifted.</summary>
        SpreaderLanded = 8,
        /// <summary>
        /// Its group holds only the landside spreader twistlock indicator that QCOS shares with
        /// WSJOR, WSCOR and QCSU.
        /// </summary>
        TwistlockChanged = 9,
        /// <summary>
        /// Its group holds the QCOS job instruction id with null turned into an empty string, so a
        /// change from null to "" does not count as a job change.
        /// </summary>
        JobChanged = 10,
        /// <summary>Operating, current, active or manual control mode.</summary>
        ModeChanged = 11,
        /// <summary>Failure status or a failure code.</summary>
        Failure = 12,
    }

    /// <summary>
    /// The crane PLC's status for the QCMS side (ACCS): both trolleys' job, park, cancel, linkup,
    /// maintenance and operation status, the bays, and the lashing platform. A field named after
    /// several reports (PT_QCOS_QCMI_...) is read by each of them. STR_ fields are ids as text.
    /// </summary>
    public class AccsMsg_Input_QCMS : AccsMsg
    {
        // Crane: AtPad bits 0/1 = main trolley at the seaside/landside pad, bits 2/3 = portal trolley;
        // the cycle, degraded-mode and status words go on to CNRS.
        public byte AtPad, PrimaryMCycle;
        /// <summary>
        /// None of the crane words declared on this line or the line above takes part in any
        /// trigger group or equality check, so changing them never changes a computed trigger code.
        /// </summary>
        public ushort DegradeStatus, PrimaryStatus1, SecondaryStatus1;
        // Primary (main) trolley: positions, heights, weights and distances (mm, kg).
        public int PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position, PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position,
            PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt, PT_WSJOR_QCOS_QCMI_curr_location,
            PT_QCOS_landside_spr_hoist_weight, PT_WSJOR_landside_hoist_weight, PT_WSJOR_VALID_landside_hoist_weight,
            PT_WSJOR_vessel_trolley_distance, PT_WSJOR_VALID_vessel_trolley_distanc, PT_WSJOR_cntr_landing_height,
            PT_WSJOR_VALID_cntr_landing_height;
        // Primary (main) trolley: degraded-mode bits (64), bay, failure codes, weather (x10), counters and update ids.
        public long PT_QCOS_degrade_st_c;
        /// <summary>
        /// Of these, only curr_bay (location group) and the failure fields (failure group) feed
        /// trigger codes; wind, rain, counters and update ids do not, so a frame where only they
        /// change yields Interval.
        /// </summary>
        public ushort PT_QCOS_curr_bay, PT_QCOS_QCMI_failure_1, PT_QCOS_QCMI_failure_2, PT_QCOS_QCMI_failure_3,
            PT_QCOS_QCMI_failure_4, PT_QCOS_QCMI_failure_5, PT_QCOS_wind_speed, PT_QCOS_rain_intensity,
            PT_WSJOR_mi_counter_n, PT_WSJOR_VALID_mi_counter_n, PT_WSPKR_mi_counter_n, PT_WSPKR_VALID_mi_counter_n,
            PT_WSLRR_update_id, PT_WSLRR_error_msg, PT_WSCOR_index, PT_QCMI_UpdateID;
        // Primary (main) trolley: codes and indicators.
        public byte PT_QCMI_mi_category_op_c, PT_QCMI_mi_console, PT_QCMI_mi_handling_type_c, PT_QCMI_mi_op_c,
            PT_QCMI_mi_state_c, PT_QCMI_mi_type_c, PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size,
            PT_QCOS_QCMI_failure_status, PT_QCOS_QCSU_ops_mode, PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i,
            PT_QCOS_WSJOR_curr_lift_type_c, PT_QCOS_agv_chassis_autoland_status, PT_QCOS_agv_safe_travel_status,
            PT_QCOS_bypass_twistlock_i, PT_QCOS_control_port_st_c, PT_QCOS_crane_i, PT_QCOS_curr_auto_active_mode,
            PT_QCOS_curr_manual_active_mode, PT_QCOS_curr_mode, PT_QCOS_landing_pad_id_for_cone_replenishment,
            PT_QCOS_landside_spr_CFAS_activated, PT_QCOS_landside_spr_T20_activated,
            PT_QCOS_landside_spr_spr_holding_cntr, PT_QCOS_landside_spr_spr_land, PT_QCOS_landside_spr_spreader_id,
            PT_QCOS_ls_l_flipper_st_c, PT_QCOS_ls_r_flipper_st_c, PT_QCOS_maintenance_override,
            PT_QCOS_manual_contrl_mode, PT_QCOS_marking_calibration_status, PT_QCOS_mi_console_type_c,
            PT_QCOS_mi_status, PT_QCOS_pickup_safe_hgt_i, PT_QCOS_setdown_safe_hgt_i,
            PT_QCOS_ship_profile_scanning_status, PT_QCOS_ss_l_flipper_st_c, PT_QCOS_ss_r_flipper_st_c,
            PT_QCOS_trolley_auto_stop_c, PT_QCOS_view_port_st_c, PT_WSCOR_cancel_c, PT_WSCOR_cancel_event_c,
            PT_WSCOR_cancel_reject_c, PT_WSCOR_safe_hgt_i, PT_WSJOR_VALID_bypass_twistlock_i,
            PT_WSJOR_VALID_job_exe_stage, PT_WSJOR_VALID_job_order_status, PT_WSJOR_VALID_job_reject_c,
            PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, PT_WSJOR_bypass_twistlock_i, PT_WSJOR_job_exe_stage,
            PT_WSJOR_job_order_status, PT_WSJOR_job_reject_c, PT_WSLRR_ack_st_c, PT_WSLRR_control_port_st_c,
            PT_WSLRR_linkup_type_c, PT_WSLRR_system_i, PT_WSLRR_view_port_st_c, PT_WSPKR_VALID_park_reject_c,
            PT_WSPKR_VALID_park_status_c, PT_WSPKR_park_reject_c, PT_WSPKR_park_status_c;
        // Primary (main) trolley: console ids (16 bytes) and job instruction / requester ids (32 bytes).
        public string PT_WSLRR_console_id, PT_QCMI_console_id;
        /// <summary>
        /// Only STR_PT_QCOS_job_instruction_id feeds a trigger group. Like every string field here
        /// it stays null until it is assigned or mapped.
        /// </summary>
        public string STR_PT_QCMI_job_instruction_id, STR_PT_QCOS_job_instruction_id, STR_PT_WSCOR_job_instruction_id,
            STR_PT_WSJOR_VALID_job_instruction_id, STR_PT_WSJOR_job_instruction_id, STR_PT_WSLRR_requester_id,
            STR_PT_WSPKR_VALID_job_instruction_id, STR_PT_WSPKR_job_instruction_id;
        // Secondary (portal) trolley: positions, heights, weights and distances (mm, kg).
        public int ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position, ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position,
            ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt, ST_WSJOR_QCOS_QCMI_curr_location,
            ST_QCOS_landside_spr_hoist_weight, ST_WSJOR_landside_hoist_weight, ST_WSJOR_VALID_landside_hoist_weight,
            ST_WSJOR_vessel_trolley_distance, ST_WSJOR_VALID_vessel_trolley_distanc, ST_WSJOR_cntr_landing_height,
            ST_WSJOR_VALID_cntr_landing_height;
        // Secondary (portal) trolley: degraded-mode bits (64), bay, failure codes, weather (x10), counters and update ids.
        public long ST_QCOS_degrade_st_c;
        /// <summary>
        /// Mirrors the primary trolley's ushort fields one for one. The secondary group builder
        /// picks the same ones, so any change made to one trolley's groups needs the same change
        /// for the other to keep the two codes comparable.
        /// </summary>
        public ushort ST_QCOS_curr_bay, ST_QCOS_QCMI_failure_1, ST_QCOS_QCMI_failure_2, ST_QCOS_QCMI_failure_3,
            ST_QCOS_QCMI_failure_4, ST_QCOS_QCMI_failure_5, ST_QCOS_wind_speed, ST_QCOS_rain_intensity,
            ST_WSJOR_mi_counter_n, ST_WSJOR_VALID_mi_counter_n, ST_WSPKR_mi_counter_n, ST_WSPKR_VALID_mi_counter_n,
            ST_WSLRR_update_id, ST_WSLRR_error_msg, ST_WSCOR_index, ST_QCMI_UpdateID;
        // Secondary (portal) trolley: codes and indicators.
        public byte ST_QCMI_mi_category_op_c, ST_QCMI_mi_console, ST_QCMI_mi_handling_type_c, ST_QCMI_mi_op_c,
            ST_QCMI_mi_state_c, ST_QCMI_mi_type_c, ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size,
            ST_QCOS_QCMI_failure_status, ST_QCOS_QCSU_ops_mode, ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i,
            ST_QCOS_WSJOR_curr_lift_type_c, ST_QCOS_agv_chassis_autoland_status, ST_QCOS_agv_safe_travel_status,
            ST_QCOS_bypass_twistlock_i, ST_QCOS_control_port_st_c, ST_QCOS_crane_i, ST_QCOS_curr_auto_active_mode,
            ST_QCOS_curr_manual_active_mode, ST_QCOS_curr_mode, ST_QCOS_landing_pad_id_for_cone_replenishment,
            ST_QCOS_landside_spr_CFAS_activated, ST_QCOS_landside_spr_T20_activated,
            ST_QCOS_landside_spr_spr_holding_cntr, ST_QCOS_landside_spr_spr_land, ST_QCOS_landside_spr_spreader_id,
            ST_QCOS_ls_l_flipper_st_c, ST_QCOS_ls_r_flipper_st_c, ST_QCOS_maintenance_override,
            ST_QCOS_manual_contrl_mode, ST_QCOS_marking_calibration_status, ST_QCOS_mi_console_type_c,
            ST_QCOS_mi_status, ST_QCOS_pickup_safe_hgt_i, ST_QCOS_setdown_safe_hgt_i,
            ST_QCOS_ship_profile_scanning_status, ST_QCOS_ss_l_flipper_st_c, ST_QCOS_ss_r_flipper_st_c,
            ST_QCOS_trolley_auto_stop_c, ST_QCOS_view_port_st_c, ST_WSCOR_cancel_c, ST_WSCOR_cancel_event_c,
            ST_WSCOR_cancel_reject_c, ST_WSCOR_safe_hgt_i, ST_WSJOR_VALID_bypass_twistlock_i,
            ST_WSJOR_VALID_job_exe_stage, ST_WSJOR_VALID_job_order_status, ST_WSJOR_VALID_job_reject_c,
            ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, ST_WSJOR_bypass_twistlock_i, ST_WSJOR_job_exe_stage,
            ST_WSJOR_job_order_status, ST_WSJOR_job_reject_c, ST_WSLRR_ack_st_c, ST_WSLRR_control_port_st_c,
            ST_WSLRR_linkup_type_c, ST_WSLRR_system_i, ST_WSLRR_view_port_st_c, ST_WSPKR_VALID_park_reject_c,
            ST_WSPKR_VALID_park_status_c, ST_WSPKR_park_reject_c, ST_WSPKR_park_status_c;
        // Secondary (portal) trolley: console ids (16 bytes) and job instruction / requester ids (32 bytes).
        public string ST_WSLRR_console_id, ST_QCMI_console_id;
        /// <summary>
        /// Only STR_ST_QCOS_job_instruction_id feeds the secondary trolley's job group, with null
        /// compared as an empty string.
        /// </summary>
        public string STR_ST_QCMI_job_instruction_id, STR_ST_QCOS_job_instruction_id, STR_ST_WSCOR_job_instruction_id,
            STR_ST_WSJOR_VALID_job_instruction_id, STR_ST_WSJOR_job_instruction_id, STR_ST_WSLRR_requester_id,
            STR_ST_WSPKR_VALID_job_instruction_id, STR_ST_WSPKR_job_instruction_id;
        // Crane bays (QCIS), parameter update reply (WSUPPR) and lashing platform (LPOS, LPUSS, LPUCCS).
        public int QCIS_curr_gantry_position;
        /// <summary>
        /// The two landing pad container heights are part of the lashing platform comparison;
        /// QCIS_UpdateId, the QCIS bays and WSUPPR_UpdateId are not compared anywhere in this
        /// class.
        /// </summary>
        public ushort QCIS_UpdateId, QCIS_curr_bay_1, QCIS_curr_bay_2, WSUPPR_UpdateId,
            LPOS_LPUCCS_landing_pad_info_ls_cntr_height, LPOS_LPUCCS_landing_pad_info_ss_cntr_height;
        /// <summary>
        /// All eighteen LPOS fields here are in LashingPlatformFields; LPUCCS_bypass_TCDS_iLs,
        /// LPUCCS_bypass_TCDS_iSs, QCIS_bay_sz_c and WSUPPR_update_param_st_c are left out, so a
        /// change in them alone leaves IsEqual_LashingPlatformStatus true.
        /// </summary>
        public byte LPOS_LPUCCS_landing_pad_info_ls_coning_status, LPOS_LPUCCS_landing_pad_info_ls_deconing_status,
            LPOS_LPUCCS_landing_pad_info_ss_coning_status, LPOS_LPUCCS_landing_pad_info_ss_deconing_status,
            LPOS_LPUSS_landing_pad_info_ls_suspend_i, LPOS_LPUSS_landing_pad_info_ss_suspend_i,
            LPOS_authentication_mode_selected_c, LPOS_coning_mode_sel_src_c,
            LPOS_landing_pad_info_ls_cntr_on_landing_pad_c, LPOS_landing_pad_info_ls_motion_stop_i,
            LPOS_landing_pad_info_ls_pad_detected_i, LPOS_landing_pad_info_ss_cntr_on_landing_pad_c,
            LPOS_landing_pad_info_ss_motion_stop_i, LPOS_landing_pad_info_ss_pad_detected_i,
            LPOS_man_in_shelter_center_i, LPOS_man_in_shelter_landside_i, LPOS_man_in_shelter_seaside_i,
            LPOS_num_of_landing_pad, LPUCCS_bypass_TCDS_iLs, LPUCCS_bypass_TCDS_iSs, QCIS_bay_sz_c,
            WSUPPR_update_param_st_c;

        /// <summary>
        /// Each call takes the next field in turn, so the call sequence fixes the frame layout. It
        /// follows the declaration order, grouped by type: ints, then the long, then ushorts, bytes
        /// and strings. Moving, adding or dropping a call shifts every field after it, while
        /// reordering the declarations changes nothing.
        /// </summary>
        protected override void MapBody(FieldMap map)
        {
            // The crane-wide words come first, ahead of either trolley.
            map.Field(ref AtPad); map.Field(ref PrimaryMCycle);
            map.Field(ref DegradeStatus); map.Field(ref PrimaryStatus1); map.Field(ref SecondaryStatus1);
            // The primary trolley block starts here and runs through the last of its job
            // instruction ids; the secondary block further down repeats the same sequence field
            // for field.
            map.Field(ref PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position);
            map.Field(ref PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position);
            map.Field(ref PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt);
            // Hoist weights are mapped but belong to no trigger group, so the enum counts their
            // changes as Interval.
            map.Field(ref PT_WSJOR_QCOS_QCMI_curr_location); map.Field(ref PT_QCOS_landside_spr_hoist_weight);
            map.Field(ref PT_WSJOR_landside_hoist_weight); map.Field(ref PT_WSJOR_VALID_landside_hoist_weight);
            map.Field(ref PT_WSJOR_vessel_trolley_distance); map.Field(ref PT_WSJOR_VALID_vessel_trolley_distanc);
            map.Field(ref PT_WSJOR_cntr_landing_height); map.Field(ref PT_WSJOR_VALID_cntr_landing_height);
            // The 64-bit degraded-mode word sits between the ints and the ushorts. It is in the
            // status group, so flipping any one of its bits gives StatusChanged.
            map.Field(ref PT_QCOS_degrade_st_c);
            // The bay and the five failure codes feed the location and failure groups; a new
            // failure code outranks every other change.
            map.Field(ref PT_QCOS_curr_bay); map.Field(ref PT_QCOS_QCMI_failure_1);
            map.Field(ref PT_QCOS_QCMI_failure_2); map.Field(ref PT_QCOS_QCMI_failure_3);
            map.Field(ref PT_QCOS_QCMI_failure_4); map.Field(ref PT_QCOS_QCMI_failure_5);
            // Wind and rain are measurements that no trigger group includes.
            map.Field(ref PT_QCOS_wind_speed); map.Field(ref PT_QCOS_rain_intensity);
            map.Field(ref PT_WSJOR_mi_counter_n); map.Field(ref PT_WSJOR_VALID_mi_counter_n);
            map.Field(ref PT_WSPKR_mi_counter_n); map.Field(ref PT_WSPKR_VALID_mi_counter_n);
            map.Field(ref PT_WSLRR_update_id); map.Field(ref PT_WSLRR_error_msg); map.Field(ref PT_WSCOR_index);
            map.Field(ref PT_QCMI_UpdateID);
            // The byte codes and indicators follow in declaration order; the QCMI ones lead and
            // take part in no trigger group.
            map.Field(ref PT_QCMI_mi_category_op_c); map.Field(ref PT_QCMI_mi_console);
            map.Field(ref PT_QCMI_mi_handling_type_c); map.Field(ref PT_QCMI_mi_op_c);
            map.Field(ref PT_QCMI_mi_state_c); map.Field(ref PT_QCMI_mi_type_c);
            // Spreader size and failure status go to different groups (6 and 12), although both
            // are mapped here side by side.
            map.Field(ref PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size); map.Field(ref PT_QCOS_QCMI_failure_status);
            // ops_mode is in the mode group and the twistlock indicator forms group 9 on its own.
            map.Field(ref PT_QCOS_QCSU_ops_mode); map.Field(ref PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i);
            map.Field(ref PT_QCOS_WSJOR_curr_lift_type_c); map.Field(ref PT_QCOS_agv_chassis_autoland_status);
            map.Field(ref PT_QCOS_agv_safe_travel_status); map.Field(ref PT_QCOS_bypass_twistlock_i);
            map.Field(ref PT_QCOS_control_port_st_c); map.Field(ref PT_QCOS_crane_i);
            map.Field(ref PT_QCOS_curr_auto_active_mode); map.Field(ref PT_QCOS_curr_manual_active_mode);
            // curr_mode is in the mode group; the cone replenishment pad id is in the status
            // group.
            map.Field(ref PT_QCOS_curr_mode); map.Field(ref PT_QCOS_landing_pad_id_for_cone_replenishment);
            map.Field(ref PT_QCOS_landside_spr_CFAS_activated); map.Field(ref PT_QCOS_landside_spr_T20_activated);
            // Holding a container and landing each form a one-field group (7 and 8).
            map.Field(ref PT_QCOS_landside_spr_spr_holding_cntr); map.Field(ref PT_QCOS_landside_spr_spr_land);
            map.Field(ref PT_QCOS_landside_spr_spreader_id); map.Field(ref PT_QCOS_ls_l_flipper_st_c);
            map.Field(ref PT_QCOS_ls_r_flipper_st_c); map.Field(ref PT_QCOS_maintenance_override);
            map.Field(ref PT_QCOS_manual_contrl_mode); map.Field(ref PT_QCOS_marking_calibration_status);
            map.Field(ref PT_QCOS_mi_console_type_c); map.Field(ref PT_QCOS_mi_status);
            // The two safe height indicators belong to the status group, so either flipping gives
            // StatusChanged unless a higher group also changed.
            map.Field(ref PT_QCOS_pickup_safe_hgt_i); map.Field(ref PT_QCOS_setdown_safe_hgt_i);
            map.Field(ref PT_QCOS_ship_profile_scanning_status); map.Field(ref PT_QCOS_ss_l_flipper_st_c);
            map.Field(ref PT_QCOS_ss_r_flipper_st_c); map.Field(ref PT_QCOS_trolley_auto_stop_c);
            map.Field(ref PT_QCOS_view_port_st_c); map.Field(ref PT_WSCOR_cancel_c);
            map.Field(ref PT_WSCOR_cancel_event_c); map.Field(ref PT_WSCOR_cancel_reject_c);
            map.Field(ref PT_WSCOR_safe_hgt_i); map.Field(ref PT_WSJOR_VALID_bypass_twistlock_i);
            map.Field(ref PT_WSJOR_VALID_job_exe_stage); map.Field(ref PT_WSJOR_VALID_job_order_status);
            map.Field(ref PT_WSJOR_VALID_job_reject_c);
            // The location type shared by several reports is in the location group along with
            // curr_location and curr_bay.
            map.Field(ref PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c);
            map.Field(ref PT_WSJOR_bypass_twistlock_i); map.Field(ref PT_WSJOR_job_exe_stage);
            map.Field(ref PT_WSJOR_job_order_status); map.Field(ref PT_WSJOR_job_reject_c);
            map.Field(ref PT_WSLRR_ack_st_c); map.Field(ref PT_WSLRR_control_port_st_c);
            map.Field(ref PT_WSLRR_linkup_type_c); map.Field(ref PT_WSLRR_system_i);
            map.Field(ref PT_WSLRR_view_port_st_c); map.Field(ref PT_WSPKR_VALID_park_reject_c);
            map.Field(ref PT_WSPKR_VALID_park_status_c); map.Field(ref PT_WSPKR_park_reject_c);
            map.Field(ref PT_WSPKR_park_status_c);
            // Console ids take 16 bytes and every job instruction or requester id takes 32;
            // changing a length here moves every field mapped after it.
            map.Field(ref PT_WSLRR_console_id, 16); map.Field(ref PT_QCMI_console_id, 16);
            map.Field(ref STR_PT_QCMI_job_instruction_id, 32); map.Field(ref STR_PT_QCOS_job_instruction_id, 32);
            map.Field(ref STR_PT_WSCOR_job_instruction_id, 32);
            map.Field(ref STR_PT_WSJOR_VALID_job_instruction_id, 32);
            map.Field(ref STR_PT_WSJOR_job_instruction_id, 32); map.Field(ref STR_PT_WSLRR_requester_id, 32);
            map.Field(ref STR_PT_WSPKR_VALID_job_instruction_id, 32);
            map.Field(ref STR_PT_WSPKR_job_instruction_id, 32);
            // The secondary trolley block begins here and keeps the primary block's order exactly.
            map.Field(ref ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position);
            map.Field(ref ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position);
            map.Field(ref ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt);
            map.Field(ref ST_WSJOR_QCOS_QCMI_curr_location); map.Field(ref ST_QCOS_landside_spr_hoist_weight);
            map.Field(ref ST_WSJOR_landside_hoist_weight); map.Field(ref ST_WSJOR_VALID_landside_hoist_weight);
            map.Field(ref ST_WSJOR_vessel_trolley_distance); map.Field(ref ST_WSJOR_VALID_vessel_trolley_distanc);
            map.Field(ref ST_WSJOR_cntr_landing_height); map.Field(ref ST_WSJOR_VALID_cntr_landing_height);
            // The secondary trolley's degraded-mode word, in its status group like the primary
            // one.
            map.Field(ref ST_QCOS_degrade_st_c);
            map.Field(ref ST_QCOS_curr_bay); map.Field(ref ST_QCOS_QCMI_failure_1);
            map.Field(ref ST_QCOS_QCMI_failure_2); map.Field(ref ST_QCOS_QCMI_failure_3);
            map.Field(ref ST_QCOS_QCMI_failure_4); map.Field(ref ST_QCOS_QCMI_failure_5);
            // As for the primary trolley, wind and rain take part in no group.
            map.Field(ref ST_QCOS_wind_speed); map.Field(ref ST_QCOS_rain_intensity);
            map.Field(ref ST_WSJOR_mi_counter_n); map.Field(ref ST_WSJOR_VALID_mi_counter_n);
            map.Field(ref ST_WSPKR_mi_counter_n); map.Field(ref ST_WSPKR_VALID_mi_counter_n);
            map.Field(ref ST_WSLRR_update_id); map.Field(ref ST_WSLRR_error_msg); map.Field(ref ST_WSCOR_index);
            map.Field(ref ST_QCMI_UpdateID);
            map.Field(ref ST_QCMI_mi_category_op_c); map.Field(ref ST_QCMI_mi_console);
            map.Field(ref ST_QCMI_mi_handling_type_c); map.Field(ref ST_QCMI_mi_op_c);
            map.Field(ref ST_QCMI_mi_state_c); map.Field(ref ST_QCMI_mi_type_c);
            // Spreader size feeds the secondary trolley's spreader group; failure status feeds its
            // failure group.
            map.Field(ref ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size); map.Field(ref ST_QCOS_QCMI_failure_status);
            map.Field(ref ST_QCOS_QCSU_ops_mode); map.Field(ref ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i);
            map.Field(ref ST_QCOS_WSJOR_curr_lift_type_c); map.Field(ref ST_QCOS_agv_chassis_autoland_status);
            map.Field(ref ST_QCOS_agv_safe_travel_status); map.Field(ref ST_QCOS_bypass_twistlock_i);
            map.Field(ref ST_QCOS_control_port_st_c); map.Field(ref ST_QCOS_crane_i);
            map.Field(ref ST_QCOS_curr_auto_active_mode); map.Field(ref ST_QCOS_curr_manual_active_mode);
            map.Field(ref ST_QCOS_curr_mode); map.Field(ref ST_QCOS_landing_pad_id_for_cone_replenishment);
            map.Field(ref ST_QCOS_landside_spr_CFAS_activated); map.Field(ref ST_QCOS_landside_spr_T20_activated);
            map.Field(ref ST_QCOS_landside_spr_spr_holding_cntr); map.Field(ref ST_QCOS_landside_spr_spr_land);
            map.Field(ref ST_QCOS_landside_spr_spreader_id); map.Field(ref ST_QCOS_ls_l_flipper_st_c);
            map.Field(ref ST_QCOS_ls_r_flipper_st_c); map.Field(ref ST_QCOS_maintenance_override);
            map.Field(ref ST_QCOS_manual_contrl_mode); map.Field(ref ST_QCOS_marking_calibration_status);
            map.Field(ref ST_QCOS_mi_console_type_c); map.Field(ref ST_QCOS_mi_status);
            map.Field(ref ST_QCOS_pickup_safe_hgt_i); map.Field(ref ST_QCOS_setdown_safe_hgt_i);
            map.Field(ref ST_QCOS_ship_profile_scanning_status); map.Field(ref ST_QCOS_ss_l_flipper_st_c);
            map.Field(ref ST_QCOS_ss_r_flipper_st_c); map.Field(ref ST_QCOS_trolley_auto_stop_c);
            map.Field(ref ST_QCOS_view_port_st_c); map.Field(ref ST_WSCOR_cancel_c);
            map.Field(ref ST_WSCOR_cancel_event_c); map.Field(ref ST_WSCOR_cancel_reject_c);
            map.Field(ref ST_WSCOR_safe_hgt_i); map.Field(ref ST_WSJOR_VALID_bypass_twistlock_i);
            map.Field(ref ST_WSJOR_VALID_job_exe_stage); map.Field(ref ST_WSJOR_VALID_job_order_status);
            map.Field(ref ST_WSJOR_VALID_job_reject_c);
            map.Field(ref ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c);
            map.Field(ref ST_WSJOR_bypass_twistlock_i); map.Field(ref ST_WSJOR_job_exe_stage);
            map.Field(ref ST_WSJOR_job_order_status); map.Field(ref ST_WSJOR_job_reject_c);
            map.Field(ref ST_WSLRR_ack_st_c); map.Field(ref ST_WSLRR_control_port_st_c);
            map.Field(ref ST_WSLRR_linkup_type_c); map.Field(ref ST_WSLRR_system_i);
            map.Field(ref ST_WSLRR_view_port_st_c); map.Field(ref ST_WSPKR_VALID_park_reject_c);
            map.Field(ref ST_WSPKR_VALID_park_status_c); map.Field(ref ST_WSPKR_park_reject_c);
            map.Field(ref ST_WSPKR_park_status_c);
            // The same 16 and 32 byte string lengths as the primary trolley.
            map.Field(ref ST_WSLRR_console_id, 16); map.Field(ref ST_QCMI_console_id, 16);
            map.Field(ref STR_ST_QCMI_job_instruction_id, 32); map.Field(ref STR_ST_QCOS_job_instruction_id, 32);
            map.Field(ref STR_ST_WSCOR_job_instruction_id, 32);
            map.Field(ref STR_ST_WSJOR_VALID_job_instruction_id, 32);
            map.Field(ref STR_ST_WSJOR_job_instruction_id, 32); map.Field(ref STR_ST_WSLRR_requester_id, 32);
            map.Field(ref STR_ST_WSPKR_VALID_job_instruction_id, 32);
            map.Field(ref STR_ST_WSPKR_job_instruction_id, 32);
            // The crane-wide bays, the parameter update reply and the lashing platform come last.
            map.Field(ref QCIS_curr_gantry_position);
            map.Field(ref QCIS_UpdateId); map.Field(ref QCIS_curr_bay_1); map.Field(ref QCIS_curr_bay_2);
            map.Field(ref WSUPPR_UpdateId); map.Field(ref LPOS_LPUCCS_landing_pad_info_ls_cntr_height);
            map.Field(ref LPOS_LPUCCS_landing_pad_info_ss_cntr_height);
            // The coning and deconing statuses are part of the lashing platform comparison, though
            // listed there in a different order; that order only has to match between the two
            // sides being compared.
            map.Field(ref LPOS_LPUCCS_landing_pad_info_ls_coning_status);
            map.Field(ref LPOS_LPUCCS_landing_pad_info_ls_deconing_status);
            map.Field(ref LPOS_LPUCCS_landing_pad_info_ss_coning_status);
            map.Field(ref LPOS_LPUCCS_landing_pad_info_ss_deconing_status);
            map.Field(ref LPOS_LPUSS_landing_pad_info_ls_suspend_i);
            map.Field(ref LPOS_LPUSS_landing_pad_info_ss_suspend_i);
            map.Field(ref LPOS_authentication_mode_selected_c); map.Field(ref LPOS_coning_mode_sel_src_c);
            map.Field(ref LPOS_landing_pad_info_ls_cntr_on_landing_pad_c);
            map.Field(ref LPOS_landing_pad_info_ls_motion_stop_i);
            map.Field(ref LPOS_landing_pad_info_ls_pad_detected_i);
            map.Field(ref LPOS_landing_pad_info_ss_cntr_on_landing_pad_c);
            map.Field(ref LPOS_landing_pad_info_ss_motion_stop_i);
            map.Field(ref LPOS_landing_pad_info_ss_pad_detected_i); map.Field(ref LPOS_man_in_shelter_center_i);
            map.Field(ref LPOS_man_in_shelter_landside_i); map.Field(ref LPOS_man_in_shelter_seaside_i);
            // LPOS_num_of_landing_pad is compared; the two TCDS bypass bytes next to it are not.
            map.Field(ref LPOS_num_of_landing_pad); map.Field(ref LPUCCS_bypass_TCDS_iLs);
            map.Field(ref LPUCCS_bypass_TCDS_iSs); map.Field(ref QCIS_bay_sz_c);
            // The last field of the frame.
            map.Field(ref WSUPPR_update_param_st_c);
        }

        /// <summary>
        /// What changed in the primary trolley's report since the previous one (see the enum).
        /// </summary>
        public OperationStatusTriggerCode ComputeTriggerCode_PrimaryTrolley(AccsMsg_Input_QCMS previous)
        {
            // Both frames build fresh group arrays through the same method, so index i always
            // holds the same fields on both sides. A null previous throws NullReferenceException
            // before any comparison.
            return TriggerCode(PrimaryTrolleyGroups(), previous.PrimaryTrolleyGroups());
        }

        /// <summary>
        /// Same search over the secondary trolley's fields, so each trolley gets its own code from
        /// the same enum.
        /// </summary>
        public OperationStatusTriggerCode ComputeTriggerCode_SecondaryTrolley(AccsMsg_Input_QCMS previous)
        {
            // Example: if the frames differ only in the secondary trolley's curr_mode and its
            // failure_2, the search meets group 12 first and returns Failure.
            return TriggerCode(SecondaryTrolleyGroups(), previous.SecondaryTrolleyGroups());
        }

        /// <summary>
        /// Whether the primary trolley's report fields are the same, leaving out the positions and
        /// measurements, whose changes the client weighs against its own thresholds and timers.
        /// </summary>
        public bool IsEqual_PrimaryTrolleyStatus(AccsMsg_Input_QCMS other)
        {
            // Example: only the trolley position differs, so the code is TrolleyMoved (2), which
            // is at most 3, and the result is true. If ops_mode also differs, the code becomes
            // ModeChanged (11) and the result is false. SequenceEqual is symmetric, so swapping
            // the two frames gives the same answer.
            return ComputeTriggerCode_PrimaryTrolley(other) <= OperationStatusTriggerCode.HoistMoved;
        }

        /// <summary>
        /// Positions alone never make this false; any change in groups 4 to 12 does, whatever
        /// happened to the positions.
        /// </summary>
        public bool IsEqual_SecondaryTrolleyStatus(AccsMsg_Input_QCMS other)
        {
            // A null other throws here, just as in the primary trolley check.
            return ComputeTriggerCode_SecondaryTrolley(other) <= OperationStatusTriggerCode.HoistMoved;
        }

        /// <summary>
        /// Whether the lashing platform fields the LPOS report carries are the same.
        /// </summary>
        public bool IsEqual_LashingPlatformStatus(AccsMsg_Input_QCMS other)
        {
            // Both lists come from the same method, so they compare slot by slot with the same
            // types. Boxed values compare by value: two frames each holding a landside container
            // height of 1200 are equal even though each value is boxed separately.
            return LashingPlatformFields().SequenceEqual(other.LashingPlatformFields());
        }

        /// <summary>
        /// The highest code whose group of fields differs; Interval when none does.
        /// </summary>
        private static OperationStatusTriggerCode TriggerCode(object[][] now, object[][] before)
        {
            // Starts at the last index (12 for both trolley group arrays) and stops before 0, so
            // the empty first group is never read. A group appended to the arrays needs a matching
            // enum value, or the cast below yields an unnamed code.
            for (var code = now.Length - 1; code > 0; code--)
            {
                // With the default comparer, boxed numbers compare by value and strings by
                // content. Each slot holds the same field type on both sides, so no int is ever
                // set against a long.
                if (!now[code].SequenceEqual(before[code]))
                {
                    // The array index is the code only because the groups are listed in enum
                    // order; reordering the groups or the enum changes which code is reported.
                    return (OperationStatusTriggerCode)code;
                }
            }
            // Reached when groups 1 to 12 all match, for instance when only weights, wind, rain or
            // counters changed.
            return OperationStatusTriggerCode.Interval;
        }

        /// <summary>
        /// The QCOS fields of the primary trolley grouped by trigger code (index = code).
        /// </summary>
        private object[][] PrimaryTrolleyGroups() => new[]
        {
            new object[0],
            new object[] { PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position },
            new object[] { PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position },
            new object[] { PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt },
            new object[] { PT_QCOS_pickup_safe_hgt_i, PT_QCOS_setdown_safe_hgt_i, PT_QCOS_landing_pad_id_for_cone_replenishment,
                PT_QCOS_ship_profile_scanning_status, PT_QCOS_marking_calibration_status, PT_QCOS_agv_chassis_autoland_status,
                PT_QCOS_mi_status, PT_QCOS_maintenance_override, PT_QCOS_crane_i, PT_QCOS_mi_console_type_c,
                PT_QCOS_control_port_st_c, PT_QCOS_view_port_st_c, PT_QCOS_degrade_st_c, PT_QCOS_bypass_twistlock_i,
                PT_QCOS_trolley_auto_stop_c, PT_QCOS_agv_safe_travel_status },
            new object[] { PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, PT_WSJOR_QCOS_QCMI_curr_location, PT_QCOS_curr_bay },
            new object[] { PT_QCOS_landside_spr_spreader_id, PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size, PT_QCOS_WSJOR_curr_lift_type_c,
                PT_QCOS_landside_spr_T20_activated, PT_QCOS_landside_spr_CFAS_activated, PT_QCOS_ss_r_flipper_st_c,
                PT_QCOS_ss_l_flipper_st_c, PT_QCOS_ls_r_flipper_st_c, PT_QCOS_ls_l_flipper_st_c },
            new object[] { PT_QCOS_landside_spr_spr_holding_cntr },
            new object[] { PT_QCOS_landside_spr_spr_land },
            new object[] { PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i },
            new object[] { STR_PT_QCOS_job_instruction_id ?? "" },
            new object[] { PT_QCOS_QCSU_ops_mode, PT_QCOS_curr_mode, PT_QCOS_curr_auto_active_mode, PT_QCOS_curr_manual_active_mode,
                PT_QCOS_manual_contrl_mode },
            new object[] { PT_QCOS_QCMI_failure_status, PT_QCOS_QCMI_failure_1, PT_QCOS_QCMI_failure_2, PT_QCOS_QCMI_failure_3,
                PT_QCOS_QCMI_failure_4, PT_QCOS_QCMI_failure_5 },
        };

        /// <summary>
        /// The QCOS fields of the secondary trolley grouped by trigger code (index = code).
        /// </summary>
        private object[][] SecondaryTrolleyGroups() => new[]
        {
            new object[0],
            new object[] { ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position },
            new object[] { ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position },
            new object[] { ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt },
            new object[] { ST_QCOS_pickup_safe_hgt_i, ST_QCOS_setdown_safe_hgt_i, ST_QCOS_landing_pad_id_for_cone_replenishment,
                ST_QCOS_ship_profile_scanning_status, ST_QCOS_marking_calibration_status, ST_QCOS_agv_chassis_autoland_status,
                ST_QCOS_mi_status, ST_QCOS_maintenance_override, ST_QCOS_crane_i, ST_QCOS_mi_console_type_c,
                ST_QCOS_control_port_st_c, ST_QCOS_view_port_st_c, ST_QCOS_degrade_st_c, ST_QCOS_bypass_twistlock_i,
                ST_QCOS_trolley_auto_stop_c, ST_QCOS_agv_safe_travel_status },
            new object[] { ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, ST_WSJOR_QCOS_QCMI_curr_location, ST_QCOS_curr_bay },
            new object[] { ST_QCOS_landside_spr_spreader_id, ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size, ST_QCOS_WSJOR_curr_lift_type_c,
                ST_QCOS_landside_spr_T20_activated, ST_QCOS_landside_spr_CFAS_activated, ST_QCOS_ss_r_flipper_st_c,
                ST_QCOS_ss_l_flipper_st_c, ST_QCOS_ls_r_flipper_st_c, ST_QCOS_ls_l_flipper_st_c },
            new object[] { ST_QCOS_landside_spr_spr_holding_cntr },
            new object[] { ST_QCOS_landside_spr_spr_land },
            new object[] { ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i },
            new object[] { STR_ST_QCOS_job_instruction_id ?? "" },
            new object[] { ST_QCOS_QCSU_ops_mode, ST_QCOS_curr_mode, ST_QCOS_curr_auto_active_mode, ST_QCOS_curr_manual_active_mode,
                ST_QCOS_manual_contrl_mode },
            new object[] { ST_QCOS_QCMI_failure_status, ST_QCOS_QCMI_failure_1, ST_QCOS_QCMI_failure_2, ST_QCOS_QCMI_failure_3,
                ST_QCOS_QCMI_failure_4, ST_QCOS_QCMI_failure_5 },
        };

        /// <summary>
        /// The lashing platform fields of the LPOS report (the recognition statuses come from CNRS).
        /// </summary>
        private object[] LashingPlatformFields() => new object[]
        {
            LPOS_coning_mode_sel_src_c, LPOS_authentication_mode_selected_c, LPOS_man_in_shelter_seaside_i,
            LPOS_man_in_shelter_center_i, LPOS_man_in_shelter_landside_i, LPOS_num_of_landing_pad,
            LPOS_landing_pad_info_ss_pad_detected_i, LPOS_landing_pad_info_ss_cntr_on_landing_pad_c,
            LPOS_LPUSS_landing_pad_info_ss_suspend_i, LPOS_landing_pad_info_ss_motion_stop_i,
            LPOS_LPUCCS_landing_pad_info_ss_cntr_height, LPOS_LPUCCS_landing_pad_info_ss_deconing_status,
            LPOS_LPUCCS_landing_pad_info_ss_coning_status,
            LPOS_landing_pad_info_ls_pad_detected_i, LPOS_landing_pad_info_ls_cntr_on_landing_pad_c,
            LPOS_LPUSS_landing_pad_info_ls_suspend_i, LPOS_landing_pad_info_ls_motion_stop_i,
            LPOS_LPUCCS_landing_pad_info_ls_cntr_height, LPOS_LPUCCS_landing_pad_info_ls_deconing_status,
            LPOS_LPUCCS_landing_pad_info_ls_coning_status,
        };
    }

    /// <summary>
    /// The QCMS side's reply when no task is queued: the recognition system's (CNRS) latest
    /// check statuses for the landside (ls) and waterside (ws) pads, all zero while CNRS is away.
    /// </summary>
    public class AccsMsg_Output_QCMS_HEARTBEAT : AccsMsg
    {
        /// <summary>
        /// The landside statuses come first, in the same order as the waterside ones on the next
        /// line.
        /// </summary>
        public byte Cnrs_check_status_ls, Cdrs_recording_status_ls, Door_direction_check_status_ls, Door_open_check_status_ls;
        /// <summary>
        /// The waterside set mirrors the landside set field for field.
        /// </summary>
        public byte Cnrs_check_status_ws, Cdrs_recording_status_ws, Door_direction_check_status_ws, Door_open_check_status_ws;
        /// <summary>
        /// Two more single-byte flags, mapped last.
        /// </summary>
        public byte DoorOpenDetectedP, DoorOpenDetectedS;

        /// <summary>
        /// Ten byte fields in declaration order; the frame carries no other body fields.
        /// </summary>
        protected override void MapBody(FieldMap map)
        {
            // Landside recognition and recording statuses are mapped first.
            map.Field(ref Cnrs_check_status_ls); map.Field(ref Cdrs_recording_status_ls);
            map.Field(ref Door_direction_check_status_ls); map.Field(ref Door_open_check_status_ls);
            // The waterside set follows, in the same order as the landside set.
            map.Field(ref Cnrs_check_status_ws); map.Field(ref Cdrs_recording_status_ws);
            map.Field(ref Door_direction_check_status_ws); map.Field(ref Door_open_check_status_ws);
            // The two door-open flags close the frame.
            map.Field(ref DoorOpenDetectedP); map.Field(ref DoorOpenDetectedS);
        }
    }
}
