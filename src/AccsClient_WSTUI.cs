/*
 * Holds a simulated output record for a TCP channel and keeps it up to date from two sources:
 * values forced one index at a time through SetForceData, and two TCDS sensor values taken from
 * incoming AccsMsg_Input_WSTUI messages when their command ids change. On channel activation and
 * on every response callback, a ShallowCopy of the record is taken while m_SyncRoot is held and
 * then sent on the channel after the lock is released. A received message of any other type is
 * rejected. An accepted message is first compared with the previously stored input to decide which
 * sensor fields to apply, and only then becomes the stored input. SetForceData requires a
 * connected channel and maps a numeric index to one output field, or to a group of mutually
 * exclusive flags, converting the int value to that field's type.
 */
using DotNetty.Transport.Channels;
using System;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;
using DRAVEVIA.CIU.Message.Common;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// Overrides the AccsClient channel callbacks for the WSTUI message pair: it accepts
    /// AccsMsg_Input_WSTUI and answers with AccsMsg_Output_WSTUI. Connected, Name and SendMessage,
    /// used below, are not declared in this class and come from the base type. The state lives in
    /// m_Data and m_Input, and neither is reset when the channel goes inactive, so it carries over
    /// to the next connection.
    /// </summary>
    internal class AccsClient_WSTUI : AccsClient
    {
        /// <summary>
        /// Most recent input accepted by OnChannelReceive, or null before the first one. The two
        /// NeedSet methods read it to compare command ids with the incoming message. It is replaced
        /// only after UpdateTcdsSensor has finished using the old value.
        /// </summary>
        private AccsMsg_Input_WSTUI m_Input;
        /// <summary>
        /// The one output record this client sends. The field is readonly, so the instance created
        /// in the constructor is kept for the client's lifetime and every change mutates it in
        /// place. Every write to it in this class happens while m_SyncRoot is held.
        /// </summary>
        private readonly AccsMsg_Output_WSTUI m_Data;
        /// <summary>
        /// Private lock object for m_Data. OnChannelResponse, UpdateTcdsSensor and SetForceData all
        /// lock on it, so the snapshot taken for sending can't fall in the middle of a multi-field
        /// update made by SetForceData.
        /// </summary>
        private readonly object m_SyncRoot = new object();

        /// <summary>
        /// Creates the output record with the defaults that AccsMsg_Output_WSTUI gives it. These
        /// defaults are what the peer receives on the first activation unless a forced value or a
        /// sensor update changes them first.
        /// </summary>
        public AccsClient_WSTUI()

        {
            m_Data = new AccsMsg_Output_WSTUI();
            
        }
        /// <inheritdoc />
        public override AccsMsg GetCraneStatus()
        {
            // This client type provides no crane status. Every call throws
            // NotImplementedException, so code that works with AccsClient in general must not call
            // GetCraneStatus on this subclass.
            throw new NotImplementedException("Impossible.");
        }

        /// <inheritdoc />
        protected override void OnChannelActive(IChannelHandlerContext context)
        {
            // Reuses the response path so the peer gets the current m_Data as soon as the channel
            // is up, without waiting for any input. OnChannelInactive does nothing, so m_Data
            // survives a disconnect, and a reconnect sends the values that were forced during the
            // earlier connection.
            OnChannelResponse(context);
        }

        /// <inheritdoc />
        protected override void OnChannelInactive(IChannelHandlerContext context)
        {
        }

        /// <inheritdoc />
        protected override void OnChannelReceive(IChannelHandlerContext context, AccsMsg message)
        {
            // A single pattern match both checks the type and binds input. A null message also
            // fails the match, so null and every other AccsMsg type raise MessageInvalidException
            // and leave m_Data and m_Input unchanged.
            if (message is not AccsMsg_Input_WSTUI input)
            {
                throw new MessageInvalidException("Not accs message of Input_WSTUI.");
            }

            // This must run before m_Input is replaced, because the NeedSet checks compare the new
            // ids with the previous message. If the two lines were swapped, every message after
            // the first would be compared with itself, and no sensor value would be applied again.
            UpdateTcdsSensor(input);

            // The message is stored whether or not a sensor was applied, so the next message is
            // always compared with the latest one, including a message whose id was 0.
            m_Input = input;
        }

        /// <inheritdoc />
        protected override void OnChannelResponse(IChannelHandlerContext context)
        {
            AccsMsg_Output_WSTUI output;
            // Only the copy is taken under the lock. SendMessage runs after the lock is released,
            // so a slow send doesn't block SetForceData or UpdateTcdsSensor. The object sent is
            // the result of ShallowCopy, not m_Data itself.
            lock (m_SyncRoot)
            {
                output = m_Data.ShallowCopy();
            }
            SendMessage(context, output);
        }

        /// <summary>
        /// Applies the two TCDS sensor values from an input message to m_Data, each only when its
        /// own command id is new. The LS and SS parts are checked and locked separately, so a send
        /// that runs between them can carry the new LS value together with the old SS value.
        /// </summary>
        private void UpdateTcdsSensor(AccsMsg_Input_WSTUI message)
        {
            // The decision reads only m_Input and the message, so it is made outside the lock. The
            // lock is held just for the write into m_Data.
            if (this.NeedSetLpLsTcdsSensor(message))
            {
                lock (m_SyncRoot)
                {
                    m_Data.SetLpLsTcdsSensor(message.LpLsTcdsSensor);
                }
            }

            // This check is independent of the LS check, so a message can update LS only, SS only,
            // both, or neither.
            if (this.NeedSetLpSsTcdsSensor(message))
            {
                lock (m_SyncRoot)
                {
                    m_Data.SetLpSsTcdsSensor(message.LpSsTcdsSensor);
                }
            }
        }

        /// <summary>
        /// Decides from the command id alone, never from the sensor value. An id of 0 is never
        /// applied. A non-zero id is applied on the first message (m_Input is null) or when it
        /// differs from the stored id. Example: with 7 stored, an incoming 7 gives false and an
        /// incoming 8 gives true. An incoming 0 gives false, and because 0 is then stored, a
        /// following 7 gives true again.
        /// </summary>
        private bool NeedSetLpLsTcdsSensor(AccsMsg_Input_WSTUI message)
        {
            if (message.LpLsTcdsSensorCmdId == 0)
            {
                return false;
            }

            // Equal ids count as the same command, so a message that repeats the id with a
            // different LpLsTcdsSensor value is ignored for this field.
            if (m_Input is not null && message.LpLsTcdsSensorCmdId == m_Input.LpLsTcdsSensorCmdId)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same rule as NeedSetLpLsTcdsSensor to the SS id, which is tracked
        /// separately. Example: with LS 4 and SS 9 stored, an incoming LS 4 and SS 10 updates SS
        /// only.
        /// </summary>
        private bool NeedSetLpSsTcdsSensor(AccsMsg_Input_WSTUI message)
        {
            if (message.LpSsTcdsSensorCmdId == 0)
            {
                return false;
            }

            if (m_Input is not null && message.LpSsTcdsSensorCmdId == m_Input.LpSsTcdsSensorCmdId)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置强制数据值
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <exception cref="ChannelNotActiveException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public void SetForceData(short index, int value)
        {
            // This check happens before the lock is taken. When the client is not connected, the
            // method throws ChannelNotActiveException naming the client and m_Data does not
            // change. A disconnect just after this check does not stop the write below.
            if (!Connected)
            {
                throw new ChannelNotActiveException("Tcp client of " + Name + " is not connected.");
            }
            // The whole index dispatch runs under m_SyncRoot, so a grouped selector that writes
            // two or three fields reaches OnChannelResponse as one change. Each matching branch
            // returns at once. If a conversion or a value check throws, the lock statement still
            // releases the monitor, and the field being set keeps its old value.
            lock(m_SyncRoot)
            {
                // Exact indices are tested one by one in source order. No exact index below falls
                // between 20024 and 20083, the range handled by the last branch. A new exact index
                // inside that range must be placed before the range branch, or it will never be
                // reached.
                if (index == 20001)
                {
                    // Convert.ToBoolean on an int gives false for 0 and true for any other value,
                    // so 1, -1 and 5 all set the flag. Every boolean branch below follows this
                    // rule.
                    this.m_Data.PriSprdSimSendCmd1 = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20006)
                {
                    this.m_Data.SecSprdSimSendCmd2 = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20016)
                {
                    this.m_Data.PosSimSendCmd3 = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20023)
                {
                    this.m_Data.SpssProfileSimSendCmd4 = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20084)
                {
                    this.m_Data.LpStatusSimSendCmd5 = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20200)
                {
                    // BoxSimEnable6, LpSensorSimEnable7 and ExceptionSimEnable8 are plain flags,
                    // like the send commands above. Setting one does not change any other field.
                    this.m_Data.BoxSimEnable6 = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20098)
                {
                    this.m_Data.LpSensorSimEnable7 = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20135)
                {
                    this.m_Data.ExceptionSimEnable8 = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20150)
                {
                    this.m_Data.CmsManualOperationCmd9 = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20163)
                {
                    // WstEnable and QcInPos are written directly as flags, with no check against
                    // other fields.
                    this.m_Data.WstEnable = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20164)
                {
                    this.m_Data.QcInPos = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20002)
                {
                    // The Sim1_ locked, unlocked and landed flags are independent. Setting
                    // Sim1_PriSprdLocked to true leaves Sim1_PriSprdUnlocked as it was, unlike the
                    // grouped selectors from 15301 onward, which clear their partner flags.
                    this.m_Data.Sim1_PriSprdLocked = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20003)
                {
                    this.m_Data.Sim1_PriSprdUnlocked = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20004)
                {
                    this.m_Data.Sim1_PriSprdLanded = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20151)
                {
                    // The Sim9_ primary lock, unlock and fault reset commands are also separate
                    // flags. Each keeps the written value until another SetForceData call changes
                    // it.
                    this.m_Data.Sim9_PriSprdLockCmd = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20152)
                {
                    this.m_Data.Sim9_PriSprdUnlockCmd = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20167)
                {
                    this.m_Data.Sim9_PriFaultReset = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20007)
                {
                    // The secondary spreader flags mirror the primary ones above, with
                    // Sim2_SecMmHome added. Each is written on its own.
                    this.m_Data.Sim2_SecSprdLocked = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20008)
                {
                    this.m_Data.Sim2_SecSprdUnlocked = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20009)
                {
                    this.m_Data.Sim2_SecSprdLanded = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20010)
                {
                    this.m_Data.Sim2_SecMmHome = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20155)
                {
                    this.m_Data.Sim9_SecSprdLockCmd = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20156)
                {
                    this.m_Data.Sim9_SecSprdUnlockCmd = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20165)
                {
                    this.m_Data.Sim9_SecFaultRese = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20136)
                {
                    // The Sim8_ flags are independent booleans, and each index sets exactly one
                    // field.
                    this.m_Data.Sim8_GantryNeighbourBayTooNear = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20137)
                {
                    this.m_Data.Sim8_TrolleyNeighbourRowTooNear = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20138)
                {
                    this.m_Data.Sim8_TarPosCheckedAsIdeal = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20139)
                {
                    this.m_Data.Sim8_TarPosCheckedAsIdeal15cmTroGanDir = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20140)
                {
                    this.m_Data.Sim8_PriHoistEccentricLoad = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20141)
                {
                    this.m_Data.Sim8_GantryLeftAntiCollision = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20142)
                {
                    this.m_Data.Sim8_GantryRightAntiCollision = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20143)
                {
                    this.m_Data.Sim8_NoLandSignal = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20145)
                {
                    // Sim9_SetSafeHeight, Sim9_SemiAutoStart and Sim9_AutoScanStart keep the
                    // written value until another call changes them.
                    this.m_Data.Sim9_SetSafeHeight = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20146)
                {
                    this.m_Data.Sim9_SemiAutoStart = Convert.ToBoolean(value);
                    return;
                }
                if (index == 20147)
                {
                    this.m_Data.Sim9_AutoScanStart = Convert.ToBoolean(value);
                    return;
                }
                if (index == 15301)
                {
                    // Two-way selector. A value of 0 makes Sim6_SelSecRemote_09F01 true and
                    // Sim6_SelSecLros_09F01 false, and 1 does the reverse, so exactly one of the
                    // pair is true after any accepted call. Any other value, such as 2 or -1,
                    // throws ArgumentOutOfRangeException carrying the index and value, before
                    // either flag is written.
                    if (value == 0)
                    {
                        this.m_Data.Sim6_SelSecRemote_09F01 = true;
                        this.m_Data.Sim6_SelSecLros_09F01 = false;
                        return;
                    }
                    if (value != 1)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Invalid value. {0}-{1}.", index, value));
                    }
                    this.m_Data.Sim6_SelSecRemote_09F01 = false;
                    this.m_Data.Sim6_SelSecLros_09F01 = true;
                    return;
                }
                else if (index == 16455)
                {
                    // Three-way selector. A value of 0 sets only Sim6_iPriMaintSw_09F01, 1 sets
                    // only Sim6_iPriOpSw_09F01, and 2 sets only Sim6_iPriEopSw_09F01; the other
                    // two are cleared each time. Example: value 1 gives false, true, false. Values
                    // outside 0 to 2 throw ArgumentOutOfRangeException before any of the three
                    // fields is touched.
                    if (value == 0)
                    {
                        this.m_Data.Sim6_iPriMaintSw_09F01 = true;
                        this.m_Data.Sim6_iPriOpSw_09F01 = false;
                        this.m_Data.Sim6_iPriEopSw_09F01 = false;
                        return;
                    }
                    if (value == 1)
                    {
                        this.m_Data.Sim6_iPriMaintSw_09F01 = false;
                        this.m_Data.Sim6_iPriOpSw_09F01 = true;
                        this.m_Data.Sim6_iPriEopSw_09F01 = false;
                        return;
                    }
                    if (value != 2)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Invalid value. {0}-{1}.", index, value));
                    }
                    this.m_Data.Sim6_iPriMaintSw_09F01 = false;
                    this.m_Data.Sim6_iPriOpSw_09F01 = false;
                    this.m_Data.Sim6_iPriEopSw_09F01 = true;
                    return;
                }
                else if (index == 16283)
                {
                    if (value == 0)
                    {
                        // Uses the same three-way mapping as 16455, applied to the Sec switch
                        // fields. The primary switch fields are not affected.
                        this.m_Data.Sim6_iSecMaintSw_09F01 = true;
                        this.m_Data.Sim6_iSecOpSw_09F01 = false;
                        this.m_Data.Sim6_iSecEopSw_09F01 = false;
                        return;
                    }
                    if (value == 1)
                    {
                        this.m_Data.Sim6_iSecMaintSw_09F01 = false;
                        this.m_Data.Sim6_iSecOpSw_09F01 = true;
                        this.m_Data.Sim6_iSecEopSw_09F01 = false;
                        return;
                    }
                    if (value != 2)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Invalid value. {0}-{1}.", index, value));
                    }
                    this.m_Data.Sim6_iSecMaintSw_09F01 = false;
                    this.m_Data.Sim6_iSecOpSw_09F01 = false;
                    this.m_Data.Sim6_iSecEopSw_09F01 = true;
                    return;
                }
                else if (index == 20144)
                {
                    // Sim6_ControlOn is a single flag and is not part of the selector groups
                    // around it.
                    this.m_Data.Sim6_ControlOn = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 15306)
                {
                    if (value == 0)
                    {
                        // Here the value order does not follow the field order. A value of 0
                        // selects Sim6_SelPriRemote_09F01, 1 selects Sim6_SelPriCabin_09F01, and 2
                        // selects Sim6_SelPriLros_09F01, so choosing Cabin takes 1, not 0. The
                        // unselected fields are cleared, and any other value throws without
                        // writing anything.
                        this.m_Data.Sim6_SelPriCabin_09F01 = false;
                        this.m_Data.Sim6_SelPriRemote_09F01 = true;
                        this.m_Data.Sim6_SelPriLros_09F01 = false;
                        return;
                    }
                    if (value == 1)
                    {
                        this.m_Data.Sim6_SelPriCabin_09F01 = true;
                        this.m_Data.Sim6_SelPriRemote_09F01 = false;
                        this.m_Data.Sim6_SelPriLros_09F01 = false;
                        return;
                    }
                    if (value != 2)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Invalid value. {0}-{1}.", index, value));
                    }
                    this.m_Data.Sim6_SelPriCabin_09F01 = false;
                    this.m_Data.Sim6_SelPriRemote_09F01 = false;
                    this.m_Data.Sim6_SelPriLros_09F01 = true;
                    return;
                }
                else if (index == 15297)
                {
                    if (value == 0)
                    {
                        // This group is also out of field order. A value of 0 selects
                        // Sim6_PriOptPath, 1 selects Sim6_PriClrPath, and 2 selects
                        // Sim6_PriMaxPath. The unselected two are cleared, and other values throw
                        // without writing anything.
                        this.m_Data.Sim6_PriClrPath = false;
                        this.m_Data.Sim6_PriOptPath = true;
                        this.m_Data.Sim6_PriMaxPath = false;
                        return;
                    }
                    if (value == 1)
                    {
                        this.m_Data.Sim6_PriClrPath = true;
                        this.m_Data.Sim6_PriOptPath = false;
                        this.m_Data.Sim6_PriMaxPath = false;
                        return;
                    }
                    if (value != 2)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Invalid value. {0}-{1}.", index, value));
                    }
                    this.m_Data.Sim6_PriClrPath = false;
                    this.m_Data.Sim6_PriOptPath = false;
                    this.m_Data.Sim6_PriMaxPath = true;
                    return;
                }
                else if (index == 15305)
                {
                    if (value == 0)
                    {
                        // Uses the same 0, 1, 2 mapping to OptPath, ClrPath and MaxPath as 15297,
                        // applied to the Sec fields.
                        this.m_Data.Sim6_SecClrPath = false;
                        this.m_Data.Sim6_SecOptPath = true;
                        this.m_Data.Sim6_SecMaxPath = false;
                        return;
                    }
                    if (value == 1)
                    {
                        this.m_Data.Sim6_SecClrPath = true;
                        this.m_Data.Sim6_SecOptPath = false;
                        this.m_Data.Sim6_SecMaxPath = false;
                        return;
                    }
                    if (value != 2)
                    {
                        throw new ArgumentOutOfRangeException(string.Format("Invalid value. {0}-{1}.", index, value));
                    }
                    this.m_Data.Sim6_SecClrPath = false;
                    this.m_Data.Sim6_SecOptPath = false;
                    this.m_Data.Sim6_SecMaxPath = true;
                    return;
                }
                else if (index == 16920)
                {
                    // Gate box inputs start here. Each index sets one MotionStop, LampTest,
                    // Request or Release flag of one box. The four flags of a box are written
                    // independently, so Request and Release can both be true if both are forced.
                    this.m_Data.Sim6_GateBox1_1_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16921)
                {
                    this.m_Data.Sim6_GateBox1_1_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16922)
                {
                    this.m_Data.Sim6_GateBox1_1_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16923)
                {
                    this.m_Data.Sim6_GateBox1_1_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17120)
                {
                    // GateBox1_2 has its own indices and flags, and is independent of GateBox1_1.
                    this.m_Data.Sim6_GateBox1_2_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17121)
                {
                    this.m_Data.Sim6_GateBox1_2_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17122)
                {
                    this.m_Data.Sim6_GateBox1_2_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17123)
                {
                    this.m_Data.Sim6_GateBox1_2_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16924)
                {
                    this.m_Data.Sim6_GateBox2_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16925)
                {
                    this.m_Data.Sim6_GateBox2_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16911)
                {
                    this.m_Data.Sim6_GateBox2_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16927)
                {
                    this.m_Data.Sim6_GateBox2_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16930)
                {
                    // GateBox3_1 and GateBox3_2 are separate boxes with separate flags, like
                    // GateBox1_1 and GateBox1_2.
                    this.m_Data.Sim6_GateBox3_1_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16931)
                {
                    this.m_Data.Sim6_GateBox3_1_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16932)
                {
                    this.m_Data.Sim6_GateBox3_1_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16933)
                {
                    this.m_Data.Sim6_GateBox3_1_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17124)
                {
                    this.m_Data.Sim6_GateBox3_2_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17125)
                {
                    this.m_Data.Sim6_GateBox3_2_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17126)
                {
                    this.m_Data.Sim6_GateBox3_2_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17127)
                {
                    this.m_Data.Sim6_GateBox3_2_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16934)
                {
                    this.m_Data.Sim6_GateBox4_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16935)
                {
                    this.m_Data.Sim6_GateBox4_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16936)
                {
                    this.m_Data.Sim6_GateBox4_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16937)
                {
                    this.m_Data.Sim6_GateBox4_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16940)
                {
                    this.m_Data.Sim6_GateBox5_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16941)
                {
                    this.m_Data.Sim6_GateBox5_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16942)
                {
                    this.m_Data.Sim6_GateBox5_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16943)
                {
                    this.m_Data.Sim6_GateBox5_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16951)
                {
                    this.m_Data.Sim6_GateBox6_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16952)
                {
                    this.m_Data.Sim6_GateBox6_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16953)
                {
                    this.m_Data.Sim6_GateBox6_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16954)
                {
                    this.m_Data.Sim6_GateBox6_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17130)
                {
                    this.m_Data.Sim6_GateBox7_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17131)
                {
                    this.m_Data.Sim6_GateBox7_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17132)
                {
                    this.m_Data.Sim6_GateBox7_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17133)
                {
                    this.m_Data.Sim6_GateBox7_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17141)
                {
                    this.m_Data.Sim6_GateBox8_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17142)
                {
                    this.m_Data.Sim6_GateBox8_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17143)
                {
                    this.m_Data.Sim6_GateBox8_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17144)
                {
                    this.m_Data.Sim6_GateBox8_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 15570)
                {
                    this.m_Data.Sim6_GateBox9_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 15571)
                {
                    this.m_Data.Sim6_GateBox9_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 15572)
                {
                    this.m_Data.Sim6_GateBox9_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 15573)
                {
                    this.m_Data.Sim6_GateBox9_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14580)
                {
                    // GateBox12 to GateBox19 follow the same four-flag pattern. Their AutoPark
                    // flags, where they exist, are set by separate indices further down.
                    this.m_Data.Sim6_GateBox12_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14581)
                {
                    this.m_Data.Sim6_GateBox12_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14582)
                {
                    this.m_Data.Sim6_GateBox12_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14583)
                {
                    this.m_Data.Sim6_GateBox12_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14591)
                {
                    this.m_Data.Sim6_GateBox13_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14592)
                {
                    this.m_Data.Sim6_GateBox13_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14593)
                {
                    this.m_Data.Sim6_GateBox13_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14594)
                {
                    this.m_Data.Sim6_GateBox13_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14602)
                {
                    this.m_Data.Sim6_GateBox14_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14603)
                {
                    this.m_Data.Sim6_GateBox14_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14604)
                {
                    this.m_Data.Sim6_GateBox14_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14605)
                {
                    this.m_Data.Sim6_GateBox14_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14850)
                {
                    this.m_Data.Sim6_GateBox15_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14851)
                {
                    this.m_Data.Sim6_GateBox15_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14852)
                {
                    this.m_Data.Sim6_GateBox15_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14853)
                {
                    this.m_Data.Sim6_GateBox15_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14861)
                {
                    this.m_Data.Sim6_GateBox16_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14862)
                {
                    this.m_Data.Sim6_GateBox16_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14863)
                {
                    this.m_Data.Sim6_GateBox16_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14864)
                {
                    this.m_Data.Sim6_GateBox16_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 12870)
                {
                    this.m_Data.Sim6_GateBox17_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 12871)
                {
                    this.m_Data.Sim6_GateBox17_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 12872)
                {
                    this.m_Data.Sim6_GateBox17_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 12873)
                {
                    this.m_Data.Sim6_GateBox17_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14770)
                {
                    this.m_Data.Sim6_GateBox18_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14771)
                {
                    this.m_Data.Sim6_GateBox18_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14772)
                {
                    this.m_Data.Sim6_GateBox18_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14773)
                {
                    this.m_Data.Sim6_GateBox18_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14774)
                {
                    this.m_Data.Sim6_GateBox19_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14775)
                {
                    this.m_Data.Sim6_GateBox19_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14776)
                {
                    this.m_Data.Sim6_GateBox19_iRequest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14777)
                {
                    this.m_Data.Sim6_GateBox19_iRelease = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17323)
                {
                    // LHS coning box flags. Their indices, between 17320 and 17332, are not in
                    // field order and have gaps, so locate a field by its index rather than by the
                    // entries next to it.
                    this.m_Data.Sim6_LpLHSConingOperBox_iPriMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17320)
                {
                    this.m_Data.Sim6_LpLHSConingOperBox_iSecMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17332)
                {
                    this.m_Data.Sim6_LpLHSConingOperBox_iT20Byps = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17327)
                {
                    this.m_Data.Sim6_LpLHSConingOperBox_iSsPadSuspend = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17324)
                {
                    this.m_Data.Sim6_LpLHSConingOperBox_iLsPadSuspend = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17322)
                {
                    this.m_Data.Sim6_LpLHSConingOperBox_iSystem = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17325)
                {
                    this.m_Data.Sim6_LpLHSConingOperBox_iNoCnfmReqd = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17326)
                {
                    this.m_Data.Sim6_LpLHSConingOperBox_i1CnfmReqd = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17330)
                {
                    this.m_Data.Sim6_LpLHSConingOperBox_i2CnfmReqd = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17321)
                {
                    this.m_Data.Sim6_LpLHSConingOperBox_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17334)
                {
                    // The RHS coning box flags use their own indices and do not affect the LHS
                    // box.
                    this.m_Data.Sim6_LpRHSConingOperBox_iPriMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17335)
                {
                    this.m_Data.Sim6_LpRHSConingOperBox_iSecMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17336)
                {
                    this.m_Data.Sim6_LpRHSConingOperBox_iSsPadSuspend = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17337)
                {
                    this.m_Data.Sim6_LpRHSConingOperBox_iLsPadSuspend = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17340)
                {
                    this.m_Data.Sim6_LpRHSConingOperBox_iSystem = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17342)
                {
                    this.m_Data.Sim6_LpRHSConingOperBox_iNoCnfmReqd = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17343)
                {
                    this.m_Data.Sim6_LpRHSConingOperBox_i1CnfmReqd = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17354)
                {
                    this.m_Data.Sim6_LpRHSConingOperBox_i2CnfmReqd = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17341)
                {
                    this.m_Data.Sim6_LpRHSConingOperBox_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17344)
                {
                    // Pad operation boxes. Each of the four boxes has a PadReady flag and a
                    // MotionStop flag, and each flag is set by its own index.
                    this.m_Data.Sim6_LpLHSLsPadOperBox_iPadReady = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17345)
                {
                    this.m_Data.Sim6_LpLHSLsPadOperBox_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17346)
                {
                    this.m_Data.Sim6_LpRHSLsPadOperBox_iPadReady = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17347)
                {
                    this.m_Data.Sim6_LpRHSLsPadOperBox_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17350)
                {
                    this.m_Data.Sim6_LpLHSSsPadOperBox_iPadReady = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17351)
                {
                    this.m_Data.Sim6_LpLHSSsPadOperBox_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17352)
                {
                    this.m_Data.Sim6_LpRHSSsPadOperBox_iPadReady = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17353)
                {
                    this.m_Data.Sim6_LpRHSSsPadOperBox_iMotionStop = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17420)
                {
                    // TCDS boxes. Each box has a LampTest flag and a TcdsBypass flag. These fields
                    // are separate from the Sim7_ TCDS sensor flags further down.
                    this.m_Data.Sim6_LpLHSLsTcdsBox_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17421)
                {
                    this.m_Data.Sim6_LpLHSLsTcdsBox_iTcdsBypass = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17422)
                {
                    this.m_Data.Sim6_LpRHSLsTcdsBox_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17423)
                {
                    this.m_Data.Sim6_LpRHSLsTcdsBox_iTcdsBypass = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17424)
                {
                    this.m_Data.Sim6_LpLHSSsTcdsBox_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17425)
                {
                    this.m_Data.Sim6_LpLHSSsTcdsBox_iTcdsBypass = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17434)
                {
                    this.m_Data.Sim6_LpLRHSSsTcdsBox_iLampTest = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17435)
                {
                    this.m_Data.Sim6_LpRHSSsTcdsBox_iTcdsBypass = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17440)
                {
                    // LpOtherBox clear-shelter flags, one per side and position, each written
                    // independently.
                    this.m_Data.Sim6_LpOtherBox_iClearLHSSsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17443)
                {
                    this.m_Data.Sim6_LpOtherBox_iClearRHSSsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17441)
                {
                    this.m_Data.Sim6_LpOtherBox_iClearLHSCentreShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17444)
                {
                    this.m_Data.Sim6_LpOtherBox_iClearRHSCentreShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17442)
                {
                    this.m_Data.Sim6_LpOtherBox_iClearLHSLsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17445)
                {
                    this.m_Data.Sim6_LpOtherBox_iClearRHSLsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17360)
                {
                    // LpOtherBox motion-stop flags, one per shelter. Writing one leaves the clear
                    // flags above unchanged.
                    this.m_Data.Sim6_LpOtherBox_iMotionStopLHSSsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17361)
                {
                    this.m_Data.Sim6_LpOtherBox_iMotionStopCentreSsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17362)
                {
                    this.m_Data.Sim6_LpOtherBox_iMotionStopRHSSsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17363)
                {
                    this.m_Data.Sim6_LpOtherBox_iMotionStopCentreShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17364)
                {
                    this.m_Data.Sim6_LpOtherBox_iMotionStopLHSLsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17365)
                {
                    this.m_Data.Sim6_LpOtherBox_iMotionStopCentreLsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17366)
                {
                    this.m_Data.Sim6_LpOtherBox_iMotionStopRHSLsShelter = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16970)
                {
                    // Gate close sensor flags, one field per gate, set independently of the gate
                    // box inputs.
                    this.m_Data.Sim6_Gate1CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16971)
                {
                    this.m_Data.Sim6_Gate2CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16972)
                {
                    this.m_Data.Sim6_Gate3CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16973)
                {
                    this.m_Data.Sim6_Gate4CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16974)
                {
                    this.m_Data.Sim6_Gate5CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16975)
                {
                    this.m_Data.Sim6_Gate6CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17154)
                {
                    this.m_Data.Sim6_Gate7CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17156)
                {
                    this.m_Data.Sim6_Gate8CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 15564)
                {
                    this.m_Data.Sim6_Gate9CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 15565)
                {
                    this.m_Data.Sim6_Gate10CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 12816)
                {
                    this.m_Data.Sim6_Gate11CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14613)
                {
                    this.m_Data.Sim6_Gate12CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 11860)
                {
                    this.m_Data.Sim6_Gate13CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14615)
                {
                    this.m_Data.Sim6_Gate14CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14874)
                {
                    this.m_Data.Sim6_Gate15CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14876)
                {
                    this.m_Data.Sim6_Gate16CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14730)
                {
                    this.m_Data.Sim6_Gate18CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14731)
                {
                    this.m_Data.Sim6_Gate19CloseSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20099)
                {
                    // The Sim7_ sensor flags occupy the contiguous indices 20099 to 20134, in the
                    // order shown below, and each index sets one field.
                    this.m_Data.Sim7_LpLsPadDetSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20100)
                {
                    this.m_Data.Sim7_LpSsPadDetSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20101)
                {
                    this.m_Data.Sim7_LpLsLHSCntrAbsDetSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20102)
                {
                    this.m_Data.Sim7_LpLsRHSCntrAbsDetSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20103)
                {
                    this.m_Data.Sim7_LpSsLHSCntrAbsDetSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20104)
                {
                    this.m_Data.Sim7_LpSsRHSCntrAbsDetSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20105)
                {
                    this.m_Data.Sim7_LpLsHighCubeDetSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20106)
                {
                    this.m_Data.Sim7_LpSsHighCubeDetSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20107)
                {
                    // The eight LpLs TCDS sensor flags use 20107 to 20114, so sensor n has index
                    // 20106 + n. For example, sensor 5 is 20111.
                    this.m_Data.Sim7_LpLsTcdsSensor1 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20108)
                {
                    this.m_Data.Sim7_LpLsTcdsSensor2 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20109)
                {
                    this.m_Data.Sim7_LpLsTcdsSensor3 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20110)
                {
                    this.m_Data.Sim7_LpLsTcdsSensor4 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20111)
                {
                    this.m_Data.Sim7_LpLsTcdsSensor5 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20112)
                {
                    this.m_Data.Sim7_LpLsTcdsSensor6 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20113)
                {
                    this.m_Data.Sim7_LpLsTcdsSensor7 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20114)
                {
                    this.m_Data.Sim7_LpLsTcdsSensor8 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20115)
                {
                    // The LpSs set follows at 20115 to 20122, so sensor n has index 20114 + n. For
                    // example, sensor 3 is 20117.
                    this.m_Data.Sim7_LpSsTcdsSensor1 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20116)
                {
                    this.m_Data.Sim7_LpSsTcdsSensor2 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20117)
                {
                    this.m_Data.Sim7_LpSsTcdsSensor3 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20118)
                {
                    this.m_Data.Sim7_LpSsTcdsSensor4 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20119)
                {
                    this.m_Data.Sim7_LpSsTcdsSensor5 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20120)
                {
                    this.m_Data.Sim7_LpSsTcdsSensor6 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20121)
                {
                    this.m_Data.Sim7_LpSsTcdsSensor7 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20122)
                {
                    this.m_Data.Sim7_LpSsTcdsSensor8 = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20123)
                {
                    // The shelter sensors run from 20123 to 20134 in Ls, Mid, Ss order. Within
                    // each group the order is LHS outer, LHS inner, RHS outer, RHS inner.
                    this.m_Data.Sim7_LpLsShelterLHSOuterSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20124)
                {
                    this.m_Data.Sim7_LpLsShelterLHSInnerSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20125)
                {
                    this.m_Data.Sim7_LpLsShelterRHSOuterSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20126)
                {
                    this.m_Data.Sim7_LpLsShelterRHSInnerSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20127)
                {
                    this.m_Data.Sim7_LpMidShelterLHSOuterSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20128)
                {
                    this.m_Data.Sim7_LpMidShelterLHSInnerSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20129)
                {
                    this.m_Data.Sim7_LpMidShelterRHSOuterSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20130)
                {
                    this.m_Data.Sim7_LpMidShelterRHSInnerSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20131)
                {
                    this.m_Data.Sim7_LpSsShelterLHSOuterSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20132)
                {
                    this.m_Data.Sim7_LpSsShelterLHSInnerSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20133)
                {
                    this.m_Data.Sim7_LpSsShelterRHSOuterSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20134)
                {
                    this.m_Data.Sim7_LpSsShelterRHSInnerSensor = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16950)
                {
                    // AutoPark flags exist only for the gate boxes listed here. Each index sets
                    // that box's flag alone, and the box's other four flags are left unchanged.
                    this.m_Data.Sim6_GateBox5_iAutoPark = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 16961)
                {
                    this.m_Data.Sim6_GateBox6_iAutoPark = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17140)
                {
                    this.m_Data.Sim6_GateBox7_iAutoPark = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 17151)
                {
                    this.m_Data.Sim6_GateBox8_iAutoPark = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14612)
                {
                    this.m_Data.Sim6_GateBox14_iAutoPark = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14860)
                {
                    this.m_Data.Sim6_GateBox15_iAutoPark = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14871)
                {
                    this.m_Data.Sim6_GateBox16_iAutoPark = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14590)
                {
                    this.m_Data.Sim6_GateBox12_iAutoPark = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 14601)
                {
                    this.m_Data.Sim6_GateBox13_iAutoPark = Convert.ToBoolean(value);
                    return;
                }
                else if (index == 20005)
                {
                    // Byte fields. Convert.ToByte accepts 0 to 255. Example: 12 is stored as 12,
                    // while 256 or -1 throws OverflowException. In that case the field keeps its
                    // old value, and the lock is released as the exception leaves.
                    this.m_Data.Sim1_PriSprdSize = Convert.ToByte(value);
                    return;
                }
                else if (index == 20011)
                {
                    this.m_Data.Sim2_SecSprdSize = Convert.ToByte(value);
                    return;
                }
                else if (index == 20085)
                {
                    // The Sim5_ count, status and size fields below use the same byte conversion
                    // and the same 0 to 255 range.
                    this.m_Data.Sim5_NumberSs = Convert.ToByte(value);
                    return;
                }
                else if (index == 20086)
                {
                    this.m_Data.Sim5_NumberMiddle = Convert.ToByte(value);
                    return;
                }
                else if (index == 20087)
                {
                    this.m_Data.Sim5_NumberLs = Convert.ToByte(value);
                    return;
                }
                else if (index == 20088)
                {
                    this.m_Data.Sim5_LpLsPadStatus = Convert.ToByte(value);
                    return;
                }
                else if (index == 20089)
                {
                    this.m_Data.Sim5_LpLsPadSize = Convert.ToByte(value);
                    return;
                }
                else if (index == 20090)
                {
                    this.m_Data.Sim5_LpLsConingStatus = Convert.ToByte(value);
                    return;
                }
                else if (index == 20091)
                {
                    this.m_Data.Sim5_LpLsDeConingStatus = Convert.ToByte(value);
                    return;
                }
                else if (index == 20092)
                {
                    this.m_Data.Sim5_LpSsPadStatus = Convert.ToByte(value);
                    return;
                }
                else if (index == 20093)
                {
                    this.m_Data.Sim5_LpSsPadSize = Convert.ToByte(value);
                    return;
                }
                else if (index == 20094)
                {
                    this.m_Data.Sim5_LpssConingStatus = Convert.ToByte(value);
                    return;
                }
                else if (index == 20095)
                {
                    this.m_Data.Sim5_LpSsDeConingStatus = Convert.ToByte(value);
                    return;
                }
                else if (index == 20159)
                {
                    // Signed byte fields. Convert.ToSByte accepts -128 to 127, so -100 is stored,
                    // while 200 throws OverflowException and nothing is written.
                    this.m_Data.Sim9_PriHoistRef = Convert.ToSByte(value);
                    return;
                }
                else if (index == 20160)
                {
                    this.m_Data.Sim9_PriTrolleyRef = Convert.ToSByte(value);
                    return;
                }
                else if (index == 20161)
                {
                    this.m_Data.Sim9_SecHoistRef = Convert.ToSByte(value);
                    return;
                }
                else if (index == 20162)
                {
                    this.m_Data.Sim9_SecTrolleyRef = Convert.ToSByte(value);
                    return;
                }
                else if (index == 20166)
                {
                    this.m_Data.Sim9_GantryRef = Convert.ToSByte(value);
                    return;
                }
                else if (index == 20168)
                {
                    // SimMICode is a byte field, so the 0 to 255 range applies.
                    this.m_Data.SimMICode = Convert.ToByte(value);
                    return;
                }
                else if (index == 20096)
                {
                    // Convert.ToUInt16 accepts 0 to 65535. A value of 1500 is stored, while 70000
                    // or -1 throws OverflowException.
                    this.m_Data.Sim5_LpLsTwinGapDis = Convert.ToUInt16(value);
                    return;
                }
                else if (index == 20097)
                {
                    this.m_Data.Sim5_LpSsTwinGapDis = Convert.ToUInt16(value);
                    return;
                }
                else if (index == 20012)
                {
                    // Int16 fields. Convert.ToInt16 accepts -32768 to 32767, so -400 is stored and
                    // -40000 throws OverflowException.
                    this.m_Data.Sim2_SecMmPos1 = Convert.ToInt16(value);
                    return;
                }
                else if (index == 20013)
                {
                    this.m_Data.Sim2_SecMmPos2 = Convert.ToInt16(value);
                    return;
                }
                else if (index == 20014)
                {
                    this.m_Data.Sim2_SecMmPos3 = Convert.ToInt16(value);
                    return;
                }
                else if (index == 20015)
                {
                    this.m_Data.Sim2_SecMmPos4 = Convert.ToInt16(value);
                    return;
                }
                else if (index == 20017)
                {
                    this.m_Data.Sim3_BoomPos = Convert.ToInt16(value);
                    return;
                }
                else if (index == 20018)
                {
                    this.m_Data.Sim3_SecHoistPos = Convert.ToInt16(value);
                    return;
                }
                else if (index == 20148)
                {
                    // CurrBay uses the same Int16 conversion and range as the positions above.
                    this.m_Data.CurrBay = Convert.ToInt16(value);
                    return;
                }
                else if (index == 20019)
                {
                    // These four positions take the int directly, so every value is stored with no
                    // conversion or range check.
                    this.m_Data.Sim3_GantryPos = value;
                    return;
                }
                else if (index == 20020)
                {
                    this.m_Data.Sim3_PriHoistPos = value;
                    return;
                }
                else if (index == 20021)
                {
                    this.m_Data.Sim3_PriTrolleyPos = value;
                    return;
                }
                else if (index == 20022)
                {
                    this.m_Data.Sim3_SecTrolleyPos = value;
                    return;
                }
                else if (index > 20023 && index < 20084)
                {
                    // Covers 20024 through 20083, since both comparisons are strict. That is 60
                    // indices, mapped to profile slots 0 to 59 by subtracting 20024. Examples:
                    // 20024 goes to slot 0, 20050 to slot 26, and 20083 to slot 59. The short cast
                    // cannot overflow, but the value must fit Int16 or Convert throws. 20023 and
                    // 20084 have their own exact branches above.
                    this.m_Data.SetSpssProfile((short)(index - 20024), Convert.ToInt16(value));
                    return;
                }
                // Reached only when no branch matched. The lock is released as the exception
                // leaves and m_Data is unchanged. Example: 20200 is handled above, but 20201, or
                // any negative index, ends here.
                throw new NotSupportedException(string.Format("Not support setting index of {0} now.", index));
            }
        }
    }
}
