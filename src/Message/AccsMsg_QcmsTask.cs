namespace DRAVEVIA.CIU.Message
{
    // The tasks the QCMS link hands the PLC for WMS instructions, one per reply. Each is the
    // WMS body's fields in a fixed layout after the ACCS header: Trolley_type_c is one ASCII
    // letter ("P" or "S"), ids are ASCII padded with zeros, codes are bytes, positions, heights
    // and weights are big-endian ints.

    /// <summary>
    /// WSJO: 1 trolley, 32 job id, 1 job type, 1 target location type, 16 target location,
    /// 1 lift type, 1 container size, 4 weight, 4 height (61 bytes).
    /// </summary>
    public class AccsMsg_Output_QCMS_WSJO : AccsMsg
    {
        public string Trolley_type_c;
        public string Job_instruction_id;
        public byte Job_type_c;
        public byte Target_location_type_c;
        public string Target_location;
        public byte Lift_type_c;
        public byte Cntr_size_q;
        public int Cntr_weight;
        public int Cntr_height;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Trolley_type_c, 1);
            map.Field(ref Job_instruction_id, 32);
            map.Field(ref Job_type_c);
            map.Field(ref Target_location_type_c);
            map.Field(ref Target_location, 16);
            map.Field(ref Lift_type_c);
            map.Field(ref Cntr_size_q);
            map.Field(ref Cntr_weight);
            map.Field(ref Cntr_height);
        }
    }

    /// <summary>
    /// WSPK: 1 trolley, 32 job id, 1 target location type, 4 gantry, 4 trolley position,
    /// 4 spreader height (46 bytes).
    /// </summary>
    public class AccsMsg_Output_QCMS_WSPK : AccsMsg
    {
        public string Trolley_type_c;
        public string Job_instruction_id;
        public byte Target_location_type_c;
        public int Gantry_position;
        public int Trolley_position;
        public int Spreader_height;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Trolley_type_c, 1);
            map.Field(ref Job_instruction_id, 32);
            map.Field(ref Target_location_type_c);
            map.Field(ref Gantry_position);
            map.Field(ref Trolley_position);
            map.Field(ref Spreader_height);
        }
    }

    /// <summary>
    /// WSSM: 1 trolley, 1 operating mode.
    /// </summary>
    public class AccsMsg_Output_QCMS_WSSM : AccsMsg
    {
        public string Trolley_type_c;
        public byte Ops_mode;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Trolley_type_c, 1);
            map.Field(ref Ops_mode);
        }
    }

    /// <summary>
    /// WSLR: 1 trolley, 1 link-up type, 16 console id, 16 requester id (34 bytes).
    /// </summary>
    public class AccsMsg_Output_QCMS_WSLR : AccsMsg
    {
        public string Trolley_type_c;
        public byte Linkup_type_c;
        public string Console_id;
        public string Requester_id;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Trolley_type_c, 1);
            map.Field(ref Linkup_type_c);
            map.Field(ref Console_id, 16);
            map.Field(ref Requester_id, 16);
        }
    }

    /// <summary>
    /// WSCO: 1 trolley, 32 job id, 1 cancel code (34 bytes).
    /// </summary>
    public class AccsMsg_Output_QCMS_WSCO : AccsMsg
    {
        public string Trolley_type_c;
        public string Job_instruction_id;
        public byte Cancel_c;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Trolley_type_c, 1);
            map.Field(ref Job_instruction_id, 32);
            map.Field(ref Cancel_c);
        }
    }

    /// <summary>
    /// WSUPP: 4 heartbeat interval in seconds.
    /// </summary>
    public class AccsMsg_Output_QCMS_WSUPP : AccsMsg
    {
        public int Plc_heartbeat_interval;

        protected override void MapBody(FieldMap map)
        {
            map.Field(ref Plc_heartbeat_interval);
        }
    }
}
