namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// The recognition system's operation status for the landside (ls) and waterside (ws) pads,
    /// and whether an open door was seen under the primary (P) or secondary (S) trolley.
    /// </summary>
    public class CnrsMsg_Input_CNRSOS : CnrsMsg
    {
        public byte Cnrs_check_status_ls, Cdrs_recording_status_ls, Door_direction_check_status_ls, Door_open_check_status_ls;
        public byte Cnrs_check_status_ws, Cdrs_recording_status_ws, Door_direction_check_status_ws, Door_open_check_status_ws;
        public byte DoorOpenDetectedP, DoorOpenDetectedS;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Cnrs_check_status_ls); map.Field(ref Cdrs_recording_status_ls);
            map.Field(ref Door_direction_check_status_ls); map.Field(ref Door_open_check_status_ls);
            map.Field(ref Cnrs_check_status_ws); map.Field(ref Cdrs_recording_status_ws);
            map.Field(ref Door_direction_check_status_ws); map.Field(ref Door_open_check_status_ws);
            map.Field(ref DoorOpenDetectedP); map.Field(ref DoorOpenDetectedS);
        }

        /// <summary>
        /// Which sides next changes for: the WMS side (LPOS) carries the eight check statuses,
        /// the ACCS side (QCMS heartbeat) carries them and the two open-door flags.
        /// </summary>
        public void ComputeChangeState(CnrsMsg_Input_CNRSOS next, out bool changedWMS, out bool changedACCS)
        {
            changedWMS = Cnrs_check_status_ls != next.Cnrs_check_status_ls || Cdrs_recording_status_ls != next.Cdrs_recording_status_ls
                || Door_direction_check_status_ls != next.Door_direction_check_status_ls || Door_open_check_status_ls != next.Door_open_check_status_ls
                || Cnrs_check_status_ws != next.Cnrs_check_status_ws || Cdrs_recording_status_ws != next.Cdrs_recording_status_ws
                || Door_direction_check_status_ws != next.Door_direction_check_status_ws || Door_open_check_status_ws != next.Door_open_check_status_ws;
            changedACCS = changedWMS || DoorOpenDetectedP != next.DoorOpenDetectedP || DoorOpenDetectedS != next.DoorOpenDetectedS;
        }
    }

    /// <summary>
    /// The recognition result for one pad: one container (left) or a pair (left and right).
    /// Texts: container number 16 bytes, IMO class 8, ISO code 4, folder paths 128.
    /// </summary>
    public class CnrsMsg_Input_CNRSRR : CnrsMsg
    {
        public byte Landing_pad_id, Movement_type_c, Num_of_cntr;

        public string Cntr_n_left, Imo_class_c_left, Iso_c_left, Cnrs_folder_path_left, Dsrs_folder_path_left, Cdrs_folder_path_left;
        public byte Cntr_position_on_pad_c_left, Cntr_size_q_left, Cnrs_confidence_lvl_left, Door_direction_left,
            Door_open_detected_i_left, Dsrs_confidence_lvl_left, Seal_presence_i_left, Dg_label_i_left, Damage_detected_i_left;
        public int Max_cross_weight_left, Tare_weight_left;

        public string Cntr_n_right, Imo_class_c_right, Iso_c_right, Cnrs_folder_path_right, Dsrs_folder_path_right, Cdrs_folder_path_right;
        public byte Cntr_position_on_pad_c_right, Cntr_size_q_right, Cnrs_confidence_lvl_right, Door_direction_right,
            Door_open_detected_i_right, Dsrs_confidence_lvl_right, Seal_presence_i_right, Dg_label_i_right, Damage_detected_i_right;
        public int Max_cross_weight_right, Tare_weight_right;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Landing_pad_id); map.Field(ref Movement_type_c); map.Field(ref Num_of_cntr);

            map.Field(ref Cntr_n_left, 16); map.Field(ref Cntr_position_on_pad_c_left); map.Field(ref Cntr_size_q_left);
            map.Field(ref Cnrs_confidence_lvl_left); map.Field(ref Door_direction_left); map.Field(ref Door_open_detected_i_left);
            map.Field(ref Dsrs_confidence_lvl_left); map.Field(ref Seal_presence_i_left); map.Field(ref Imo_class_c_left, 8);
            map.Field(ref Dg_label_i_left); map.Field(ref Damage_detected_i_left); map.Field(ref Iso_c_left, 4);
            map.Field(ref Max_cross_weight_left); map.Field(ref Tare_weight_left); map.Field(ref Cnrs_folder_path_left, 128);
            map.Field(ref Dsrs_folder_path_left, 128); map.Field(ref Cdrs_folder_path_left, 128);

            map.Field(ref Cntr_n_right, 16); map.Field(ref Cntr_position_on_pad_c_right); map.Field(ref Cntr_size_q_right);
            map.Field(ref Cnrs_confidence_lvl_right); map.Field(ref Door_direction_right); map.Field(ref Door_open_detected_i_right);
            map.Field(ref Dsrs_confidence_lvl_right); map.Field(ref Seal_presence_i_right); map.Field(ref Imo_class_c_right, 8);
            map.Field(ref Dg_label_i_right); map.Field(ref Damage_detected_i_right); map.Field(ref Iso_c_right, 4);
            map.Field(ref Max_cross_weight_right); map.Field(ref Tare_weight_right); map.Field(ref Cnrs_folder_path_right, 128);
            map.Field(ref Dsrs_folder_path_right, 128); map.Field(ref Cdrs_folder_path_right, 128);
        }
    }

    /// <summary>
    /// The crane status the CIU sends the recognition system: trolleys at the pads, cycle, hoist and
    /// trolley positions (cm) and status words, taken from the QCMS status (AccsMsg_Input_QCMS).
    /// </summary>
    public class CnrsMsg_Output_QCOS : CnrsMsg
    {
        public ushort DegradeStatus;
        public byte AtPad, PrimaryMCycle;
        public short PrimaryHoistPos, PrimaryTrolleyPos, SecondaryHoistPos, SecondaryTrolleyPos;
        public ushort PrimaryStatus1, SecondaryStatus1;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref DegradeStatus); map.Field(ref AtPad); map.Field(ref PrimaryMCycle);
            map.Field(ref PrimaryHoistPos); map.Field(ref PrimaryTrolleyPos); map.Field(ref PrimaryStatus1);
            map.Field(ref SecondaryHoistPos); map.Field(ref SecondaryTrolleyPos); map.Field(ref SecondaryStatus1);
        }
    }
}
