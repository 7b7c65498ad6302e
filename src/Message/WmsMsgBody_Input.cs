using System.ComponentModel.DataAnnotations;

namespace DRAVEVIA.CIU.Message
{
    // The bodies the WMS sends to the crane. Values are text as on the WMS side (codes as
    // two-digit text); CreateAccsMessage reads them into the PLC's numbers. A [Required] field
    // that is missing or empty fails WmsMsg.Validate.

    /// <summary>
    /// Job instruction for a trolley: move the load of the given lift type to the target location.
    /// </summary>
    public class WmsMsgBody_Input_WSJO : WmsMsgBody
    {
        [Required] public string Job_instruction_id { get; set; }
        [Required] public string Job_type_c { get; set; }
        [Required] public string Target_location_type_c { get; set; }
        [Required] public string Target_location { get; set; }
        [Required] public string Lift_type_c { get; set; }
        public string Cntr_size_q { get; set; }
        public string Cntr_weight { get; set; }
        public string Cntr_height { get; set; }

        public override AccsMsg CreateAccsMessage()
        {
            return new AccsMsg_Output_QCMS_WSJO
            {
                Trolley_type_c = Trolley_type_c,
                Job_instruction_id = Job_instruction_id,
                Job_type_c = (byte)Number(nameof(Job_type_c), Job_type_c),
                Target_location_type_c = (byte)Number(nameof(Target_location_type_c), Target_location_type_c),
                Target_location = Target_location,
                Lift_type_c = (byte)Number(nameof(Lift_type_c), Lift_type_c),
                Cntr_size_q = (byte)Number(nameof(Cntr_size_q), Cntr_size_q),
                Cntr_weight = Number(nameof(Cntr_weight), Cntr_weight),
                Cntr_height = Number(nameof(Cntr_height), Cntr_height),
            };
        }
    }

    /// <summary>
    /// Park instruction: move the trolley's crane to a gantry position and wait there.
    /// </summary>
    public class WmsMsgBody_Input_WSPK : WmsMsgBody
    {
        [Required] public string Job_instruction_id { get; set; }
        [Required] public string Target_location_type_c { get; set; }
        [Required] public string Gantry_position { get; set; }
        public string Trolley_position { get; set; }
        public string Spreader_height { get; set; }

        public override AccsMsg CreateAccsMessage()
        {
            return new AccsMsg_Output_QCMS_WSPK
            {
                Trolley_type_c = Trolley_type_c,
                Job_instruction_id = Job_instruction_id,
                Target_location_type_c = (byte)Number(nameof(Target_location_type_c), Target_location_type_c),
                Gantry_position = Number(nameof(Gantry_position), Gantry_position),
                Trolley_position = Number(nameof(Trolley_position), Trolley_position),
                Spreader_height = Number(nameof(Spreader_height), Spreader_height),
            };
        }
    }

    /// <summary>
    /// Switch the trolley's operating mode; the clients take it only while the trolley is idle.
    /// </summary>
    public class WmsMsgBody_Input_WSSM : WmsMsgBody
    {
        [Required] public string Ops_mode { get; set; }

        public override AccsMsg CreateAccsMessage()
        {
            return new AccsMsg_Output_QCMS_WSSM { Trolley_type_c = Trolley_type_c, Ops_mode = (byte)Number(nameof(Ops_mode), Ops_mode) };
        }
    }

    /// <summary>
    /// Link a console to the trolley (or unlink it); the PLC answers with the WSLRR fields.
    /// </summary>
    public class WmsMsgBody_Input_WSLR : WmsMsgBody
    {
        [Required] public string Linkup_type_c { get; set; }
        [Required] public string Console_id { get; set; }
        [Required] public string Requester_id { get; set; }

        public override AccsMsg CreateAccsMessage()
        {
            return new AccsMsg_Output_QCMS_WSLR
            {
                Trolley_type_c = Trolley_type_c,
                Linkup_type_c = (byte)Number(nameof(Linkup_type_c), Linkup_type_c),
                Console_id = Console_id,
                Requester_id = Requester_id,
            };
        }
    }

    /// <summary>
    /// Cancel a job instruction; the PLC answers with the WSCOR fields.
    /// </summary>
    public class WmsMsgBody_Input_WSCO : WmsMsgBody
    {
        [Required] public string Job_instruction_id { get; set; }
        [Required] public string Cancel_c { get; set; }

        public override AccsMsg CreateAccsMessage()
        {
            return new AccsMsg_Output_QCMS_WSCO
            {
                Trolley_type_c = Trolley_type_c,
                Job_instruction_id = Job_instruction_id,
                Cancel_c = (byte)Number(nameof(Cancel_c), Cancel_c),
            };
        }
    }

    /// <summary>
    /// New reporting intervals for a trolley link, applied by the client itself (no PLC task).
    /// </summary>
    public class WmsMsgBody_Input_WSUP : WmsMsgBody
    {
        public int Plc_job_active_time_interval { get; set; }
        public int Plc_gantry_movement_interval { get; set; }
        public int Plc_trolley_interval { get; set; }
        public int Plc_hgt_interval { get; set; }
        public int Plc_idle_period { get; set; }
        public int Plc_idle_interval { get; set; }
        public int Plc_heartbeat_interval { get; set; }
    }

    /// <summary>
    /// New heartbeat interval for the platform link; applied by the client and passed to the PLC,
    /// which answers through WSUPPR.
    /// </summary>
    public class WmsMsgBody_Input_WSUPP : WmsMsgBody
    {
        public int Plc_heartbeat_interval { get; set; }

        public override AccsMsg CreateAccsMessage()
        {
            return new AccsMsg_Output_QCMS_WSUPP { Plc_heartbeat_interval = Plc_heartbeat_interval };
        }
    }

    /// <summary>
    /// The WMS's answer to a trolley heartbeat (QCHB).
    /// </summary>
    public class WmsMsgBody_Input_QCHBR : WmsMsgBody
    {
    }

    /// <summary>
    /// The WMS's answer to a platform heartbeat (LPHB).
    /// </summary>
    public class WmsMsgBody_Input_LPHBR : WmsMsgBody
    {
    }
}
