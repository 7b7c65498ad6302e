/*
 * Turns crane status snapshots, recognition results and caller-supplied codes into outbound WmsMsg
 * objects, and renders a received WmsMsg as a one-line error string. Every builder fills a header
 * with Source_m set to GlobalSettings.EqptName and a Trans_id naming the message kind, plus a body
 * carrying GlobalSettings.EqptName and GlobalSettings.EqptId. Most builders come in pairs that
 * read the PT_ or ST_ fields of one AccsMsg_Input_QCMS and set Trolley_type_c to "P" or "S". The
 * class keeps no state of its own, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using DRAVEVIA.CIU.Contexts;
using DRAVEVIA.CIU.Message;
using DRAVEVIA.CIU.Common;
using static DRAVEVIA.CIU.Contexts.WmsClient_Platform;

namespace DRAVEVIA.CIU.Contexts
{
   /// <summary>
   /// Static factory with no instance members. Each method builds a fresh WmsMsg on every call and
   /// keeps no reference to it, so the caller owns the result and can still adjust it before
   /// sending. Primary and secondary builders are separate copies rather than shared code. A field
   /// added to one of a pair has to be added to its twin by hand, with every status read switched
   /// between the PT_ and ST_ prefixes.
   /// </summary>
   internal class MsgUtils
   {
        /// <summary>
        /// Folder path written into Cdrs_folder_path_x by the two CreatePlatformContainerInfo
        /// helpers whenever the matching CnrsStatus folder path is null or empty. In every entry
        /// those helpers build, that field is therefore non-empty. The LPCRR builders do not use
        /// this constant.
        /// </summary>
        const string DefaultFolder = "C:\\Null";
        /// <summary>
        /// Concatenates the header's Source_m, Event_id and Trans_id, the message's GetEqptId and
        /// GetEqptName results, and the free text after ", error:" into one comma-separated line.
        /// message and its Gtosplus_ops_header must be non-null, or the member access throws
        /// NullReferenceException. A null string part is concatenated as empty text, so a null info
        /// leaves the line ending in ", error:".
        /// </summary>
        public static string CreateInvalidMessage(WmsMsg message, string info)
        {
            return "source_m:" + message.Gtosplus_ops_header.Source_m + ",event_id:" + message.Gtosplus_ops_header.Event_id + ",trans_id:" + message.Gtosplus_ops_header.Trans_id + ",eqpt_id:" + message.GetEqptId() + ",eqpt_m:" + message.GetEqptName() + ", error:" + info;
        }
        /// <summary>
        /// Uses the same prefix as the overload above, but the tail names a field and its value: ",
        /// error_field:" plus field, then ",error_field_value:" plus value. For field
        /// "Job_instruction_id" and an empty value, the string ends with
        /// "error_field:Job_instruction_id,error_field_value:". A null value likewise contributes
        /// nothing after the last colon.
        /// </summary>
        public static string CreateInvalidMessage(WmsMsg message, string field, string value)
        {
            return "source_m:" + message.Gtosplus_ops_header.Source_m + ",event_id:" + message.Gtosplus_ops_header.Event_id + ",trans_id:" + message.Gtosplus_ops_header.Trans_id + ",eqpt_id:" + message.GetEqptId() + ",eqpt_m:" + message.GetEqptName() + ", error_field:" + field + ",error_field_value:" + value;
        }
        /// <summary>
        /// Builds the primary-trolley WSLRR reply from the PT_WSLRR_ fields of status, which must
        /// be non-null. The WSLRR pair are the only builders here whose header sets Status_c,
        /// always to "0". Control and view port states use ConsolePortState.Format_QCOS_WSLRR, the
        /// formatter the QCOS builders use for their port fields, so the two messages describe
        /// ports the same way. A null console id or requester id becomes an empty string, so
        /// neither body field is ever null. The error text goes through
        /// GlobalSettings.GetLinkupError rather than being copied directly.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSLRR_PrimaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSLRR", Status_c = "0" },
                Gtosplus_ops_body = new WmsMsgBody_Output_WSLRR()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Trolley_type_c = "P",                                          
                    Linkup_type_c = Def_linkup_type_c.Format(status.PT_WSLRR_linkup_type_c),
                    Ack_st_c = Def_ack_st_c.Format(status.PT_WSLRR_ack_st_c), 
                    Control_port_st_c = ConsolePortState.Format_QCOS_WSLRR(status.PT_WSLRR_control_port_st_c),
                    View_port_st_c = ConsolePortState.Format_QCOS_WSLRR(status.PT_WSLRR_view_port_st_c),                     
                    System_i = BooleanIndicator.Format(status.PT_WSLRR_system_i), 
                    Console_id = status.PT_WSLRR_console_id==null?"" : status.PT_WSLRR_console_id, 
                    Error_msg = GlobalSettings.GetLinkupError(status.PT_WSLRR_error_msg),
                    Requester_id = status.STR_PT_WSLRR_requester_id == null ? "" : status.STR_PT_WSLRR_requester_id,
                }
            };
        }

        /// <summary>
        /// Secondary-trolley twin of the WSLRR builder above. It reads the ST_WSLRR_ fields and
        /// sets Trolley_type_c to "S", with Status_c "0" in the header. The null-to-empty rules for
        /// console id and requester id are the same, as is the routing of the error text through
        /// GlobalSettings.GetLinkupError.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSLRR_SecondaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSLRR", Status_c = "0" },
                Gtosplus_ops_body = new WmsMsgBody_Output_WSLRR()
                {
                     Eqpt_m = GlobalSettings.EqptName,
                     Eqpt_id = GlobalSettings.EqptId,
                     Trolley_type_c = "S", 
                     Linkup_type_c = Def_linkup_type_c.Format(status.ST_WSLRR_linkup_type_c),
                     Ack_st_c = Def_ack_st_c.Format(status.ST_WSLRR_ack_st_c), 
                     Control_port_st_c = ConsolePortState.Format_QCOS_WSLRR(status.ST_WSLRR_control_port_st_c),
                     View_port_st_c = ConsolePortState.Format_QCOS_WSLRR(status.ST_WSLRR_view_port_st_c), 
                     System_i = BooleanIndicator.Format(status.ST_WSLRR_system_i), 
                     Console_id = status.ST_WSLRR_console_id==null?"" : status.ST_WSLRR_console_id, 
                     Error_msg = GlobalSettings.GetLinkupError(status.ST_WSLRR_error_msg), 
                     Requester_id = status.STR_ST_WSLRR_requester_id == null ? "" : status.STR_ST_WSLRR_requester_id,
                 },
            };
        }
        
        /// <summary>
        /// Builds a primary-trolley WSJOR from the _VALID_ job readings. These cover job
        /// instruction id, vessel trolley distance, landing height, execution stage, order status,
        /// reject code, landside hoist weight, bypass flag and counter. Location, gantry, trolley
        /// and spreader readings, lift type and twistlock come from the fields shared with the
        /// non-valid builder, QCOS and QCMI. Curr_location is formatted from both the location type
        /// and the raw location, because Def_curr_location.Format takes both. Seaside_hoist_weight
        /// is the fixed string "0" in every WSJOR builder.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSJOR_Valid_PrimaryTrolley(AccsMsg_Input_QCMS status)
        {
            // Unlike WSLRR, the header sets no Status_c, so it keeps whatever a new WmsMsgHeader
            // starts with. Numeric readings are converted with parameterless ToString, so an
            // integer reading of 1520 is sent as "1520" with no padding. The three job codes go
            // through JobStatusCode.Format, and both twistlock flags go through
            // BooleanIndicator.Format.
            return new WmsMsg() { 
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSJOR" }, 
                Gtosplus_ops_body = new WmsMsgBody_Output_WSJOR() 
                { 
                    Eqpt_m = GlobalSettings.EqptName, 
                    Eqpt_id = GlobalSettings.EqptId, 
                    Job_instruction_id = status.STR_PT_WSJOR_VALID_job_instruction_id, 
                    Trolley_type_c = "P", 
                    Curr_location_type_c = Def_curr_location_type_c.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                    Curr_location = Def_curr_location.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.PT_WSJOR_QCOS_QCMI_curr_location), 
                    Curr_gantry_position = status.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                    Curr_trolley_position = status.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                    Curr_spreader_height = status.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                    Curr_spreader_sz = FeetInLength.Format(status.PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size),
                    Curr_lift_type_c = Def_curr_lift_type_c.Format(status.PT_QCOS_WSJOR_curr_lift_type_c), 
                    Vessel_trolley_distance = status.PT_WSJOR_VALID_vessel_trolley_distanc.ToString(),
                    Cntr_landing_height = status.PT_WSJOR_VALID_cntr_landing_height.ToString(),
                    Job_exe_st_c = JobStatusCode.Format(status.PT_WSJOR_VALID_job_exe_stage), 
                    Job_order_st_c = JobStatusCode.Format(status.PT_WSJOR_VALID_job_order_status), 
                    Job_reject_c = JobStatusCode.Format(status.PT_WSJOR_VALID_job_reject_c), 
                    Twistlock_i = BooleanIndicator.Format(status.PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i), 
                    Landside_hoist_weight = status.PT_WSJOR_VALID_landside_hoist_weight.ToString(),
                    Seaside_hoist_weight = "0",
                    Bypass_twistlock_i = BooleanIndicator.Format(status.PT_WSJOR_VALID_bypass_twistlock_i),
                    Mi_counter_n = status.PT_WSJOR_VALID_mi_counter_n.ToString()

                } 
            };
        }

        /// <summary>
        /// Secondary-trolley copy of the valid WSJOR builder. The field list is identical, every
        /// status read is switched to its ST_ counterpart, including the _VALID_ job fields, and
        /// Trolley_type_c is "S". Comparing the two side by side is the quickest check that a new
        /// field reached both.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSJOR_Valid_SecondaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg()
            {  
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSJOR" }, 
                Gtosplus_ops_body = new WmsMsgBody_Output_WSJOR() 
                {  
                   Eqpt_m = GlobalSettings.EqptName,
                   Eqpt_id = GlobalSettings.EqptId,
                   Job_instruction_id = status.STR_ST_WSJOR_VALID_job_instruction_id,
                   Trolley_type_c = "S",
                   Curr_location_type_c = Def_curr_location_type_c.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                   Curr_location = Def_curr_location.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.ST_WSJOR_QCOS_QCMI_curr_location), 
                   Curr_gantry_position = status.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                   Curr_trolley_position = status.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                   Curr_spreader_height = status.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                   Curr_spreader_sz = FeetInLength.Format(status.ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size), 
                   Curr_lift_type_c = Def_curr_lift_type_c.Format(status.ST_QCOS_WSJOR_curr_lift_type_c), 
                   Vessel_trolley_distance = status.ST_WSJOR_VALID_vessel_trolley_distanc.ToString(),
                   Cntr_landing_height = status.ST_WSJOR_VALID_cntr_landing_height.ToString(),
                   Job_exe_st_c = JobStatusCode.Format(status.ST_WSJOR_VALID_job_exe_stage), 
                   Job_order_st_c = JobStatusCode.Format(status.ST_WSJOR_VALID_job_order_status), 
                   Job_reject_c = JobStatusCode.Format(status.ST_WSJOR_VALID_job_reject_c), 
                   Twistlock_i = BooleanIndicator.Format(status.ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i), 
                   Landside_hoist_weight = status.ST_WSJOR_VALID_landside_hoist_weight.ToString(),
                   Seaside_hoist_weight = "0",
                   Bypass_twistlock_i = BooleanIndicator.Format(status.ST_WSJOR_VALID_bypass_twistlock_i),
                   Mi_counter_n = status.ST_WSJOR_VALID_mi_counter_n.ToString(),
                } 
            };
        }

        /// <summary>
        /// Builds the primary-trolley WSJOR from the non-_VALID_ job readings. Its field set
        /// matches the valid builder exactly. Only the source differs for job instruction id,
        /// vessel distance, landing height, the three job codes, landside hoist weight, bypass flag
        /// and counter. Which group of job readings is reported therefore depends only on which of
        /// the two builders the caller picks. The position, spreader, lift-type and twistlock reads
        /// are the same as in the valid builder.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSJOR_PrimaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSJOR" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_WSJOR() 
                  { 
                     Eqpt_m = GlobalSettings.EqptName, 
                     Eqpt_id = GlobalSettings.EqptId,
                     Job_instruction_id = status.STR_PT_WSJOR_job_instruction_id,
                     Trolley_type_c = "P", 
                     Curr_location_type_c = Def_curr_location_type_c.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                     Curr_location = Def_curr_location.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.PT_WSJOR_QCOS_QCMI_curr_location), 
                     Curr_gantry_position = status.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                     Curr_trolley_position = status.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                     Curr_spreader_height = status.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                     Curr_spreader_sz = FeetInLength.Format(status.PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size), 
                     Curr_lift_type_c = Def_curr_lift_type_c.Format(status.PT_QCOS_WSJOR_curr_lift_type_c), 
                     Vessel_trolley_distance = status.PT_WSJOR_vessel_trolley_distance.ToString(),
                     Cntr_landing_height = status.PT_WSJOR_cntr_landing_height.ToString(),
                     Job_exe_st_c = JobStatusCode.Format(status.PT_WSJOR_job_exe_stage), 
                     Job_order_st_c = JobStatusCode.Format(status.PT_WSJOR_job_order_status), 
                     Job_reject_c = JobStatusCode.Format(status.PT_WSJOR_job_reject_c), 
                     Twistlock_i = BooleanIndicator.Format(status.PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i), 
                     Landside_hoist_weight = status.PT_WSJOR_landside_hoist_weight.ToString(),
                     Seaside_hoist_weight ="0",
                     Bypass_twistlock_i = BooleanIndicator.Format(status.PT_WSJOR_bypass_twistlock_i),
                     Mi_counter_n = status.PT_WSJOR_mi_counter_n.ToString()                                
                  } 
            };
        }

        /// <summary>
        /// Secondary-trolley copy of the non-valid WSJOR builder. It reads the ST_WSJOR_ job fields
        /// and the ST_ shared position fields, and sets Trolley_type_c to "S". Seaside_hoist_weight
        /// stays at the fixed "0" as in every WSJOR.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSJOR_SecondaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSJOR" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_WSJOR() 
                  { 
                      Eqpt_m = GlobalSettings.EqptName, 
                      Eqpt_id = GlobalSettings.EqptId, 
                      Job_instruction_id = status.STR_ST_WSJOR_job_instruction_id,
                      Trolley_type_c = "S", 
                      Curr_location_type_c = Def_curr_location_type_c.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                      Curr_location =Def_curr_location.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.ST_WSJOR_QCOS_QCMI_curr_location), 
                      Curr_gantry_position = status.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                      Curr_trolley_position = status.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                      Curr_spreader_height = status.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                      Curr_spreader_sz = FeetInLength.Format(status.ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size), 
                      Curr_lift_type_c = Def_curr_lift_type_c.Format(status.ST_QCOS_WSJOR_curr_lift_type_c), 
                      Vessel_trolley_distance = status.ST_WSJOR_vessel_trolley_distance.ToString(),
                      Cntr_landing_height = status.ST_WSJOR_cntr_landing_height.ToString(),
                      Job_exe_st_c = JobStatusCode.Format(status.ST_WSJOR_job_exe_stage), 
                      Job_order_st_c = JobStatusCode.Format(status.ST_WSJOR_job_order_status), 
                      Job_reject_c = JobStatusCode.Format(status.ST_WSJOR_job_reject_c), 
                      Twistlock_i = BooleanIndicator.Format(status.ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i), 
                      Landside_hoist_weight = status.ST_WSJOR_landside_hoist_weight.ToString(),
                      Seaside_hoist_weight ="0",
                      Bypass_twistlock_i = BooleanIndicator.Format(status.ST_WSJOR_bypass_twistlock_i),
                      Mi_counter_n = status.ST_WSJOR_mi_counter_n.ToString()
                  } 
            };
        }

        /// <summary>
        /// Builds a primary-trolley WSPKR from the _VALID_ park readings. Unlike WSJOR, it reports
        /// only the location type and not Curr_location, and it carries no spreader size, lift
        /// type, weights or twistlock. Park status and park reject are separate readings that both
        /// pass through ParkStatusCode.Format. The counter is converted with plain ToString, like
        /// the WSJOR counter.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSPKR_Valid_PrimaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSPKR" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_WSPKR() 
                  { 
                      Eqpt_m = GlobalSettings.EqptName, 
                      Eqpt_id = GlobalSettings.EqptId, 
                      Job_instruction_id = status.STR_PT_WSPKR_VALID_job_instruction_id, 
                      Trolley_type_c = "P", 
                      Curr_location_type_c = Def_curr_location_type_c.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                      Curr_gantry_position = status.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                      Curr_trolley_position = status.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                      Curr_spreader_height = status.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                      Park_status_c = ParkStatusCode.Format(status.PT_WSPKR_VALID_park_status_c),
                      Park_reject_c = ParkStatusCode.Format(status.PT_WSPKR_VALID_park_reject_c),
                      Mi_counter_n = status.PT_WSPKR_VALID_mi_counter_n.ToString()
                  } 
            };
        }

        /// <summary>
        /// Secondary-trolley copy of the valid WSPKR builder. It reads ST_WSPKR_VALID_ park status,
        /// reject code, counter and job instruction id, plus the ST_ shared location and position
        /// fields, and sets Trolley_type_c to "S".
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSPKR_Valid_SecondaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSPKR" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_WSPKR() 
                  { 
                      Eqpt_m = GlobalSettings.EqptName, 
                      Eqpt_id = GlobalSettings.EqptId, 
                      Job_instruction_id = status.STR_ST_WSPKR_VALID_job_instruction_id,
                      Trolley_type_c = "S", 
                      Curr_location_type_c = Def_curr_location_type_c.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                      Curr_gantry_position = status.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                      Curr_trolley_position = status.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                      Curr_spreader_height = status.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                      Park_status_c = ParkStatusCode.Format(status.ST_WSPKR_VALID_park_status_c), 
                      Park_reject_c = ParkStatusCode.Format(status.ST_WSPKR_VALID_park_reject_c),
                      Mi_counter_n = status.ST_WSPKR_VALID_mi_counter_n.ToString()
                  } 
            };
        }

        /// <summary>
        /// Builds the primary-trolley WSPKR from the non-_VALID_ park readings. Its field set is
        /// the same as the valid builder's; only the job instruction id, park status, park reject
        /// and counter come from the PT_WSPKR_ fields instead of their _VALID_ counterparts.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSPKR_PrimaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSPKR" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_WSPKR() 
                  { 
                      Eqpt_m = GlobalSettings.EqptName, 
                      Eqpt_id = GlobalSettings.EqptId, 
                      Job_instruction_id = status.STR_PT_WSPKR_job_instruction_id, 
                      Trolley_type_c = "P", 
                      Curr_location_type_c = Def_curr_location_type_c.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                      Curr_gantry_position = status.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                      Curr_trolley_position = status.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                      Curr_spreader_height = status.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                      Park_status_c = ParkStatusCode.Format(status.PT_WSPKR_park_status_c), 
                      Park_reject_c = ParkStatusCode.Format(status.PT_WSPKR_park_reject_c),
                      Mi_counter_n = status.PT_WSPKR_mi_counter_n.ToString()
                  } 
            };
        }

        /// <summary>
        /// Secondary-trolley copy of the non-valid WSPKR builder. It reads ST_WSPKR_ park status,
        /// reject, counter and job instruction id, and sets Trolley_type_c to "S".
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSPKR_SecondaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg()
            {    
                 Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSPKR" }, 
                 Gtosplus_ops_body = new WmsMsgBody_Output_WSPKR() 
                 { 
                      Eqpt_m = GlobalSettings.EqptName, 
                      Eqpt_id = GlobalSettings.EqptId, 
                      Job_instruction_id = status.STR_ST_WSPKR_job_instruction_id,
                      Trolley_type_c = "S", 
                      Curr_location_type_c = Def_curr_location_type_c.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                      Curr_gantry_position = status.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                      Curr_trolley_position = status.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                      Curr_spreader_height = status.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                      Park_status_c = ParkStatusCode.Format(status.ST_WSPKR_park_status_c), 
                      Park_reject_c = ParkStatusCode.Format(status.ST_WSPKR_park_reject_c),
                      Mi_counter_n = status.ST_WSPKR_mi_counter_n.ToString()
                 } 
            };
        }

        /// <summary>
        /// Builds a WSJOR whose job instruction id is echoed from the incoming wsjo body and whose
        /// Job_reject_c is fixed at "02", with Seaside_hoist_weight at "0". wsjo must be non-null.
        /// status may be null. In that case the location, position, spreader, lift type, job stage,
        /// order status, twistlock, weight, bypass and counter fields all keep the values a new
        /// WmsMsgBody_Output_WSJOR starts with.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSJOR_PrimaryTrolley_Invalid(WmsMsgBody_Input_WSJO wsjo, AccsMsg_Input_QCMS status)
        {
            var temp = new WmsMsgBody_Output_WSJOR()
            {
                Eqpt_m = GlobalSettings.EqptName,
                Eqpt_id = GlobalSettings.EqptId,
                Job_instruction_id = wsjo.Job_instruction_id,
                Trolley_type_c = "P",
                Job_reject_c = "02",
                Seaside_hoist_weight = "0"
            };
            // Live readings are copied only when a snapshot exists. Job_reject_c is not among the
            // fields assigned here, so the fixed "02" survives even when status is present. Only
            // the non-valid PT_WSJOR_ job fields are read, never the _VALID_ ones.
            if (status != null)
            {
                // The location type is read once for Curr_location_type_c and again, on the next
                // line, as the first argument of Def_curr_location.Format. Both fields therefore
                // reflect the same reading.
                temp.Curr_location_type_c = Def_curr_location_type_c.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c);
                temp.Curr_location = Def_curr_location.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.PT_WSJOR_QCOS_QCMI_curr_location);
                temp.Curr_gantry_position = status.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString();
                temp.Curr_trolley_position = status.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString();
                temp.Curr_spreader_height = status.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString();
                temp.Curr_spreader_sz = FeetInLength.Format(status.PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size);
                temp.Curr_lift_type_c = Def_curr_lift_type_c.Format(status.PT_QCOS_WSJOR_curr_lift_type_c);
                temp.Vessel_trolley_distance = status.PT_WSJOR_vessel_trolley_distance.ToString();
                temp.Cntr_landing_height = status.PT_WSJOR_cntr_landing_height.ToString();
                temp.Job_exe_st_c = JobStatusCode.Format(status.PT_WSJOR_job_exe_stage);
                temp.Job_order_st_c = JobStatusCode.Format(status.PT_WSJOR_job_order_status);
                temp.Twistlock_i = BooleanIndicator.Format(status.PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i);
                temp.Landside_hoist_weight = status.PT_WSJOR_landside_hoist_weight.ToString();
                temp.Bypass_twistlock_i = BooleanIndicator.Format(status.PT_WSJOR_bypass_twistlock_i);
                temp.Mi_counter_n = status.PT_WSJOR_mi_counter_n.ToString();
            }
            // The body is built before the header here so the optional status block can fill it
            // first. The header itself matches every other WSJOR builder's, with no Status_c.
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSJOR" },
                Gtosplus_ops_body = temp
            };
        }

        /// <summary>
        /// Secondary-trolley twin of the fixed-reject WSJOR builder. The job instruction id comes
        /// from wsjo, Trolley_type_c is "S" and Job_reject_c is "02". When status is null, only
        /// these identity and fixed fields are set.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSJOR_SecondaryTrolley_Invalid(WmsMsgBody_Input_WSJO wsjo,AccsMsg_Input_QCMS status)
        {
            var temp = new WmsMsgBody_Output_WSJOR() 
                  { 
                      Eqpt_m = GlobalSettings.EqptName, 
                      Eqpt_id = GlobalSettings.EqptId, 
                      Job_instruction_id = wsjo.Job_instruction_id,
                      Trolley_type_c = "S",
                      Job_reject_c = "02",
                      Seaside_hoist_weight = "0"
            };
            // With a snapshot present, the ST_ non-valid job fields and the ST_ shared position
            // fields are copied. Job_reject_c again stays at "02", because it is not assigned
            // inside this block.
            if (status != null)
            {
                temp.Curr_location_type_c = Def_curr_location_type_c.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c);
                temp.Curr_location = Def_curr_location.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.ST_WSJOR_QCOS_QCMI_curr_location);
                temp.Curr_gantry_position = status.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString();
                temp.Curr_trolley_position = status.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString();
                temp.Curr_spreader_height = status.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString();
                temp.Curr_spreader_sz = FeetInLength.Format(status.ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size);
                temp.Curr_lift_type_c = Def_curr_lift_type_c.Format(status.ST_QCOS_WSJOR_curr_lift_type_c); 
                temp.Vessel_trolley_distance = status.ST_WSJOR_vessel_trolley_distance.ToString();
                temp.Cntr_landing_height = status.ST_WSJOR_cntr_landing_height.ToString();
                temp.Job_exe_st_c = JobStatusCode.Format(status.ST_WSJOR_job_exe_stage); 
                temp.Job_order_st_c = JobStatusCode.Format(status.ST_WSJOR_job_order_status); 
                temp.Twistlock_i = BooleanIndicator.Format(status.ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i); 
                temp.Landside_hoist_weight = status.ST_WSJOR_landside_hoist_weight.ToString();
                temp.Bypass_twistlock_i = BooleanIndicator.Format(status.ST_WSJOR_bypass_twistlock_i);
                temp.Mi_counter_n = status.ST_WSJOR_mi_counter_n.ToString();
            }
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSJOR" },
                Gtosplus_ops_body = temp
            };
        }

        /// <summary>
        /// Builds a WSPKR whose job instruction id is echoed from wspk and whose Park_reject_c is
        /// fixed at "02". wspk must be non-null. A null status leaves location type, positions,
        /// spreader height, park status and counter at the defaults of a new
        /// WmsMsgBody_Output_WSPKR.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSPKR_PrimaryTrolley_Invalid(WmsMsgBody_Input_WSPK wspk, AccsMsg_Input_QCMS status)
        {
            var temp = new WmsMsgBody_Output_WSPKR()
            {
                Eqpt_m = GlobalSettings.EqptName,
                Eqpt_id = GlobalSettings.EqptId,
                Job_instruction_id = wspk.Job_instruction_id,
                Trolley_type_c = "P",
                Park_reject_c = "02"
            };
            // Park_reject_c is not read from status, so the fixed "02" is kept. Park status and
            // counter come from the non-valid PT_WSPKR_ fields.
            if (status != null)
            {
                // Location type is the only location field, matching the other WSPKR builders;
                // there is no Curr_location in this body.
                temp.Curr_location_type_c = Def_curr_location_type_c.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c);
                temp.Curr_gantry_position = status.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString();
                temp.Curr_trolley_position = status.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString();
                temp.Curr_spreader_height = status.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString();
                temp.Park_status_c = ParkStatusCode.Format(status.PT_WSPKR_park_status_c);
                temp.Mi_counter_n = status.PT_WSPKR_mi_counter_n.ToString();
            }
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSPKR" },
                Gtosplus_ops_body = temp
            };
        }

        /// <summary>
        /// Secondary-trolley twin of the fixed-reject WSPKR builder. The job instruction id comes
        /// from wspk, Trolley_type_c is "S" and Park_reject_c is "02". A null status leaves every
        /// reading at its default.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSPKR_SecondaryTrolley_Invalid(WmsMsgBody_Input_WSPK wspk, AccsMsg_Input_QCMS status)
        {
            var temp = new WmsMsgBody_Output_WSPKR() 
                  { 
                      Eqpt_m = GlobalSettings.EqptName, 
                      Eqpt_id = GlobalSettings.EqptId, 
                      Job_instruction_id = wspk.Job_instruction_id,
                      Trolley_type_c = "S",
                      Park_reject_c = "02"
            };
            // With a snapshot present, the ST_ location type, positions, spreader height, the
            // non-valid park status and the counter are copied. Park_reject_c stays at "02".
            if (status != null)
            {
                temp.Curr_location_type_c = Def_curr_location_type_c.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c); 
                temp.Curr_gantry_position = status.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString();
                temp.Curr_trolley_position = status.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString();
                temp.Curr_spreader_height = status.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString();
                temp.Park_status_c = ParkStatusCode.Format(status.ST_WSPKR_park_status_c);
                temp.Mi_counter_n = status.ST_WSPKR_mi_counter_n.ToString();
            }
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSPKR" },
                Gtosplus_ops_body = temp
            };
        }

        /// <summary>
        /// Builds the primary-trolley WSCOR. Cancel_c is padded to two digits with ToString("00"),
        /// so a cancel code of 5 is sent as "05" and 12 as "12". Cancel_event_c uses plain
        /// ToString, so 5 stays "5". The cancel reject code goes through JobStatusCode.Format, the
        /// formatter used for WSJOR job codes. Twistlock comes from the landside spreader twistlock
        /// field shared with WSJOR, QCSU and QCOS, so all four report the same state for one
        /// snapshot.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSCOR_PrimaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                 Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSCOR" }, 
                 Gtosplus_ops_body = new WmsMsgBody_Output_WSCOR() 
                 { 
                     Eqpt_m = GlobalSettings.EqptName,
                     Eqpt_id = GlobalSettings.EqptId,
                     Job_instruction_id = status.STR_PT_WSCOR_job_instruction_id, 
                     Trolley_type_c ="P",
                     Cancel_c = status.PT_WSCOR_cancel_c.ToString("00"),
                     Cancel_reject_c = JobStatusCode.Format(status.PT_WSCOR_cancel_reject_c), 
                     Cancel_event_c = status.PT_WSCOR_cancel_event_c.ToString(),
                     Twistlock_i = BooleanIndicator.Format(status.PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i),
                     Safe_hgt_i = BooleanIndicator.Format(status.PT_WSCOR_safe_hgt_i)
                 } 
            };
        }

        /// <summary>
        /// Secondary-trolley copy of WSCOR. It reads the ST_WSCOR_ cancel fields, safe-height flag
        /// and ST_ twistlock, and sets Trolley_type_c to "S". The same two-digit padding applies to
        /// Cancel_c: 7 is sent as "07".
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSCOR_SecondaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSCOR" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_WSCOR() 
                  { 
                     Eqpt_m = GlobalSettings.EqptName,
                     Eqpt_id = GlobalSettings.EqptId,
                     Job_instruction_id = status.STR_ST_WSCOR_job_instruction_id, 
                     Trolley_type_c = "S",
                     Cancel_c = status.ST_WSCOR_cancel_c.ToString("00"),
                     Cancel_reject_c = JobStatusCode.Format(status.ST_WSCOR_cancel_reject_c),
                     Cancel_event_c = status.ST_WSCOR_cancel_event_c.ToString(),
                     Twistlock_i = BooleanIndicator.Format(status.ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i),
                     Safe_hgt_i = BooleanIndicator.Format(status.ST_WSCOR_safe_hgt_i)
                  } 
            };
        }

        /// <summary>
        /// Builds an LPSU with only the identity fields. It reads no status, so it can be built
        /// before any snapshot has arrived, and it sets no Trolley_type_c.
        /// </summary>
        public static WmsMsg CreateWmsMessage_LPSU()
        {
            return new WmsMsg(){Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "LPSU" }, 
                                Gtosplus_ops_body = new WmsMsgBody_Output_LPSU() 
                                { 
                                     Eqpt_m = GlobalSettings.EqptName,
                                     Eqpt_id = GlobalSettings.EqptId
                                } 
            };
        }

        /// <summary>
        /// Builds the primary-trolley QCSU from the operating mode and landside twistlock. Ops_mode
        /// uses Def_ops_mode.Format on PT_QCOS_QCSU_ops_mode, the same formatter and field the QCOS
        /// builder uses, so QCSU and QCOS agree on the mode for one snapshot.
        /// </summary>
        public static WmsMsg CreateWmsMessage_QCSU_PrimaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "QCSU" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_QCSU() 
                  { 
                     Eqpt_m = GlobalSettings.EqptName, 
                     Eqpt_id = GlobalSettings.EqptId, 
                     Trolley_type_c = "P",
                     Ops_mode = Def_ops_mode.Format(status.PT_QCOS_QCSU_ops_mode), 
                     Twistlock_i = BooleanIndicator.Format(status.PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i)
                  } 
            };
        }

        /// <summary>
        /// Secondary-trolley copy of QCSU. It reads ST_QCOS_QCSU_ops_mode and the ST_ twistlock,
        /// and sets Trolley_type_c to "S".
        /// </summary>
        public static WmsMsg CreateWmsMessage_QCSU_SecondaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "QCSU" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_QCSU() 
                  { 
                     Eqpt_m = GlobalSettings.EqptName, 
                     Eqpt_id = GlobalSettings.EqptId, 
                     Trolley_type_c = "S",
                     Ops_mode = Def_ops_mode.Format(status.ST_QCOS_QCSU_ops_mode), 
                     Twistlock_i = BooleanIndicator.Format(status.ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i)
                  } 
            };
        }
        
        /// <summary>
        /// Builds the primary-trolley QCMI. Mi_state_c and Mi_handling_type_c are padded to two
        /// digits, so 3 becomes "03", while Mi_op_c and Mi_category_op_c use plain ToString. The
        /// failure flag and the five failure codes come from the fields QCOS also reports, so both
        /// messages show the same faults for one snapshot. The body field here is
        /// Curr_spreader_size, while WSJOR names it Curr_spreader_sz; both take FeetInLength.Format
        /// of the same reading. A null console id becomes an empty string.
        /// </summary>
        public static WmsMsg CreateWmsMessage_QCMI_PrimaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "QCMI" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_QCMI() 
                  { 
                     Eqpt_m = GlobalSettings.EqptName, 
                     Eqpt_id = GlobalSettings.EqptId, 
                     Job_instruction_id = status.STR_PT_QCMI_job_instruction_id,
                     Trolley_type_c = "P", 
                     Curr_location_type_c = Def_curr_location_type_c.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                     Curr_location = Def_curr_location.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.PT_WSJOR_QCOS_QCMI_curr_location), 
                     Curr_gantry_position = status.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                     Curr_trolley_position = status.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                     Curr_spreader_height = status.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                     Curr_spreader_size = FeetInLength.Format(status.PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size), 
                     Mi_type_c = Def_mi_type_c.Format(status.PT_QCMI_mi_type_c), 
                     Mi_console = Def_mi_console_type_c.Format(status.PT_QCMI_mi_console), 
                     Console_id = status.PT_QCMI_console_id == null? "" : status.PT_QCMI_console_id, 
                     Mi_state_c = status.PT_QCMI_mi_state_c.ToString("00"), 
                     Failure_st_i = BooleanIndicator.Format(status.PT_QCOS_QCMI_failure_status),
                     Failure_1_c = status.PT_QCOS_QCMI_failure_1.ToString(),
                     Failure_2_c = status.PT_QCOS_QCMI_failure_2.ToString(),
                     Failure_3_c = status.PT_QCOS_QCMI_failure_3.ToString(),
                     Failure_4_c = status.PT_QCOS_QCMI_failure_4.ToString(),
                     Failure_5_c = status.PT_QCOS_QCMI_failure_5.ToString(),
                     Mi_op_c = status.PT_QCMI_mi_op_c.ToString(),
                     Mi_category_op_c = status.PT_QCMI_mi_category_op_c.ToString(),
                     Mi_handling_type_c = status.PT_QCMI_mi_handling_type_c.ToString("00")
                  } 
            };
        }

        /// <summary>
        /// Secondary-trolley copy of QCMI. It reads the ST_QCMI_ fields and the ST_ shared
        /// location, position, spreader and failure fields, and sets Trolley_type_c to "S". The
        /// two-digit padding and the null-to-empty console id rule are unchanged.
        /// </summary>
        public static WmsMsg CreateWmsMessage_QCMI_SecondaryTrolley(AccsMsg_Input_QCMS status)
        {
            return new WmsMsg(){
                  Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "QCMI" }, 
                  Gtosplus_ops_body = new WmsMsgBody_Output_QCMI() 
                  { 
                      Eqpt_m = GlobalSettings.EqptName, 
                      Eqpt_id = GlobalSettings.EqptId,
                      Job_instruction_id = status.STR_ST_QCMI_job_instruction_id,
                      Trolley_type_c = "S", 
                      Curr_location_type_c = Def_curr_location_type_c.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c), 
                      Curr_location = Def_curr_location.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.ST_WSJOR_QCOS_QCMI_curr_location), 
                      Curr_gantry_position = status.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                      Curr_trolley_position = status.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),
                      Curr_spreader_height = status.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(),
                      Curr_spreader_size = FeetInLength.Format(status.ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size), 
                      Mi_type_c = Def_mi_type_c.Format(status.ST_QCMI_mi_type_c), 
                      Mi_console = Def_mi_console_type_c.Format(status.ST_QCMI_mi_console), 
                      Console_id = status.ST_QCMI_console_id == null ? "" : status.ST_QCMI_console_id, 
                      Mi_state_c = status.ST_QCMI_mi_state_c.ToString("00"), 
                      Failure_st_i = BooleanIndicator.Format(status.ST_QCOS_QCMI_failure_status),
                      Failure_1_c = status.ST_QCOS_QCMI_failure_1.ToString(),
                      Failure_2_c = status.ST_QCOS_QCMI_failure_2.ToString(),
                      Failure_3_c = status.ST_QCOS_QCMI_failure_3.ToString(),
                      Failure_4_c = status.ST_QCOS_QCMI_failure_4.ToString(),
                      Failure_5_c = status.ST_QCOS_QCMI_failure_5.ToString(),
                      Mi_op_c = status.ST_QCMI_mi_op_c.ToString(),
                      Mi_category_op_c = status.ST_QCMI_mi_category_op_c.ToString(),
                      Mi_handling_type_c = status.ST_QCMI_mi_handling_type_c.ToString("00")
                  } 
            };
        }

        /// <summary>
        /// Builds QCIS from the crane-level QCIS_ fields, which have no primary/secondary split, so
        /// Trolley_type_c is always "P". The bay list holds up to two bays, with a reading of 0
        /// meaning no bay. Readings 0 and 0 give an empty list, 14 and 0 give one entry formatted
        /// from 14, and 14 and 16 give two entries in that order.
        /// </summary>
        public static WmsMsg CreateWmsMessage_QCIS(AccsMsg_Input_QCMS status)
        {
            // The list is created up front and assigned even when nothing is added. Bay_info is
            // therefore never null, only possibly empty.
            List<BayNumber> bayNumberList = new List<BayNumber>();
            // A zero reading is skipped, so only non-zero bays ever reach
            // VesselLocations.FormatBayNumber.
            if (status.QCIS_curr_bay_1 != 0)
            {
                bayNumberList.Add(new BayNumber() { Bay_n = VesselLocations.FormatBayNumber(status.QCIS_curr_bay_1) });
            }
            // The second bay is tested independently of the first. A zero first bay with a
            // non-zero second still yields a one-element list holding the second bay.
            if (status.QCIS_curr_bay_2 != 0)
            {
                bayNumberList.Add(new BayNumber() { Bay_n = VesselLocations.FormatBayNumber(status.QCIS_curr_bay_2) });
            }
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "QCIS" },
                Gtosplus_ops_body = new WmsMsgBody_Output_QCIS()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Trolley_type_c = "P",
                    Curr_gantry_position = status.QCIS_curr_gantry_position.ToString(),
                    Bay_sz_c = status.QCIS_bay_sz_c.ToString(),
                    Bay_info = bayNumberList,
                }
            };
        }

        /// <summary>
        /// Builds a QCIM from caller-supplied values. The trolley type is stored as given, with no
        /// check against "P" or "S". The message text passes through InvalidMessageContents.Format
        /// before it lands in Msg_x.
        /// </summary>
        public static WmsMsg CreateWmsMessage_QCIM(string strTrolleyType, string strMessage)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "QCIM" },
                Gtosplus_ops_body = new WmsMsgBody_Output_QCIM()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Trolley_type_c = strTrolleyType,
                    Msg_x = InvalidMessageContents.Format(strMessage)
                }
            };
        }

        /// <summary>
        /// Builds a WSUPR for one trolley. Both the trolley type and the update status code are
        /// inserted unchanged, so the caller decides their exact strings. No status snapshot is
        /// read.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSUPR(string strTrolleyType, string strUpdateCode)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSUPR" },
                Gtosplus_ops_body = new WmsMsgBody_Output_WSUPR()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Trolley_type_c = strTrolleyType,
                    Update_param_st_c = strUpdateCode
                }
            };
        }

        /// <summary>
        /// Builds a QCHB with the identity fields and the caller's trolley type only. It reads no
        /// status and can be built at any time.
        /// </summary>
        public static WmsMsg CreateWmsMessage_QCHB(string strTrolleyType)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "QCHB" },
                Gtosplus_ops_body = new WmsMsgBody_Output_QCHB()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Trolley_type_c = strTrolleyType
                }
            };
        }

        /// <summary>
        /// Platform-level counterpart of QCHB with identity fields only and no trolley type.
        /// </summary>
        public static WmsMsg CreateWmsMessage_LPHB()
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "LPHB" },
                Gtosplus_ops_body = new WmsMsgBody_Output_LPHB()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId
                }
            };
        }

        /// <summary>
        /// Like WSUPR but without a trolley type. strResult is stored unchanged in
        /// Update_param_st_c.
        /// </summary>
        public static WmsMsg CreateWmsMessage_WSUPPR(string strResult)
        {            
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "WSUPPR" },
                Gtosplus_ops_body = new WmsMsgBody_Output_WSUPPR()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Update_param_st_c = strResult
                }
            };
        }

        /// <summary>
        /// Builds the full primary-trolley QCOS from the PT_QCOS_ fields and the location, position
        /// and spreader fields shared with WSJOR, WSPKR and QCMI. nTriggerCode is cast to int and
        /// padded to five digits, so a trigger value of 12 is sent as "00012". Landside_spr holds
        /// the spreader readings, with its id formatted by Def_spreader_id.Format given the trolley
        /// letter "P". Seaside_spr is a new empty Spreader whose fields keep their defaults.
        /// </summary>
        public static WmsMsg CreateWmsMessage_QCOS_PrimaryTrolley(AccsMsg_Input_QCMS status, OperationStatusTriggerCode nTriggerCode)
        {
            // Degrade_st_c is the base-2 form of PT_QCOS_degrade_st_c, left-padded with '0' to 64
            // characters: a value of 5 gives 61 zeros followed by "101". Wind speed and rain
            // intensity are treated as tenths. A reading of 123 becomes 123 / 10.0f = 12.3 and is
            // printed with one decimal as "12.3", using the current culture's decimal separator.
            // Port states share ConsolePortState.Format_QCOS_WSLRR with WSLRR.
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "QCOS" },
                Gtosplus_ops_body = new WmsMsgBody_Output_QCOS()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Trolley_type_c = "P",
                    Curr_location_type_c = Def_curr_location_type_c.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c),
                    Curr_location = Def_curr_location.Format(status.PT_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.PT_WSJOR_QCOS_QCMI_curr_location),
                    Curr_gantry_position = status.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                    Curr_trolley_position = status.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),                                                          
                    Curr_lift_type_c = Def_curr_lift_type_c.Format(status.PT_QCOS_WSJOR_curr_lift_type_c),                    
                    Ops_mode = Def_ops_mode.Format(status.PT_QCOS_QCSU_ops_mode),
                    Curr_bay = VesselLocations.FormatBayNumber(status.PT_QCOS_curr_bay),
                    Curr_mode = Def_curr_mode.Format(status.PT_QCOS_curr_mode),                    
                    Curr_auto_active_mode = Def_curr_auto_active_mode.Format(status.PT_QCOS_curr_auto_active_mode),                    
                    Curr_manual_active_mode = Def_curr_manual_active_mode.Format(status.PT_QCOS_curr_manual_active_mode),                    
                    Pickup_safe_hgt_i = BooleanIndicator.Format(status.PT_QCOS_pickup_safe_hgt_i),
                    Setdown_safe_hgt_i = BooleanIndicator.Format(status.PT_QCOS_setdown_safe_hgt_i),                    
                    Landside_spr = new Spreader() { 
                        Spreader_id = Def_spreader_id.Format("P", status.PT_QCOS_landside_spr_spreader_id), 
                        Spreader_height = status.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(), 
                        Spreader_size = FeetInLength.Format(status.PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size),
                        Twistlock_i = BooleanIndicator.Format(status.PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i),
                        Spr_land_i = BooleanIndicator.Format(status.PT_QCOS_landside_spr_spr_land),
                        Spr_holding_cntr_i = BooleanIndicator.Format(status.PT_QCOS_landside_spr_spr_holding_cntr),
                        Hoist_weight = status.PT_QCOS_landside_spr_hoist_weight.ToString(),
                        T20_activated_i = BooleanIndicator.Format(status.PT_QCOS_landside_spr_T20_activated),
                        CFAS_activated_i = BooleanIndicator.Format(status.PT_QCOS_landside_spr_CFAS_activated),
                        Ss_r_flipper_st_c = Def_flipper_st_c.Format(status.PT_QCOS_ss_r_flipper_st_c),
                        Ss_l_flipper_st_c = Def_flipper_st_c.Format(status.PT_QCOS_ss_l_flipper_st_c), 
                        Ls_r_flipper_st_c = Def_flipper_st_c.Format(status.PT_QCOS_ls_r_flipper_st_c), 
                        Ls_l_flipper_st_c = Def_flipper_st_c.Format(status.PT_QCOS_ls_l_flipper_st_c)
                    },
                    Seaside_spr = new Spreader(),                    
                    Ops_status_c = ((int)nTriggerCode).ToString("00000"),
                    Failure_st_i = BooleanIndicator.Format(status.PT_QCOS_QCMI_failure_status),
                    Failure_1_c = status.PT_QCOS_QCMI_failure_1.ToString(),
                    Failure_2_c = status.PT_QCOS_QCMI_failure_2.ToString(),
                    Failure_3_c = status.PT_QCOS_QCMI_failure_3.ToString(),
                    Failure_4_c = status.PT_QCOS_QCMI_failure_4.ToString(),
                    Failure_5_c = status.PT_QCOS_QCMI_failure_5.ToString(),
                    Job_instruction_id = status.STR_PT_QCOS_job_instruction_id,
                    Landing_pad_id_for_cone_replenishment = Def_landing_pad_id.Format(status.PT_QCOS_landing_pad_id_for_cone_replenishment),
                    Ship_profile_scanning_status = Def_ship_profile_scanning_status.Format(status.PT_QCOS_ship_profile_scanning_status),
                    Marking_calibration_status = Def_marking_calibration_status.Format(status.PT_QCOS_marking_calibration_status),
                    Agv_chassis_autoland_status = BooleanIndicator.Format(status.PT_QCOS_agv_chassis_autoland_status),
                    Mi_status = SwitchIndicator.Format(status.PT_QCOS_mi_status),
                    Maintenance_override = SwitchIndicator.Format(status.PT_QCOS_maintenance_override),
                    Crane_i = SwitchIndicator.Format(status.PT_QCOS_crane_i),
                    Manual_contl_mode = Def_manual_contl_mode.Format(status.PT_QCOS_manual_contrl_mode),
                    Mi_console_type_c = Def_mi_console_type_c.Format(status.PT_QCOS_mi_console_type_c),
                    Control_port_st_c = ConsolePortState.Format_QCOS_WSLRR(status.PT_QCOS_control_port_st_c),
                    View_port_st_c = ConsolePortState.Format_QCOS_WSLRR(status.PT_QCOS_view_port_st_c),
                    Degrade_st_c = Convert.ToString(status.PT_QCOS_degrade_st_c, 2).PadLeft(64, '0'),
                    Bypass_twistlock_i = BooleanIndicator.Format(status.PT_QCOS_bypass_twistlock_i),
                    Trolley_auto_stop_c = Def_trolley_auto_stop_c.Format(status.PT_QCOS_trolley_auto_stop_c),
                    Ht_safe_travel_status = BooleanIndicator.Format(status.PT_QCOS_agv_safe_travel_status),
                    Wind_speed = (status.PT_QCOS_wind_speed / 10.0f).ToString("F1"),
                    Rain_intensity = (status.PT_QCOS_rain_intensity / 10.0f).ToString("F1"),
                }
            };
        }

        /// <summary>
        /// Secondary-trolley copy of QCOS. It reads the ST_QCOS_ fields, formats the spreader id
        /// with "S" and sets Trolley_type_c to "S". The derived conversions are identical: trigger
        /// code 7 becomes "00007", a rain reading of 5 becomes "0.5", and the degrade bits are
        /// padded to 64 characters. Seaside_spr is again an empty Spreader.
        /// </summary>
        public static WmsMsg CreateWmsMessage_QCOS_SecondaryTrolley(AccsMsg_Input_QCMS status, OperationStatusTriggerCode nTriggerCode)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "QCOS" },
                Gtosplus_ops_body = new WmsMsgBody_Output_QCOS()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Trolley_type_c = "S",                    
                    Curr_location_type_c = Def_curr_location_type_c.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c),
                    Curr_location = Def_curr_location.Format(status.ST_WSJOR_WSPKR_WSPLR_QCOS_QCMI_curr_location_type_c, status.ST_WSJOR_QCOS_QCMI_curr_location),
                    Curr_gantry_position = status.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position.ToString(),
                    Curr_trolley_position = status.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position.ToString(),                                                            
                    Curr_lift_type_c = Def_curr_lift_type_c.Format(status.ST_QCOS_WSJOR_curr_lift_type_c),                    
                    Ops_mode = Def_ops_mode.Format(status.ST_QCOS_QCSU_ops_mode),
                    Curr_bay = VesselLocations.FormatBayNumber(status.ST_QCOS_curr_bay),
                    Curr_mode = Def_curr_mode.Format(status.ST_QCOS_curr_mode),                    
                    Curr_auto_active_mode = Def_curr_auto_active_mode.Format(status.ST_QCOS_curr_auto_active_mode),                    
                    Curr_manual_active_mode = Def_curr_manual_active_mode.Format(status.ST_QCOS_curr_manual_active_mode),                    
                    Pickup_safe_hgt_i = BooleanIndicator.Format(status.ST_QCOS_pickup_safe_hgt_i),
                    Setdown_safe_hgt_i = BooleanIndicator.Format(status.ST_QCOS_setdown_safe_hgt_i),                    
                    Landside_spr = new Spreader() { Spreader_id = Def_spreader_id.Format("S", status.ST_QCOS_landside_spr_spreader_id), Spreader_height = status.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt.ToString(), 
                                                    Spreader_size = FeetInLength.Format(status.ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size), Twistlock_i = BooleanIndicator.Format(status.ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i),
                                                    Spr_land_i = BooleanIndicator.Format(status.ST_QCOS_landside_spr_spr_land),
                                                    Spr_holding_cntr_i = BooleanIndicator.Format(status.ST_QCOS_landside_spr_spr_holding_cntr),
                                                    Hoist_weight = status.ST_QCOS_landside_spr_hoist_weight.ToString(),
                                                    T20_activated_i = BooleanIndicator.Format(status.ST_QCOS_landside_spr_T20_activated),
                                                    CFAS_activated_i = BooleanIndicator.Format(status.ST_QCOS_landside_spr_CFAS_activated),
                                                    Ss_r_flipper_st_c = Def_flipper_st_c.Format(status.ST_QCOS_ss_r_flipper_st_c), 
                                                    Ss_l_flipper_st_c = Def_flipper_st_c.Format(status.ST_QCOS_ss_l_flipper_st_c), 
                                                    Ls_r_flipper_st_c = Def_flipper_st_c.Format(status.ST_QCOS_ls_r_flipper_st_c), 
                                                    Ls_l_flipper_st_c = Def_flipper_st_c.Format(status.ST_QCOS_ls_l_flipper_st_c) },
                    Seaside_spr = new Spreader(),                    
                    Ops_status_c = ((int)nTriggerCode).ToString("00000"),
                    Failure_st_i = BooleanIndicator.Format(status.ST_QCOS_QCMI_failure_status),
                    Failure_1_c = status.ST_QCOS_QCMI_failure_1.ToString(),
                    Failure_2_c = status.ST_QCOS_QCMI_failure_2.ToString(),
                    Failure_3_c = status.ST_QCOS_QCMI_failure_3.ToString(),
                    Failure_4_c = status.ST_QCOS_QCMI_failure_4.ToString(),
                    Failure_5_c = status.ST_QCOS_QCMI_failure_5.ToString(),
                    Job_instruction_id = status.STR_ST_QCOS_job_instruction_id,
                    Landing_pad_id_for_cone_replenishment = Def_landing_pad_id.Format(status.ST_QCOS_landing_pad_id_for_cone_replenishment),
                    Ship_profile_scanning_status = Def_ship_profile_scanning_status.Format(status.ST_QCOS_ship_profile_scanning_status),
                    Marking_calibration_status = Def_marking_calibration_status.Format(status.ST_QCOS_marking_calibration_status),
                    Agv_chassis_autoland_status = BooleanIndicator.Format(status.ST_QCOS_agv_chassis_autoland_status),
                    Mi_status = SwitchIndicator.Format(status.ST_QCOS_mi_status),
                    Maintenance_override = SwitchIndicator.Format(status.ST_QCOS_maintenance_override),
                    Crane_i = SwitchIndicator.Format(status.ST_QCOS_crane_i),
                    Manual_contl_mode = Def_manual_contl_mode.Format(status.ST_QCOS_manual_contrl_mode),
                    Mi_console_type_c = Def_mi_console_type_c.Format(status.ST_QCOS_mi_console_type_c),
                    Control_port_st_c = ConsolePortState.Format_QCOS_WSLRR(status.ST_QCOS_control_port_st_c),
                    View_port_st_c = ConsolePortState.Format_QCOS_WSLRR(status.ST_QCOS_view_port_st_c),
                    Degrade_st_c = Convert.ToString(status.ST_QCOS_degrade_st_c, 2).PadLeft(64, '0'),
                    Bypass_twistlock_i = BooleanIndicator.Format(status.ST_QCOS_bypass_twistlock_i),
                    Trolley_auto_stop_c = Def_trolley_auto_stop_c.Format(status.ST_QCOS_trolley_auto_stop_c),
                    Ht_safe_travel_status = BooleanIndicator.Format(status.ST_QCOS_agv_safe_travel_status),
                    Wind_speed = (status.ST_QCOS_wind_speed / 10.0f).ToString("F1"),
                    Rain_intensity = (status.ST_QCOS_rain_intensity / 10.0f).ToString("F1"),
                }
            };
        }

        /// <summary>
        /// Builds LPOS from the LPOS_ readings in status and the per-pad check states in cnrs; both
        /// must be non-null. Landing_pad_info always holds exactly two entries, pad "1" filled from
        /// the ss fields first and pad "2" from the ls fields second. This holds whatever
        /// Num_of_landing_pad says, because that value is sent separately from its own reading.
        /// Coning_mode_sel_src_c is padded to two digits, so 1 becomes "01".
        /// </summary>
        public static WmsMsg CreateWmsMessage_LPOS(AccsMsg_Input_QCMS status,CnrsStatus cnrs)
        {
            // Door direction and door open check states both use Def_cnrs_check_status.Format, the
            // same formatter as Cnrs_check_status. The recording status has its own
            // Def_cdrs_recording_status formatter, and coning and deconing share
            // Def_coning_status.
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "LPOS" },
                Gtosplus_ops_body = new WmsMsgBody_Output_LPOS()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Coning_mode_sel_src_c = status.LPOS_coning_mode_sel_src_c.ToString("00"), 
                    Authentication_mode_selected_c = Def_authentication_mode_selected_c.Format(status.LPOS_authentication_mode_selected_c), 
                    Man_in_shelter_seaside_i = BooleanIndicator.Format(status.LPOS_man_in_shelter_seaside_i), 
                    Man_in_shelter_center_i = BooleanIndicator.Format(status.LPOS_man_in_shelter_center_i), 
                    Man_in_shelter_landside_i = BooleanIndicator.Format(status.LPOS_man_in_shelter_landside_i), 
                    Num_of_landing_pad = status.LPOS_num_of_landing_pad.ToString(), 
                    Landing_pad_info = new List<LandingPadInfo>{ 
                        new LandingPadInfo(){ 
                            // Pad "1" is filled entirely from ss fields of both status and cnrs.
                            // The seaside LPUSS and LPUCCS builders use the same id with the same
                            // ss suspend and height fields, so a pad keeps one id across messages.
                            // The container code reported here is the raw value the LPUSS helpers
                            // branch on.
                            Landing_pad_id = "1", 
                            Pad_detected_i = BooleanIndicator.Format(status.LPOS_landing_pad_info_ss_pad_detected_i), 
                            Cntr_on_landing_pad_c = Def_cntr_on_landing_pad_c.Format(status.LPOS_landing_pad_info_ss_cntr_on_landing_pad_c), 
                            Suspend_i =BooleanIndicator.Format(status. LPOS_LPUSS_landing_pad_info_ss_suspend_i), 
                            Motion_stop_i = BooleanIndicator.Format(status.LPOS_landing_pad_info_ss_motion_stop_i), 
                            Cntr_height = status.LPOS_LPUCCS_landing_pad_info_ss_cntr_height.ToString(),
                            Cnrs_check_status = Def_cnrs_check_status.Format(cnrs.Cnrs_check_status_ss),
                            Cdrs_recording_status = Def_cdrs_recording_status.Format(cnrs.Cdrs_recording_status_ss),
                            Door_direction_check_status = Def_cnrs_check_status.Format(cnrs.Door_direction_check_status_ss),
                            Door_open_check_status = Def_cnrs_check_status.Format(cnrs.Door_open_check_status_ss),
                            Deconing_status = Def_coning_status.Format(status.LPOS_LPUCCS_landing_pad_info_ss_deconing_status), 
                            Coning_status = Def_coning_status.Format(status.LPOS_LPUCCS_landing_pad_info_ss_coning_status)
                        },
                        new LandingPadInfo(){
                            Landing_pad_id = "2", 
                            Pad_detected_i = BooleanIndicator.Format(status.LPOS_landing_pad_info_ls_pad_detected_i), 
                            Cntr_on_landing_pad_c = Def_cntr_on_landing_pad_c.Format(status.LPOS_landing_pad_info_ls_cntr_on_landing_pad_c),
                            Suspend_i = BooleanIndicator.Format(status. LPOS_LPUSS_landing_pad_info_ls_suspend_i), 
                            Motion_stop_i = BooleanIndicator.Format(status.LPOS_landing_pad_info_ls_motion_stop_i), 
                            Cntr_height = status.LPOS_LPUCCS_landing_pad_info_ls_cntr_height.ToString(),
                            Cnrs_check_status = Def_cnrs_check_status.Format(cnrs.Cnrs_check_status_ls),
                            Cdrs_recording_status = Def_cdrs_recording_status.Format(cnrs.Cdrs_recording_status_ls),
                            Door_direction_check_status = Def_cnrs_check_status.Format(cnrs.Door_direction_check_status_ls),
                            Door_open_check_status = Def_cnrs_check_status.Format(cnrs.Door_open_check_status_ls),
                            Deconing_status = Def_coning_status.Format(status.LPOS_LPUCCS_landing_pad_info_ls_deconing_status),
                            Coning_status= Def_coning_status.Format(status.LPOS_LPUCCS_landing_pad_info_ls_coning_status) 
                        }
                    },
                }
            };
        }

        /// <summary>
        /// Builds LPUSS for pad "2" from the landside suspend flag. The container list comes from
        /// CreatePlatformContainerInfo_ls, which returns null when the landside container code is
        /// outside 2 to 5, so Cntr_info may be null in the returned message. cnrs is only read
        /// inside that helper.
        /// </summary>
        public static WmsMsg CreateWmsMessage_LPUSS_ls(AccsMsg_Input_QCMS status,CnrsStatus cnrs)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "LPUSS" },
                Gtosplus_ops_body = new WmsMsgBody_Output_LPUSS()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Landing_pad_id = "2", 
                    Suspend_i = BooleanIndicator.Format(status.LPOS_LPUSS_landing_pad_info_ls_suspend_i),
                    Cntr_info = CreatePlatformContainerInfo_ls(status,cnrs), 
                }
            };
        }

        /// <summary>
        /// Builds LPUSS for pad "1" from the seaside suspend flag and
        /// CreatePlatformContainerInfo_ss. As on the landside, Cntr_info is null when the seaside
        /// container code is outside 2 to 5.
        /// </summary>
        public static WmsMsg CreateWmsMessage_LPUSS_ss(AccsMsg_Input_QCMS status,CnrsStatus cnrs)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "LPUSS" },
                Gtosplus_ops_body = new WmsMsgBody_Output_LPUSS()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Landing_pad_id = "1", 
                    Suspend_i = BooleanIndicator.Format(status.LPOS_LPUSS_landing_pad_info_ss_suspend_i),
                    Cntr_info = CreatePlatformContainerInfo_ss(status,cnrs),
                }
            };
        }

        /// <summary>
        /// Maps the landside pad container code to container entries. Code 2 gives one 20-foot at
        /// position "3", code 3 gives two 20-foot at "1" and "2", code 4 gives one 40-foot at "3",
        /// and code 5 gives one 45-foot at "3". Any other code, such as 0, 1 or 6, returns null
        /// rather than an empty list. Only code 3 reads the right-hand folder path; the
        /// single-container cases all use the left one.
        /// </summary>
        static List<PlatformContainerInfo2> CreatePlatformContainerInfo_ls(AccsMsg_Input_QCMS status,CnrsStatus cnrs)
        {
            // cnrs is dereferenced only inside the branches for codes 2 to 5. With any other code,
            // a null cnrs is never touched and the method simply returns null.
            if (status.LPOS_landing_pad_info_ls_cntr_on_landing_pad_c == 2)
            {
                return new List<PlatformContainerInfo2>(){
                            new PlatformContainerInfo2
                            { 
                                // Position and size are fixed strings. Only the folder path
                                // varies, falling back to DefaultFolder when
                                // Cdrs_folder_path_ls_left is null or empty.
                                Cntr_position_on_pad_c = "3", Cntr_size_q = "20",
                                Cdrs_folder_path_x =string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ls_left) ? DefaultFolder : cnrs.Cdrs_folder_path_ls_left
                            }     
                        };
            }
            else if (status.LPOS_landing_pad_info_ls_cntr_on_landing_pad_c == 3)
            {
                // Two entries, left then right. With Cdrs_folder_path_ls_left "x" and an empty
                // right path, the entries are position "1", size "20", path "x" and position "2",
                // size "20", path DefaultFolder.
                return new List<PlatformContainerInfo2>(){
                            new PlatformContainerInfo2
                            { 
                                Cntr_position_on_pad_c = "1", Cntr_size_q = "20",
                                Cdrs_folder_path_x = string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ls_left) ? DefaultFolder : cnrs.Cdrs_folder_path_ls_left
                            },
                            new PlatformContainerInfo2
                            { 
                                Cntr_position_on_pad_c = "2", Cntr_size_q = "20",
                                Cdrs_folder_path_x = string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ls_right) ? DefaultFolder : cnrs.Cdrs_folder_path_ls_right
                            }     
                        };
            }
            else if (status.LPOS_landing_pad_info_ls_cntr_on_landing_pad_c == 4)
            {
                // Code 4 differs from code 2 only in the size string "40"; it uses the same
                // position and left folder.
                return new List<PlatformContainerInfo2>(){
                            new PlatformContainerInfo2
                            { 
                                Cntr_position_on_pad_c = "3", Cntr_size_q = "40",
                                Cdrs_folder_path_x = string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ls_left) ? DefaultFolder : cnrs.Cdrs_folder_path_ls_left
                            }     
                        };
            }
            else if (status.LPOS_landing_pad_info_ls_cntr_on_landing_pad_c == 5)
            {
                // Code 5 differs from code 2 only in the size string "45".
                return new List<PlatformContainerInfo2>(){
                            new PlatformContainerInfo2
                            { 
                                Cntr_position_on_pad_c = "3", Cntr_size_q = "45",
                                Cdrs_folder_path_x = string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ls_left) ? DefaultFolder : cnrs.Cdrs_folder_path_ls_left
                            }     
                        };
            }
            // Reached for every code outside 2 to 5. LPUSS passes the null straight into
            // Cntr_info.
            return null;          
                
        }

        /// <summary>
        /// Seaside twin of the landside helper, with an identical code mapping. It branches on
        /// LPOS_landing_pad_info_ss_cntr_on_landing_pad_c and reads the ss folder paths. A change
        /// to one mapping has to be copied to the other.
        /// </summary>
        static List<PlatformContainerInfo2> CreatePlatformContainerInfo_ss(AccsMsg_Input_QCMS status,CnrsStatus cnrs)
        {
            // Code 2 gives one 20-foot entry at position "3" using the seaside left folder, or
            // DefaultFolder when that path is null or empty.
            if (status.LPOS_landing_pad_info_ss_cntr_on_landing_pad_c == 2)
            {
                return new List<PlatformContainerInfo2>(){
                        new PlatformContainerInfo2
                        { 
                            Cntr_position_on_pad_c = "3", Cntr_size_q = "20",
                            Cdrs_folder_path_x = string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ss_left) ? DefaultFolder : cnrs.Cdrs_folder_path_ss_left
                        }     
                    };
            }
            else if (status.LPOS_landing_pad_info_ss_cntr_on_landing_pad_c == 3)
            {
                // Code 3 gives two 20-foot entries, "1" with the ss left path and "2" with the ss
                // right path. Each falls back to DefaultFolder on its own.
                return new List<PlatformContainerInfo2>(){
                           new PlatformContainerInfo2
                            { 
                                Cntr_position_on_pad_c = "1", Cntr_size_q = "20",
                                Cdrs_folder_path_x = string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ss_left) ? DefaultFolder : cnrs.Cdrs_folder_path_ss_left
                            },
                            new PlatformContainerInfo2
                            { 
                                Cntr_position_on_pad_c = "2", Cntr_size_q = "20",
                                Cdrs_folder_path_x = string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ss_right) ? DefaultFolder : cnrs.Cdrs_folder_path_ss_right
                            }      
                        };
            }
            else if (status.LPOS_landing_pad_info_ss_cntr_on_landing_pad_c == 4)
            {
                // Code 4 gives a single 40-foot entry at "3" with the left folder.
                return new List<PlatformContainerInfo2>(){
                            new PlatformContainerInfo2
                            { 
                                Cntr_position_on_pad_c = "3", Cntr_size_q = "40",
                                Cdrs_folder_path_x = string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ss_left) ? DefaultFolder : cnrs.Cdrs_folder_path_ss_left
                            }     
                        };
            }
            else if (status.LPOS_landing_pad_info_ss_cntr_on_landing_pad_c == 5)
            {
                // Code 5 gives a single 45-foot entry at "3" with the left folder.
                return new List<PlatformContainerInfo2>(){
                            new PlatformContainerInfo2
                            { 
                                Cntr_position_on_pad_c = "3", Cntr_size_q = "45",
                                Cdrs_folder_path_x = string.IsNullOrEmpty(cnrs.Cdrs_folder_path_ss_left) ? DefaultFolder : cnrs.Cdrs_folder_path_ss_left
                            }     
                        };
            } 
            // Any other seaside code yields null, which becomes the Cntr_info of the seaside
            // LPUSS.
            return null;  
        }

        /// <summary>
        /// Builds LPUCCS for pad "2". strAactionPerformed is inserted unchanged as
        /// Action_performed_c. The TCDS bypass flag comes from LPUCCS_bypass_TCDS_iLs. Container
        /// height comes from the landside height field that LPOS also reports for pad "2", so both
        /// messages show the same height for one snapshot.
        /// </summary>
        public static WmsMsg CreateWmsMessage_LPUCCS_Landside(AccsMsg_Input_QCMS status,string strAactionPerformed)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "LPUCCS" },
                Gtosplus_ops_body = new WmsMsgBody_Output_LPUCCS()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Landing_pad_id = "2", 
                    Action_performed_c = strAactionPerformed, 
                    Bypass_TCDS_i = BooleanIndicator.Format(status.LPUCCS_bypass_TCDS_iLs), 
                    Cntr_height = status.LPOS_LPUCCS_landing_pad_info_ls_cntr_height.ToString(),
                }
            };
        }

        /// <summary>
        /// Seaside counterpart for pad "1". It reads LPUCCS_bypass_TCDS_iSs and the seaside height
        /// field shared with LPOS. The action code is again passed through unchanged.
        /// </summary>
        public static WmsMsg CreateWmsMessage_LPUCCS_Seaside(AccsMsg_Input_QCMS status,string strAactionPerformed)
        {
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "LPUCCS" },
                Gtosplus_ops_body = new WmsMsgBody_Output_LPUCCS()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Landing_pad_id = "1", 
                    Action_performed_c = strAactionPerformed, 
                    Bypass_TCDS_i = BooleanIndicator.Format(status.LPUCCS_bypass_TCDS_iSs), 
                    Cntr_height = status.LPOS_LPUCCS_landing_pad_info_ss_cntr_height.ToString(), 
                }
            };
        }

        /// <summary>
        /// Builds LPCRR from a PlatformContainer without recognition data. Every entry carries
        /// container number "ABCD 1234567", confidence levels, max cross weight and tare weight of
        /// "0", and empty door, seal, IMO, DG, damage and ISO strings. A ContainerNumber of 2
        /// yields two entries at Left and Right; any other count yields one Center entry.
        /// Num_of_cntr reports ContainerNumber itself, so a count of 3 is sent as "3" alongside a
        /// single entry.
        /// </summary>
        public static WmsMsg CreateWmsMessage_dummy_lpcrr(PlatformContainer container,string dummyFoldePath)
        {
            // Size is decided once and shared by all entries. A count of 2 forces "20"; any other
            // count converts the spreader size with Def_cntr_size_q.FormatFromCNRSRR.
            string size = container.ContainerNumber == 2 ? "20" : Def_cntr_size_q.FormatFromCNRSRR(container.SpreaderSize);
            List<PlatformContainerInfo> container_list = new List<PlatformContainerInfo>() {  
                  new PlatformContainerInfo() 
                  { 
                      // Folder paths are dummyFoldePath joined to the file names by plain
                      // concatenation, so the argument must end with a separator. "dir/" gives
                      // "dir/CNRS.zip", while "dir" gives "dirCNRS.zip". Container height is
                      // ContainerHeight converted with ToString, the same for every entry.
                      Cntr_n = "ABCD 1234567", 
                      Cntr_position_on_pad_c = container.ContainerNumber == 2 ? Def_cntr_position_c.Left : Def_cntr_position_c.Center, 
                      Cntr_size_q = size,
                      Cnrs_confidence_lvl = "0", 
                      Door_direction = "",
                      Door_open_detected_i = "",
                      Dsrs_confidence_lvl = "0", 
                      Seal_presence_i = "",
                      Imo_class_c = "",
                      Dg_label_i = "",
                      Damage_detected_i = "",  
                      Iso_c = "",
                      Max_cross_weight = "0", 
                      Tare_weight = "0",
                      Cntr_height = container.ContainerHeight.ToString(),
                      Cnrs_folder_path = dummyFoldePath + "CNRS.zip", 
                      Cdrs_folder_path = dummyFoldePath + "CDRS.zip", 
                      Dsrs_folder_path = dummyFoldePath + "DSRS.zip",
                  } 
            };
            // The second entry is appended only for a count of exactly 2, so the list order is
            // Left then Right, and both share the height, size and folder paths.
            if(container.ContainerNumber == 2)
            { 
                container_list.Add(
                      new PlatformContainerInfo() 
                      { 
                          Cntr_n = "ABCD 1234567", 
                          Cntr_position_on_pad_c = Def_cntr_position_c.Right, 
                          Cntr_size_q = size,
                          Cnrs_confidence_lvl = "0", 
                          Door_direction = "",
                          Door_open_detected_i = "",
                          Dsrs_confidence_lvl = "0", 
                          Seal_presence_i = "",
                          Imo_class_c = "",
                          Dg_label_i = "",
                          Damage_detected_i = "",  
                          Iso_c = "",
                          Max_cross_weight = "0", 
                          Tare_weight = "0",
                          Cntr_height = container.ContainerHeight.ToString(),
                          Cnrs_folder_path = dummyFoldePath + "CNRS.zip", 
                          Cdrs_folder_path = dummyFoldePath + "CDRS.zip", 
                          Dsrs_folder_path = dummyFoldePath + "DSRS.zip",
                      } 
                );
            }
            
            // Landing_pad_id and Movement_type_c are copied from container as they are. They do
            // not get the Def_landing_pad_id formatting or two-digit padding that
            // CreateWmsMessage_LPCRR applies to recognition input.
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "LPCRR" },
                Gtosplus_ops_body = new WmsMsgBody_Output_LPCRR()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Landing_pad_id = container.Landing_pad_id,
                    Movement_type_c = container.MovementType,
                    Num_of_cntr = container.ContainerNumber.ToString(),
                    Cntr_info_list = container_list
                }
            };
        }

        /// <summary>
        /// Converts a CNRSRR recognition result into LPCRR, using status only for the container
        /// height. A result with Num_of_cntr 0 produces null, so callers must check before sending.
        /// Otherwise the left-hand reading always becomes the first entry, and the right-hand one
        /// is added only when Num_of_cntr exceeds 1. A count of 3 still yields two entries, while
        /// Num_of_cntr is sent as "3".
        /// </summary>
        public static WmsMsg CreateWmsMessage_LPCRR(CnrsMsg_Input_CNRSRR recongize,CnrsStatus status)
        {
            // Only exactly 0 returns early. Any other value, including a negative one, builds at
            // least the left entry.
            if (recongize.Num_of_cntr == 0)
            {
                return null;
            }

            // The pad id is formatted once and used twice: for the height lookup in status and as
            // the body's Landing_pad_id. The height therefore always belongs to the pad the
            // message names.
            string pad_id = Def_landing_pad_id.Format(recongize.Landing_pad_id);
            // One height is looked up per pad and shared by both entries; no height is read from
            // recongize.
            string cntr_height = status.GetCntrHeight(pad_id);
            List<PlatformContainerInfo> container_list = new List<PlatformContainerInfo>();
            // For the left entry, door direction uses Def_cntr_position_c.Format, the same
            // formatter as the position code. Imo and ISO codes and the three folder paths are
            // copied as received, with no DefaultFolder fallback, unlike the LPUSS helpers.
            container_list.Add( 
                  new PlatformContainerInfo() { 
                      Cntr_n = recongize.Cntr_n_left, 
                      Cntr_position_on_pad_c = Def_cntr_position_c.Format(recongize.Cntr_position_on_pad_c_left), 
                      Cntr_size_q = Def_cntr_size_q.FormatFromCNRSRR(recongize.Cntr_size_q_left),
                      Cnrs_confidence_lvl = recongize.Cnrs_confidence_lvl_left.ToString(), 
                      Door_direction = Def_cntr_position_c.Format(recongize.Door_direction_left), 
                      Door_open_detected_i = BooleanIndicator.Format(recongize.Door_open_detected_i_left), 
                      Dsrs_confidence_lvl = recongize.Dsrs_confidence_lvl_left.ToString(), 
                      Seal_presence_i = BooleanIndicator.Format(recongize.Seal_presence_i_left), 
                      Imo_class_c = recongize.Imo_class_c_left, 
                      Dg_label_i = BooleanIndicator.Format(recongize.Dg_label_i_left),
                      Damage_detected_i = BooleanIndicator.Format(recongize.Damage_detected_i_left),
                      Iso_c = recongize.Iso_c_left, 
                      Max_cross_weight = recongize.Max_cross_weight_left.ToString(), 
                      Tare_weight = recongize.Tare_weight_left.ToString(), 
                      Cnrs_folder_path = recongize.Cnrs_folder_path_left, 
                      Dsrs_folder_path = recongize.Dsrs_folder_path_left, 
                      Cdrs_folder_path = recongize.Cdrs_folder_path_left,
                      Cntr_height = cntr_height, 
                  } 
            );
            // Right-hand fields are read only here. For a single container, whatever they hold is
            // ignored.
            if(recongize.Num_of_cntr > 1){
                container_list.Add( 
                    new PlatformContainerInfo() { 
                       Cntr_n = recongize.Cntr_n_right, 
                       Cntr_position_on_pad_c = Def_cntr_position_c.Format(recongize.Cntr_position_on_pad_c_right), 
                       Cntr_size_q = Def_cntr_size_q.FormatFromCNRSRR(recongize.Cntr_size_q_right),
                       Cnrs_confidence_lvl = recongize.Cnrs_confidence_lvl_right.ToString(), 
                       Door_direction = Def_cntr_position_c.Format(recongize.Door_direction_right), 
                       Door_open_detected_i = BooleanIndicator.Format(recongize.Door_open_detected_i_right), 
                       Dsrs_confidence_lvl = recongize.Dsrs_confidence_lvl_right.ToString(), 
                       Seal_presence_i = BooleanIndicator.Format(recongize.Seal_presence_i_right), 
                       Imo_class_c = recongize.Imo_class_c_right, 
                       Dg_label_i = BooleanIndicator.Format(recongize.Dg_label_i_right),
                       Damage_detected_i =BooleanIndicator.Format(recongize.Damage_detected_i_right),
                       Iso_c = recongize.Iso_c_right, 
                       Max_cross_weight = recongize.Max_cross_weight_right.ToString(), 
                       Tare_weight = recongize.Tare_weight_right.ToString(), 
                       Cnrs_folder_path = recongize.Cnrs_folder_path_right, 
                       Dsrs_folder_path = recongize.Dsrs_folder_path_right, 
                       Cdrs_folder_path = recongize.Cdrs_folder_path_right,
                       Cntr_height = cntr_height, 
                   } 
               );
            }
            
            // Movement type is padded to two digits, so 1 becomes "01". Num_of_cntr uses plain
            // ToString.
            return new WmsMsg()
            {
                Gtosplus_ops_header = new WmsMsgHeader() { Source_m = GlobalSettings.EqptName, Trans_id = "LPCRR" },
                Gtosplus_ops_body = new WmsMsgBody_Output_LPCRR()
                {
                    Eqpt_m = GlobalSettings.EqptName,
                    Eqpt_id = GlobalSettings.EqptId,
                    Landing_pad_id = pad_id, 
                    Movement_type_c = recongize.Movement_type_c.ToString("00"), 
                    Num_of_cntr = recongize.Num_of_cntr.ToString(),
                    Cntr_info_list = container_list
                }
            };
        }
   }
}
