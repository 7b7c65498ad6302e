/*
 * Defines the byte records exchanged with the PLC over the high and low speed links and with the
 * WST user interface. Each record is an AccsMsg subclass that declares its body fields and lists
 * them in MapBody. MapBody passes each field by ref to a FieldMap, one call per field, so the map
 * works on the field itself rather than on a copy of its value. The summaries' offsets follow from
 * that call order: after the 36-byte header, each value starts where the one before it ended, with
 * no padding. The input records fix a FrameLength larger than their mapped bytes, which leaves a
 * spare tail. The WST image also has helpers that copy TCDS sensor states and profile points into
 * its fields, and a copy method that gives the copy its own profile array.
 */
using DRAVEVIA.CIU.Message.Common;

namespace DRAVEVIA.CIU.Message
{
    /// <summary>
    /// Crane status from the PLC over the high speed link, a record of 1240 bytes: the anti-collision
    /// values passed on to the neighbour cranes and VMS, and the tandem values passed on to TDSP.
    /// Offsets: 36 CraneSpeed, 38 GantryPosition, 42 GantryStopDistance, 46 Anticollision1,
    /// 48 Anticollision2, 50 TdspState1 to 56 TdspState4, 58 TdspTrolleyPosition, 62 TdspHoistPosition,
    /// 66 TdspHousingGap, 68 TdspRowLaserHeight, 70 TdspTrolleySpeed, 72 TdspHoistSpeed; the rest is spare.
    /// </summary>
    public class AccsMsg_Input_CMSH : AccsMsg
    {
        /// <summary>
        /// CraneSpeed is two bytes, 36 and 37, so GantryPosition, a four-byte int, starts at 38 and
        /// GantryStopDistance at 42; changing the type of any field here moves every offset after
        /// it.
        /// </summary>
        public short CraneSpeed;
        public int GantryPosition, GantryStopDistance;
        /// <summary>
        /// Unsigned 16-bit words at 46 and 48; AccsMsg_Output_CMSH declares its Left and Right
        /// anti-collision words with the same ushort type.
        /// </summary>
        public ushort Anticollision1, Anticollision2;
        /// <summary>
        /// Four two-byte words, taking bytes 50 to 57 in declaration order.
        /// </summary>
        public ushort TdspState1, TdspState2, TdspState3, TdspState4;
        /// <summary>
        /// Two ints at 58 and 62, which puts TdspHousingGap at 66.
        /// </summary>
        public int TdspTrolleyPosition, TdspHoistPosition;
        /// <summary>
        /// Four shorts at 66, 68, 70 and 72; the last mapped byte is 73, so MapBody never touches
        /// bytes 74 to 1239.
        /// </summary>
        public short TdspHousingGap, TdspRowLaserHeight, TdspTrolleySpeed, TdspHoistSpeed;

        /// <summary>
        /// Fixed at 1240 and not derived from the mapping, which ends at 74: 36 header bytes plus
        /// 38 body bytes.
        /// </summary>
        public override int FrameLength => 1240;

        /// <summary>
        /// The order of the Field calls is the order on the wire. Swapping two calls swaps their
        /// offsets without any compile error, and changing a field's type changes its width and
        /// shifts every field after it.
        /// </summary>
        protected override void MapBody(FieldMap map)
        {
            map.Field(ref CraneSpeed);
            map.Field(ref GantryPosition);
            map.Field(ref GantryStopDistance);
            map.Field(ref Anticollision1);
            map.Field(ref Anticollision2);
            map.Field(ref TdspState1);
            map.Field(ref TdspState2);
            map.Field(ref TdspState3);
            map.Field(ref TdspState4);
            map.Field(ref TdspTrolleyPosition);
            map.Field(ref TdspHoistPosition);
            map.Field(ref TdspHousingGap);
            map.Field(ref TdspRowLaserHeight);
            map.Field(ref TdspTrolleySpeed);
            // Last mapped field, at 72 to 73; a new field would go after this call, at 74, inside
            // the spare area.
            map.Field(ref TdspHoistSpeed);
        }
    }

    /// <summary>
    /// Reply on the high speed link: tandem status and the left and right neighbour cranes'
    /// anti-collision data. Offsets: 36 TdspStatus1, 38 TdspStatus2, then the left crane at 40 and the
    /// right crane at 56, each as Communication (bool), Number (byte), Speed (short), GantryPosition,
    /// GantryStopDistance (int), Anticollision1, Anticollision2 (ushort); 72 bytes.
    /// </summary>
    public class AccsMsg_Output_CMSH : AccsMsg
    {
        /// <summary>
        /// Two words at 36 and 38, so the left crane block opens at 40.
        /// </summary>
        public ushort TdspStatus1, TdspStatus2;
        /// <summary>
        /// One byte for the flag at 40, the same one-byte width the WST image uses for its flags.
        /// </summary>
        public bool LeftCraneCommunication;
        /// <summary>
        /// LeftCraneNumber is the byte at 41; LeftCraneSpeed follows at 42 to 43.
        /// </summary>
        public byte LeftCraneNumber;
        public short LeftCraneSpeed;
        /// <summary>
        /// Ints at 44 and 48, then the two words at 52 and 54, so the left block is 16 bytes long
        /// and the right block starts at 40 + 16 = 56.
        /// </summary>
        public int LeftGantryPosition, LeftGantryStopDistance;
        public ushort LeftAnticollision1, LeftAnticollision2;
        /// <summary>
        /// The right block mirrors the left at +16: Communication 56, Number 57, Speed 58,
        /// positions 60 and 64, anti-collision words 68 and 70, ending at 72.
        /// </summary>
        public bool RightCraneCommunication;
        public byte RightCraneNumber;
        public short RightCraneSpeed;
        public int RightGantryPosition, RightGantryStopDistance;
        public ushort RightAnticollision1, RightAnticollision2;

        /// <summary>
        /// Unlike the input records, this class has no FrameLength override, so the base class's
        /// value applies. The whole left block is mapped before the right one; interleaving the
        /// calls would break the +16 layout.
        /// </summary>
        protected override void MapBody(FieldMap map)
        {
            map.Field(ref TdspStatus1);
            map.Field(ref TdspStatus2);
            map.Field(ref LeftCraneCommunication);
            map.Field(ref LeftCraneNumber);
            map.Field(ref LeftCraneSpeed);
            map.Field(ref LeftGantryPosition);
            map.Field(ref LeftGantryStopDistance);
            map.Field(ref LeftAnticollision1);
            map.Field(ref LeftAnticollision2);
            map.Field(ref RightCraneCommunication);
            map.Field(ref RightCraneNumber);
            map.Field(ref RightCraneSpeed);
            map.Field(ref RightGantryPosition);
            map.Field(ref RightGantryStopDistance);
            map.Field(ref RightAnticollision1);
            map.Field(ref RightAnticollision2);
        }
    }

    /// <summary>
    /// Crane status from the PLC over the low speed link, a record of 5640 bytes. Offset 36 EnableLcms
    /// (bool); the rest is spare.
    /// </summary>
    public class AccsMsg_Input_CMSL : AccsMsg
    {
        /// <summary>
        /// The one-byte flag at 36 is the only mapped value.
        /// </summary>
        public bool EnableLcms;

        /// <summary>
        /// 5640 bytes against 37 mapped bytes, so bytes 37 to 5639 are spare and left unmapped.
        /// </summary>
        public override int FrameLength => 5640;

        protected override void MapBody(FieldMap map)
        {
            // A new low speed field would be added after this call, taking offset 37 onward.
            map.Field(ref EnableLcms);
        }
    }

    /// <summary>
    /// Forces one PLC value: offset 36 Index (short), 38 Value (int); 42 bytes.
    /// </summary>
    public class AccsMsg_Output_CMSL_FORCE : AccsMsg
    {
        /// <summary>
        /// Index is a short at 36 to 37 and Value an int at 38 to 41, giving 42 bytes with the
        /// header.
        /// </summary>
        public short Index;
        public int Value;

        protected override void MapBody(FieldMap map)
        {
            // Index must be mapped before Value; reversing the calls would put the int at 36 and
            // the short at 40.
            map.Field(ref Index);
            map.Field(ref Value);
        }
    }

    /// <summary>
    /// Reply on the low speed link when no force is queued: the header alone, 36 bytes.
    /// </summary>
    public class AccsMsg_Output_CMSL_HEARTBEAT : AccsMsg
    {
        /// <summary>
        /// Maps nothing, so the frame is only the 36 header bytes; only its type sets it apart from
        /// AccsMsg_Output_CMSL_FORCE.
        /// </summary>
        protected override void MapBody(FieldMap map)
        {
        }
    }

    /// <summary>
    /// From the WST user interface: a new command id (not 0 and not the previous one) asks for the
    /// side's TCDS sensors to be set. Offsets: 36 LpLsTcdsSensorCmdId, 38 LpLsTcdsSensor (bits),
    /// 39 LpSsTcdsSensorCmdId, 41 LpSsTcdsSensor; 42 bytes.
    /// </summary>
    public class AccsMsg_Input_WSTUI : AccsMsg
    {
        /// <summary>
        /// The ids are ushorts at 36 and 39. The odd offset 39 shows that nothing pads the one-byte
        /// sensor field at 38 before it.
        /// </summary>
        public ushort LpLsTcdsSensorCmdId;
        /// <summary>
        /// Only the Bits inside each TcdsSensor is mapped, and the 38 and 41 offsets give it one
        /// byte.
        /// </summary>
        public TcdsSensor LpLsTcdsSensor;
        public ushort LpSsTcdsSensorCmdId;
        public TcdsSensor LpSsTcdsSensor;

        protected override void MapBody(FieldMap map)
        {
            // The order is LS id, LS bits, SS id, SS bits; each id is read next to the sensor byte
            // it belongs to.
            map.Field(ref LpLsTcdsSensorCmdId);
            // The ref reaches the Bits field inside LpLsTcdsSensor, so the map works on that field
            // directly.
            map.Field(ref LpLsTcdsSensor.Bits);
            map.Field(ref LpSsTcdsSensorCmdId);
            map.Field(ref LpSsTcdsSensor.Bits);
        }
    }

    /// <summary>
    /// The simulated crane image sent to the WST user interface, fields in the order declared from
    /// offset 36: the flags one byte each, then the byte, sbyte, ushort, short and int values, then
    /// the 60 SPSS profile points (short).
    /// </summary>
    public class AccsMsg_Output_WSTUI : AccsMsg
    {
        /// <summary>
        /// Sizes SpssProfile and bounds the mapping loop; each extra point adds two bytes to the
        /// record.
        /// </summary>
        public const int SpssProfilePoints = 60;

        /// <summary>
        /// The 240 flags from here through Sim6_GateBox13_iAutoPark take one byte each, offsets 36
        /// to 275 in MapBody order; for example, the 11 flags on this declaration take 36 to 46.
        /// </summary>
        public bool PriSprdSimSendCmd1, SecSprdSimSendCmd2, PosSimSendCmd3, SpssProfileSimSendCmd4,
            LpStatusSimSendCmd5, BoxSimEnable6, LpSensorSimEnable7, ExceptionSimEnable8, CmsManualOperationCmd9,
            WstEnable, QcInPos;
        public bool Sim1_PriSprdLocked, Sim1_PriSprdUnlocked, Sim1_PriSprdLanded;
        public bool Sim9_PriSprdLockCmd, Sim9_PriSprdUnlockCmd, Sim9_PriFaultReset;
        public bool Sim2_SecSprdLocked, Sim2_SecSprdUnlocked, Sim2_SecSprdLanded, Sim2_SecMmHome;
        public bool Sim9_SecSprdLockCmd, Sim9_SecSprdUnlockCmd, Sim9_SecFaultRese;
        public bool Sim8_GantryNeighbourBayTooNear, Sim8_TrolleyNeighbourRowTooNear, Sim8_TarPosCheckedAsIdeal,
            Sim8_TarPosCheckedAsIdeal15cmTroGanDir, Sim8_PriHoistEccentricLoad, Sim8_GantryLeftAntiCollision,
            Sim8_GantryRightAntiCollision, Sim8_NoLandSignal;
        public bool Sim9_SetSafeHeight, Sim9_SemiAutoStart, Sim9_AutoScanStart;
        public bool Sim6_SelSecRemote_09F01, Sim6_SelSecLros_09F01, Sim6_iPriMaintSw_09F01, Sim6_iPriOpSw_09F01,
            Sim6_iPriEopSw_09F01, Sim6_iSecMaintSw_09F01, Sim6_iSecOpSw_09F01, Sim6_iSecEopSw_09F01, Sim6_ControlOn,
            Sim6_SelPriCabin_09F01, Sim6_SelPriRemote_09F01, Sim6_SelPriLros_09F01, Sim6_PriClrPath, Sim6_PriOptPath,
            Sim6_PriMaxPath, Sim6_SecClrPath, Sim6_SecOptPath, Sim6_SecMaxPath;
        public bool Sim6_GateBox1_1_iMotionStop, Sim6_GateBox1_1_iLampTest, Sim6_GateBox1_1_iRequest,
            Sim6_GateBox1_1_iRelease;
        public bool Sim6_GateBox1_2_iMotionStop, Sim6_GateBox1_2_iLampTest, Sim6_GateBox1_2_iRequest,
            Sim6_GateBox1_2_iRelease;
        public bool Sim6_GateBox2_iMotionStop, Sim6_GateBox2_iLampTest, Sim6_GateBox2_iRequest,
            Sim6_GateBox2_iRelease;
        public bool Sim6_GateBox3_1_iMotionStop, Sim6_GateBox3_1_iLampTest, Sim6_GateBox3_1_iRequest,
            Sim6_GateBox3_1_iRelease;
        public bool Sim6_GateBox3_2_iMotionStop, Sim6_GateBox3_2_iLampTest, Sim6_GateBox3_2_iRequest,
            Sim6_GateBox3_2_iRelease;
        public bool Sim6_GateBox4_iMotionStop, Sim6_GateBox4_iLampTest, Sim6_GateBox4_iRequest,
            Sim6_GateBox4_iRelease;
        public bool Sim6_GateBox5_iMotionStop, Sim6_GateBox5_iLampTest, Sim6_GateBox5_iRequest,
            Sim6_GateBox5_iRelease;
        public bool Sim6_GateBox6_iMotionStop, Sim6_GateBox6_iLampTest, Sim6_GateBox6_iRequest,
            Sim6_GateBox6_iRelease;
        public bool Sim6_GateBox7_iMotionStop, Sim6_GateBox7_iLampTest, Sim6_GateBox7_iRequest,
            Sim6_GateBox7_iRelease;
        public bool Sim6_GateBox8_iMotionStop, Sim6_GateBox8_iLampTest, Sim6_GateBox8_iRequest,
            Sim6_GateBox8_iRelease;
        public bool Sim6_GateBox9_iMotionStop, Sim6_GateBox9_iLampTest, Sim6_GateBox9_iRequest,
            Sim6_GateBox9_iRelease;
        public bool Sim6_GateBox12_iMotionStop, Sim6_GateBox12_iLampTest, Sim6_GateBox12_iRequest,
            Sim6_GateBox12_iRelease;
        public bool Sim6_GateBox13_iMotionStop, Sim6_GateBox13_iLampTest, Sim6_GateBox13_iRequest,
            Sim6_GateBox13_iRelease;
        public bool Sim6_GateBox14_iMotionStop, Sim6_GateBox14_iLampTest, Sim6_GateBox14_iRequest,
            Sim6_GateBox14_iRelease;
        public bool Sim6_GateBox15_iMotionStop, Sim6_GateBox15_iLampTest, Sim6_GateBox15_iRequest,
            Sim6_GateBox15_iRelease;
        public bool Sim6_GateBox16_iMotionStop, Sim6_GateBox16_iLampTest, Sim6_GateBox16_iRequest,
            Sim6_GateBox16_iRelease;
        public bool Sim6_GateBox17_iMotionStop, Sim6_GateBox17_iLampTest, Sim6_GateBox17_iRequest,
            Sim6_GateBox17_iRelease;
        public bool Sim6_GateBox18_iMotionStop, Sim6_GateBox18_iLampTest, Sim6_GateBox18_iRequest,
            Sim6_GateBox18_iRelease;
        public bool Sim6_GateBox19_iMotionStop, Sim6_GateBox19_iLampTest, Sim6_GateBox19_iRequest,
            Sim6_GateBox19_iRelease;
        public bool Sim6_LpLHSConingOperBox_iPriMotionStop, Sim6_LpLHSConingOperBox_iSecMotionStop,
            Sim6_LpLHSConingOperBox_iT20Byps, Sim6_LpLHSConingOperBox_iSsPadSuspend,
            Sim6_LpLHSConingOperBox_iLsPadSuspend, Sim6_LpLHSConingOperBox_iSystem,
            Sim6_LpLHSConingOperBox_iNoCnfmReqd, Sim6_LpLHSConingOperBox_i1CnfmReqd,
            Sim6_LpLHSConingOperBox_i2CnfmReqd, Sim6_LpLHSConingOperBox_iLampTest;
        public bool Sim6_LpRHSConingOperBox_iPriMotionStop, Sim6_LpRHSConingOperBox_iSecMotionStop,
            Sim6_LpRHSConingOperBox_iSsPadSuspend, Sim6_LpRHSConingOperBox_iLsPadSuspend,
            Sim6_LpRHSConingOperBox_iSystem, Sim6_LpRHSConingOperBox_iNoCnfmReqd, Sim6_LpRHSConingOperBox_i1CnfmReqd,
            Sim6_LpRHSConingOperBox_i2CnfmReqd, Sim6_LpRHSConingOperBox_iLampTest;
        public bool Sim6_LpLHSLsPadOperBox_iPadReady, Sim6_LpLHSLsPadOperBox_iMotionStop;
        public bool Sim6_LpRHSLsPadOperBox_iPadReady, Sim6_LpRHSLsPadOperBox_iMotionStop;
        public bool Sim6_LpLHSSsPadOperBox_iPadReady, Sim6_LpLHSSsPadOperBox_iMotionStop;
        public bool Sim6_LpRHSSsPadOperBox_iPadReady, Sim6_LpRHSSsPadOperBox_iMotionStop;
        public bool Sim6_LpLHSLsTcdsBox_iLampTest, Sim6_LpLHSLsTcdsBox_iTcdsBypass;
        public bool Sim6_LpRHSLsTcdsBox_iLampTest, Sim6_LpRHSLsTcdsBox_iTcdsBypass;
        public bool Sim6_LpLHSSsTcdsBox_iLampTest, Sim6_LpLHSSsTcdsBox_iTcdsBypass;
        public bool Sim6_LpLRHSSsTcdsBox_iLampTest;
        public bool Sim6_LpRHSSsTcdsBox_iTcdsBypass;
        public bool Sim6_LpOtherBox_iClearLHSSsShelter, Sim6_LpOtherBox_iClearRHSSsShelter,
            Sim6_LpOtherBox_iClearLHSCentreShelter, Sim6_LpOtherBox_iClearRHSCentreShelter,
            Sim6_LpOtherBox_iClearLHSLsShelter, Sim6_LpOtherBox_iClearRHSLsShelter,
            Sim6_LpOtherBox_iMotionStopLHSSsShelter, Sim6_LpOtherBox_iMotionStopCentreSsShelter,
            Sim6_LpOtherBox_iMotionStopRHSSsShelter, Sim6_LpOtherBox_iMotionStopCentreShelter,
            Sim6_LpOtherBox_iMotionStopLHSLsShelter, Sim6_LpOtherBox_iMotionStopCentreLsShelter,
            Sim6_LpOtherBox_iMotionStopRHSLsShelter;
        /// <summary>
        /// Gates 1 to 16, 18 and 19 are declared; no Gate17 flag exists, so every later flag sits
        /// one byte earlier than a full run of 19 would give.
        /// </summary>
        public bool Sim6_Gate1CloseSensor, Sim6_Gate2CloseSensor, Sim6_Gate3CloseSensor, Sim6_Gate4CloseSensor,
            Sim6_Gate5CloseSensor, Sim6_Gate6CloseSensor, Sim6_Gate7CloseSensor, Sim6_Gate8CloseSensor,
            Sim6_Gate9CloseSensor, Sim6_Gate10CloseSensor, Sim6_Gate11CloseSensor, Sim6_Gate12CloseSensor,
            Sim6_Gate13CloseSensor, Sim6_Gate14CloseSensor, Sim6_Gate15CloseSensor, Sim6_Gate16CloseSensor,
            Sim6_Gate18CloseSensor, Sim6_Gate19CloseSensor;
        public bool Sim7_LpLsPadDetSensor, Sim7_LpSsPadDetSensor, Sim7_LpLsLHSCntrAbsDetSensor,
            Sim7_LpLsRHSCntrAbsDetSensor, Sim7_LpSsLHSCntrAbsDetSensor, Sim7_LpSsRHSCntrAbsDetSensor,
            Sim7_LpLsHighCubeDetSensor, Sim7_LpSsHighCubeDetSensor, Sim7_LpLsTcdsSensor1, Sim7_LpLsTcdsSensor2,
            Sim7_LpLsTcdsSensor3, Sim7_LpLsTcdsSensor4, Sim7_LpLsTcdsSensor5, Sim7_LpLsTcdsSensor6,
            Sim7_LpLsTcdsSensor7, Sim7_LpLsTcdsSensor8, Sim7_LpSsTcdsSensor1, Sim7_LpSsTcdsSensor2,
            Sim7_LpSsTcdsSensor3, Sim7_LpSsTcdsSensor4, Sim7_LpSsTcdsSensor5, Sim7_LpSsTcdsSensor6,
            Sim7_LpSsTcdsSensor7, Sim7_LpSsTcdsSensor8, Sim7_LpLsShelterLHSOuterSensor,
            Sim7_LpLsShelterLHSInnerSensor, Sim7_LpLsShelterRHSOuterSensor, Sim7_LpLsShelterRHSInnerSensor,
            Sim7_LpMidShelterLHSOuterSensor, Sim7_LpMidShelterLHSInnerSensor, Sim7_LpMidShelterRHSOuterSensor,
            Sim7_LpMidShelterRHSInnerSensor, Sim7_LpSsShelterLHSOuterSensor, Sim7_LpSsShelterLHSInnerSensor,
            Sim7_LpSsShelterRHSOuterSensor, Sim7_LpSsShelterRHSInnerSensor;
        /// <summary>
        /// The auto-park flags are mapped in this same order, 5, 6, 7, 8, 14, 15, 16, 12, 13, and
        /// are the last flags before the byte values.
        /// </summary>
        public bool Sim6_GateBox5_iAutoPark, Sim6_GateBox6_iAutoPark, Sim6_GateBox7_iAutoPark,
            Sim6_GateBox8_iAutoPark, Sim6_GateBox14_iAutoPark, Sim6_GateBox15_iAutoPark, Sim6_GateBox16_iAutoPark,
            Sim6_GateBox12_iAutoPark, Sim6_GateBox13_iAutoPark;
        /// <summary>
        /// The byte values start at 276, right after the 240 flags.
        /// </summary>
        public byte Sim1_PriSprdSize;
        public byte Sim2_SecSprdSize;
        /// <summary>
        /// Eleven bytes, continuing from 278 to 288.
        /// </summary>
        public byte Sim5_NumberSs, Sim5_NumberMiddle, Sim5_NumberLs, Sim5_LpLsPadStatus, Sim5_LpLsPadSize,
            Sim5_LpLsConingStatus, Sim5_LpLsDeConingStatus, Sim5_LpSsPadStatus, Sim5_LpSsPadSize,
            Sim5_LpssConingStatus, Sim5_LpSsDeConingStatus;
        /// <summary>
        /// Five signed bytes, at 289 to 293.
        /// </summary>
        public sbyte Sim9_PriHoistRef, Sim9_PriTrolleyRef, Sim9_SecHoistRef, Sim9_SecTrolleyRef, Sim9_GantryRef;
        /// <summary>
        /// One byte at 294.
        /// </summary>
        public byte SimMICode;
        /// <summary>
        /// Two ushorts at 295 and 297, which are odd offsets because nothing adds padding.
        /// </summary>
        public ushort Sim5_LpLsTwinGapDis, Sim5_LpSsTwinGapDis;
        /// <summary>
        /// These four shorts and the three on the next two declarations take 299 to 312.
        /// </summary>
        public short Sim2_SecMmPos1, Sim2_SecMmPos2, Sim2_SecMmPos3, Sim2_SecMmPos4;
        public short Sim3_BoomPos, Sim3_SecHoistPos;
        public short CurrBay;
        /// <summary>
        /// Four ints at 313, 317, 321 and 325, ending at 328.
        /// </summary>
        public int Sim3_GantryPos, Sim3_PriHoistPos, Sim3_PriTrolleyPos, Sim3_SecTrolleyPos;

        /// <summary>
        /// Created once per instance with 60 zeros. It is mapped at 329 to 448, so the whole record
        /// is 449 bytes.
        /// </summary>
        public short[] SpssProfile = new short[SpssProfilePoints];

        /// <summary>
        /// A copy to send; the profile is copied too, so later writes do not reach it.
        /// </summary>
        public AccsMsg_Output_WSTUI ShallowCopy()
        {
            // MemberwiseClone copies every value field but copies only the reference of the array
            // field.
            var copy = (AccsMsg_Output_WSTUI)MemberwiseClone();
            // Without this line, the copy and the original would share one array, and a later
            // SetSpssProfile on the original would change the copy as well.
            copy.SpssProfile = (short[])SpssProfile.Clone();
            return copy;
        }

        /// <summary>
        /// Sensor positions 1 to 8 go to the fields with the same number: sensor[3] sets
        /// Sim7_LpLsTcdsSensor3. No other field changes, including the SS side.
        /// </summary>
        public void SetLpLsTcdsSensor(TcdsSensor sensor)
        {
            Sim7_LpLsTcdsSensor1 = sensor[1];
            Sim7_LpLsTcdsSensor2 = sensor[2];
            Sim7_LpLsTcdsSensor3 = sensor[3];
            Sim7_LpLsTcdsSensor4 = sensor[4];
            Sim7_LpLsTcdsSensor5 = sensor[5];
            Sim7_LpLsTcdsSensor6 = sensor[6];
            Sim7_LpLsTcdsSensor7 = sensor[7];
            Sim7_LpLsTcdsSensor8 = sensor[8];
        }

        /// <summary>
        /// Same mapping as SetLpLsTcdsSensor, applied to the eight SS fields only.
        /// </summary>
        public void SetLpSsTcdsSensor(TcdsSensor sensor)
        {
            Sim7_LpSsTcdsSensor1 = sensor[1];
            Sim7_LpSsTcdsSensor2 = sensor[2];
            Sim7_LpSsTcdsSensor3 = sensor[3];
            Sim7_LpSsTcdsSensor4 = sensor[4];
            Sim7_LpSsTcdsSensor5 = sensor[5];
            Sim7_LpSsTcdsSensor6 = sensor[6];
            Sim7_LpSsTcdsSensor7 = sensor[7];
            Sim7_LpSsTcdsSensor8 = sensor[8];
        }

        /// <summary>
        /// Sets profile point 0 to 59.
        /// </summary>
        public void SetSpssProfile(short point, short value)
        {
            // Array indexing checks the bounds: a point of 60 or -1 throws
            // IndexOutOfRangeException and leaves the profile unchanged. The value itself is
            // stored as given, with no range check.
            SpssProfile[point] = value;
        }

        /// <summary>
        /// The call order here, not the declaration order, sets the layout; the two orders match,
        /// so the summary's "order declared" holds. Keep them matched when adding fields.
        /// </summary>
        protected override void MapBody(FieldMap map)
        {
            // First flag, at 36.
            map.Field(ref PriSprdSimSendCmd1);
            map.Field(ref SecSprdSimSendCmd2);
            map.Field(ref PosSimSendCmd3);
            map.Field(ref SpssProfileSimSendCmd4);
            map.Field(ref LpStatusSimSendCmd5);
            map.Field(ref BoxSimEnable6);
            map.Field(ref LpSensorSimEnable7);
            map.Field(ref ExceptionSimEnable8);
            map.Field(ref CmsManualOperationCmd9);
            map.Field(ref WstEnable);
            map.Field(ref QcInPos);
            // The twelfth flag, at 36 + 11 = 47.
            map.Field(ref Sim1_PriSprdLocked);
            map.Field(ref Sim1_PriSprdUnlocked);
            map.Field(ref Sim1_PriSprdLanded);
            map.Field(ref Sim9_PriSprdLockCmd);
            map.Field(ref Sim9_PriSprdUnlockCmd);
            map.Field(ref Sim9_PriFaultReset);
            map.Field(ref Sim2_SecSprdLocked);
            map.Field(ref Sim2_SecSprdUnlocked);
            map.Field(ref Sim2_SecSprdLanded);
            map.Field(ref Sim2_SecMmHome);
            map.Field(ref Sim9_SecSprdLockCmd);
            map.Field(ref Sim9_SecSprdUnlockCmd);
            map.Field(ref Sim9_SecFaultRese);
            map.Field(ref Sim8_GantryNeighbourBayTooNear);
            map.Field(ref Sim8_TrolleyNeighbourRowTooNear);
            map.Field(ref Sim8_TarPosCheckedAsIdeal);
            map.Field(ref Sim8_TarPosCheckedAsIdeal15cmTroGanDir);
            map.Field(ref Sim8_PriHoistEccentricLoad);
            map.Field(ref Sim8_GantryLeftAntiCollision);
            map.Field(ref Sim8_GantryRightAntiCollision);
            map.Field(ref Sim8_NoLandSignal);
            map.Field(ref Sim9_SetSafeHeight);
            map.Field(ref Sim9_SemiAutoStart);
            map.Field(ref Sim9_AutoScanStart);
            map.Field(ref Sim6_SelSecRemote_09F01);
            map.Field(ref Sim6_SelSecLros_09F01);
            map.Field(ref Sim6_iPriMaintSw_09F01);
            map.Field(ref Sim6_iPriOpSw_09F01);
            map.Field(ref Sim6_iPriEopSw_09F01);
            map.Field(ref Sim6_iSecMaintSw_09F01);
            map.Field(ref Sim6_iSecOpSw_09F01);
            map.Field(ref Sim6_iSecEopSw_09F01);
            map.Field(ref Sim6_ControlOn);
            map.Field(ref Sim6_SelPriCabin_09F01);
            map.Field(ref Sim6_SelPriRemote_09F01);
            map.Field(ref Sim6_SelPriLros_09F01);
            map.Field(ref Sim6_PriClrPath);
            map.Field(ref Sim6_PriOptPath);
            map.Field(ref Sim6_PriMaxPath);
            map.Field(ref Sim6_SecClrPath);
            map.Field(ref Sim6_SecOptPath);
            map.Field(ref Sim6_SecMaxPath);
            map.Field(ref Sim6_GateBox1_1_iMotionStop);
            map.Field(ref Sim6_GateBox1_1_iLampTest);
            map.Field(ref Sim6_GateBox1_1_iRequest);
            map.Field(ref Sim6_GateBox1_1_iRelease);
            map.Field(ref Sim6_GateBox1_2_iMotionStop);
            map.Field(ref Sim6_GateBox1_2_iLampTest);
            map.Field(ref Sim6_GateBox1_2_iRequest);
            map.Field(ref Sim6_GateBox1_2_iRelease);
            map.Field(ref Sim6_GateBox2_iMotionStop);
            map.Field(ref Sim6_GateBox2_iLampTest);
            map.Field(ref Sim6_GateBox2_iRequest);
            map.Field(ref Sim6_GateBox2_iRelease);
            map.Field(ref Sim6_GateBox3_1_iMotionStop);
            map.Field(ref Sim6_GateBox3_1_iLampTest);
            map.Field(ref Sim6_GateBox3_1_iRequest);
            map.Field(ref Sim6_GateBox3_1_iRelease);
            map.Field(ref Sim6_GateBox3_2_iMotionStop);
            map.Field(ref Sim6_GateBox3_2_iLampTest);
            map.Field(ref Sim6_GateBox3_2_iRequest);
            map.Field(ref Sim6_GateBox3_2_iRelease);
            map.Field(ref Sim6_GateBox4_iMotionStop);
            map.Field(ref Sim6_GateBox4_iLampTest);
            map.Field(ref Sim6_GateBox4_iRequest);
            map.Field(ref Sim6_GateBox4_iRelease);
            map.Field(ref Sim6_GateBox5_iMotionStop);
            map.Field(ref Sim6_GateBox5_iLampTest);
            map.Field(ref Sim6_GateBox5_iRequest);
            map.Field(ref Sim6_GateBox5_iRelease);
            map.Field(ref Sim6_GateBox6_iMotionStop);
            map.Field(ref Sim6_GateBox6_iLampTest);
            map.Field(ref Sim6_GateBox6_iRequest);
            map.Field(ref Sim6_GateBox6_iRelease);
            map.Field(ref Sim6_GateBox7_iMotionStop);
            map.Field(ref Sim6_GateBox7_iLampTest);
            map.Field(ref Sim6_GateBox7_iRequest);
            map.Field(ref Sim6_GateBox7_iRelease);
            map.Field(ref Sim6_GateBox8_iMotionStop);
            map.Field(ref Sim6_GateBox8_iLampTest);
            map.Field(ref Sim6_GateBox8_iRequest);
            map.Field(ref Sim6_GateBox8_iRelease);
            map.Field(ref Sim6_GateBox9_iMotionStop);
            map.Field(ref Sim6_GateBox9_iLampTest);
            map.Field(ref Sim6_GateBox9_iRequest);
            map.Field(ref Sim6_GateBox9_iRelease);
            map.Field(ref Sim6_GateBox12_iMotionStop);
            map.Field(ref Sim6_GateBox12_iLampTest);
            map.Field(ref Sim6_GateBox12_iRequest);
            map.Field(ref Sim6_GateBox12_iRelease);
            map.Field(ref Sim6_GateBox13_iMotionStop);
            map.Field(ref Sim6_GateBox13_iLampTest);
            map.Field(ref Sim6_GateBox13_iRequest);
            map.Field(ref Sim6_GateBox13_iRelease);
            map.Field(ref Sim6_GateBox14_iMotionStop);
            map.Field(ref Sim6_GateBox14_iLampTest);
            map.Field(ref Sim6_GateBox14_iRequest);
            map.Field(ref Sim6_GateBox14_iRelease);
            map.Field(ref Sim6_GateBox15_iMotionStop);
            map.Field(ref Sim6_GateBox15_iLampTest);
            map.Field(ref Sim6_GateBox15_iRequest);
            map.Field(ref Sim6_GateBox15_iRelease);
            map.Field(ref Sim6_GateBox16_iMotionStop);
            map.Field(ref Sim6_GateBox16_iLampTest);
            map.Field(ref Sim6_GateBox16_iRequest);
            map.Field(ref Sim6_GateBox16_iRelease);
            map.Field(ref Sim6_GateBox17_iMotionStop);
            map.Field(ref Sim6_GateBox17_iLampTest);
            map.Field(ref Sim6_GateBox17_iRequest);
            map.Field(ref Sim6_GateBox17_iRelease);
            map.Field(ref Sim6_GateBox18_iMotionStop);
            map.Field(ref Sim6_GateBox18_iLampTest);
            map.Field(ref Sim6_GateBox18_iRequest);
            map.Field(ref Sim6_GateBox18_iRelease);
            map.Field(ref Sim6_GateBox19_iMotionStop);
            map.Field(ref Sim6_GateBox19_iLampTest);
            map.Field(ref Sim6_GateBox19_iRequest);
            map.Field(ref Sim6_GateBox19_iRelease);
            map.Field(ref Sim6_LpLHSConingOperBox_iPriMotionStop);
            map.Field(ref Sim6_LpLHSConingOperBox_iSecMotionStop);
            map.Field(ref Sim6_LpLHSConingOperBox_iT20Byps);
            map.Field(ref Sim6_LpLHSConingOperBox_iSsPadSuspend);
            map.Field(ref Sim6_LpLHSConingOperBox_iLsPadSuspend);
            map.Field(ref Sim6_LpLHSConingOperBox_iSystem);
            map.Field(ref Sim6_LpLHSConingOperBox_iNoCnfmReqd);
            map.Field(ref Sim6_LpLHSConingOperBox_i1CnfmReqd);
            map.Field(ref Sim6_LpLHSConingOperBox_i2CnfmReqd);
            map.Field(ref Sim6_LpLHSConingOperBox_iLampTest);
            map.Field(ref Sim6_LpRHSConingOperBox_iPriMotionStop);
            map.Field(ref Sim6_LpRHSConingOperBox_iSecMotionStop);
            map.Field(ref Sim6_LpRHSConingOperBox_iSsPadSuspend);
            map.Field(ref Sim6_LpRHSConingOperBox_iLsPadSuspend);
            map.Field(ref Sim6_LpRHSConingOperBox_iSystem);
            map.Field(ref Sim6_LpRHSConingOperBox_iNoCnfmReqd);
            map.Field(ref Sim6_LpRHSConingOperBox_i1CnfmReqd);
            map.Field(ref Sim6_LpRHSConingOperBox_i2CnfmReqd);
            map.Field(ref Sim6_LpRHSConingOperBox_iLampTest);
            map.Field(ref Sim6_LpLHSLsPadOperBox_iPadReady);
            map.Field(ref Sim6_LpLHSLsPadOperBox_iMotionStop);
            map.Field(ref Sim6_LpRHSLsPadOperBox_iPadReady);
            map.Field(ref Sim6_LpRHSLsPadOperBox_iMotionStop);
            map.Field(ref Sim6_LpLHSSsPadOperBox_iPadReady);
            map.Field(ref Sim6_LpLHSSsPadOperBox_iMotionStop);
            map.Field(ref Sim6_LpRHSSsPadOperBox_iPadReady);
            map.Field(ref Sim6_LpRHSSsPadOperBox_iMotionStop);
            map.Field(ref Sim6_LpLHSLsTcdsBox_iLampTest);
            map.Field(ref Sim6_LpLHSLsTcdsBox_iTcdsBypass);
            map.Field(ref Sim6_LpRHSLsTcdsBox_iLampTest);
            map.Field(ref Sim6_LpRHSLsTcdsBox_iTcdsBypass);
            map.Field(ref Sim6_LpLHSSsTcdsBox_iLampTest);
            map.Field(ref Sim6_LpLHSSsTcdsBox_iTcdsBypass);
            map.Field(ref Sim6_LpLRHSSsTcdsBox_iLampTest);
            map.Field(ref Sim6_LpRHSSsTcdsBox_iTcdsBypass);
            map.Field(ref Sim6_LpOtherBox_iClearLHSSsShelter);
            map.Field(ref Sim6_LpOtherBox_iClearRHSSsShelter);
            map.Field(ref Sim6_LpOtherBox_iClearLHSCentreShelter);
            map.Field(ref Sim6_LpOtherBox_iClearRHSCentreShelter);
            map.Field(ref Sim6_LpOtherBox_iClearLHSLsShelter);
            map.Field(ref Sim6_LpOtherBox_iClearRHSLsShelter);
            map.Field(ref Sim6_LpOtherBox_iMotionStopLHSSsShelter);
            map.Field(ref Sim6_LpOtherBox_iMotionStopCentreSsShelter);
            map.Field(ref Sim6_LpOtherBox_iMotionStopRHSSsShelter);
            map.Field(ref Sim6_LpOtherBox_iMotionStopCentreShelter);
            map.Field(ref Sim6_LpOtherBox_iMotionStopLHSLsShelter);
            map.Field(ref Sim6_LpOtherBox_iMotionStopCentreLsShelter);
            map.Field(ref Sim6_LpOtherBox_iMotionStopRHSLsShelter);
            map.Field(ref Sim6_Gate1CloseSensor);
            map.Field(ref Sim6_Gate2CloseSensor);
            map.Field(ref Sim6_Gate3CloseSensor);
            map.Field(ref Sim6_Gate4CloseSensor);
            map.Field(ref Sim6_Gate5CloseSensor);
            map.Field(ref Sim6_Gate6CloseSensor);
            map.Field(ref Sim6_Gate7CloseSensor);
            map.Field(ref Sim6_Gate8CloseSensor);
            map.Field(ref Sim6_Gate9CloseSensor);
            map.Field(ref Sim6_Gate10CloseSensor);
            map.Field(ref Sim6_Gate11CloseSensor);
            map.Field(ref Sim6_Gate12CloseSensor);
            map.Field(ref Sim6_Gate13CloseSensor);
            map.Field(ref Sim6_Gate14CloseSensor);
            map.Field(ref Sim6_Gate15CloseSensor);
            map.Field(ref Sim6_Gate16CloseSensor);
            map.Field(ref Sim6_Gate18CloseSensor);
            map.Field(ref Sim6_Gate19CloseSensor);
            map.Field(ref Sim7_LpLsPadDetSensor);
            map.Field(ref Sim7_LpSsPadDetSensor);
            map.Field(ref Sim7_LpLsLHSCntrAbsDetSensor);
            map.Field(ref Sim7_LpLsRHSCntrAbsDetSensor);
            map.Field(ref Sim7_LpSsLHSCntrAbsDetSensor);
            map.Field(ref Sim7_LpSsRHSCntrAbsDetSensor);
            map.Field(ref Sim7_LpLsHighCubeDetSensor);
            map.Field(ref Sim7_LpSsHighCubeDetSensor);
            map.Field(ref Sim7_LpLsTcdsSensor1);
            map.Field(ref Sim7_LpLsTcdsSensor2);
            map.Field(ref Sim7_LpLsTcdsSensor3);
            map.Field(ref Sim7_LpLsTcdsSensor4);
            map.Field(ref Sim7_LpLsTcdsSensor5);
            map.Field(ref Sim7_LpLsTcdsSensor6);
            map.Field(ref Sim7_LpLsTcdsSensor7);
            map.Field(ref Sim7_LpLsTcdsSensor8);
            map.Field(ref Sim7_LpSsTcdsSensor1);
            map.Field(ref Sim7_LpSsTcdsSensor2);
            map.Field(ref Sim7_LpSsTcdsSensor3);
            map.Field(ref Sim7_LpSsTcdsSensor4);
            map.Field(ref Sim7_LpSsTcdsSensor5);
            map.Field(ref Sim7_LpSsTcdsSensor6);
            map.Field(ref Sim7_LpSsTcdsSensor7);
            map.Field(ref Sim7_LpSsTcdsSensor8);
            map.Field(ref Sim7_LpLsShelterLHSOuterSensor);
            map.Field(ref Sim7_LpLsShelterLHSInnerSensor);
            map.Field(ref Sim7_LpLsShelterRHSOuterSensor);
            map.Field(ref Sim7_LpLsShelterRHSInnerSensor);
            map.Field(ref Sim7_LpMidShelterLHSOuterSensor);
            map.Field(ref Sim7_LpMidShelterLHSInnerSensor);
            map.Field(ref Sim7_LpMidShelterRHSOuterSensor);
            map.Field(ref Sim7_LpMidShelterRHSInnerSensor);
            map.Field(ref Sim7_LpSsShelterLHSOuterSensor);
            map.Field(ref Sim7_LpSsShelterLHSInnerSensor);
            map.Field(ref Sim7_LpSsShelterRHSOuterSensor);
            map.Field(ref Sim7_LpSsShelterRHSInnerSensor);
            map.Field(ref Sim6_GateBox5_iAutoPark);
            map.Field(ref Sim6_GateBox6_iAutoPark);
            map.Field(ref Sim6_GateBox7_iAutoPark);
            map.Field(ref Sim6_GateBox8_iAutoPark);
            map.Field(ref Sim6_GateBox14_iAutoPark);
            map.Field(ref Sim6_GateBox15_iAutoPark);
            map.Field(ref Sim6_GateBox16_iAutoPark);
            map.Field(ref Sim6_GateBox12_iAutoPark);
            map.Field(ref Sim6_GateBox13_iAutoPark);
            // First byte value, at 36 + 240 = 276.
            map.Field(ref Sim1_PriSprdSize);
            map.Field(ref Sim2_SecSprdSize);
            map.Field(ref Sim5_NumberSs);
            map.Field(ref Sim5_NumberMiddle);
            map.Field(ref Sim5_NumberLs);
            map.Field(ref Sim5_LpLsPadStatus);
            map.Field(ref Sim5_LpLsPadSize);
            map.Field(ref Sim5_LpLsConingStatus);
            map.Field(ref Sim5_LpLsDeConingStatus);
            map.Field(ref Sim5_LpSsPadStatus);
            map.Field(ref Sim5_LpSsPadSize);
            map.Field(ref Sim5_LpssConingStatus);
            map.Field(ref Sim5_LpSsDeConingStatus);
            // The signed bytes start at 276 + 13 = 289.
            map.Field(ref Sim9_PriHoistRef);
            map.Field(ref Sim9_PriTrolleyRef);
            map.Field(ref Sim9_SecHoistRef);
            map.Field(ref Sim9_SecTrolleyRef);
            map.Field(ref Sim9_GantryRef);
            // At 294, the last one-byte value.
            map.Field(ref SimMICode);
            // The first two-byte value, at 295.
            map.Field(ref Sim5_LpLsTwinGapDis);
            map.Field(ref Sim5_LpSsTwinGapDis);
            // Shorts from 299; CurrBay, the seventh, lands at 311.
            map.Field(ref Sim2_SecMmPos1);
            map.Field(ref Sim2_SecMmPos2);
            map.Field(ref Sim2_SecMmPos3);
            map.Field(ref Sim2_SecMmPos4);
            map.Field(ref Sim3_BoomPos);
            map.Field(ref Sim3_SecHoistPos);
            map.Field(ref CurrBay);
            // Ints from 313 to 328.
            map.Field(ref Sim3_GantryPos);
            map.Field(ref Sim3_PriHoistPos);
            map.Field(ref Sim3_PriTrolleyPos);
            map.Field(ref Sim3_SecTrolleyPos);
            // Maps the 60 profile shorts one after another from 329, so point i sits at 329 + 2 ×
            // i: point 0 at 329 and point 59 at 447 to 448.
            for (var i = 0; i < SpssProfilePoints; i++)
            {
                map.Field(ref SpssProfile[i]);
            }
        }
    }
}
