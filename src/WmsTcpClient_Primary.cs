/*
 * Links the primary trolley's crane status to a WMS TCP link and tags every outgoing message "P".
 * Inbound WMS messages are validated, then published to the data center. A parameter update is
 * answered here; any other body except a heartbeat reply becomes an ACCS message for the QCMS
 * client. Each status snapshot passed to SetCraneStatus is compared with the previous one to queue
 * job, lock and report replies. Operation status and heartbeat messages are paced by movement
 * thresholds and timers. The previous snapshot, the last status sent as QCOS and the idle flag
 * carry state between calls.
 */
using DotNetty.Codecs;
using DotNetty.Transport.Channels;
using System;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    class WmsTcpClient_Primary : WmsTcpClient
    {
        /// <summary>
        /// Set once the idle pacing takes over in NeedResponseOperationStatus_Interval; movement, a
        /// trolley status change or active mode clears it.
        /// </summary>
        private bool m_Idle = false;

        /// <summary>
        /// Time the last QCHB was queued; the heartbeat timer counts from here.
        /// </summary>
        private DateTime m_LastHeartbeatTime;
        /// <summary>
        /// Time the last QCOS was queued; the periodic operation status timer counts from here.
        /// </summary>
        private DateTime m_LastOperationStatusTime;

        /// <summary>
        /// Status last sent as QCOS. It starts as an empty instance so the first trigger code and
        /// the movement checks have a value to compare with. Thresholds compare against this value,
        /// not the previous snapshot, so small steps add up until one crosses a threshold.
        /// </summary>
        private AccsMsg_Input_QCMS m_QcosStatus = new AccsMsg_Input_QCMS();

        /// <summary>
        /// Checks the message against the equipment id and trolley tag "P". A failure queues a QCIM
        /// that carries the validation text and returns false. A WSSM that passes is still refused
        /// unless the last sent QCOS shows the auto mode as idle.
        /// </summary>
        protected override bool ValidateReceiveMessage(WmsMsg receive)
        {
            if (receive.Validate(GlobalSettings.EqptId, "P", out string message))
            {
                if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSSM body)
                {
                    if (m_QcosStatus == null || !Def_curr_auto_active_mode.IsIdle(m_QcosStatus.PT_QCOS_curr_auto_active_mode))
                    {
                        AddTask(MsgUtils.CreateWmsMessage_QCIM("P", receive.CreateInvalidMessage("ops_mode", body.Ops_mode)));
                        return false;
                    }
                }

                return true;
            }

            AddTask(MsgUtils.CreateWmsMessage_QCIM("P", message));

            // Job instructions and position locks also get an invalid WSJOR or WSPKR reply built
            // from the last sent status, so each of these requests receives its own answer.
            if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSJO jobInstruction)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSJOR_PrimaryTrolley_Invalid(jobInstruction, m_QcosStatus));
            }
            else if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSPK positionLocked)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSPKR_PrimaryTrolley_Invalid(positionLocked, m_QcosStatus));
            }

            return false;
        }

        /// <summary>
        /// Every received message is published first, including heartbeat replies, which need no
        /// further handling.
        /// </summary>
        protected override void OnChannelReceive(IChannelHandlerContext context, WmsMsg message)
        {
            //发布消息
            base.OwnerContext.CmsDatacenter.Publish(message);

            if (message.Gtosplus_ops_body is WmsMsgBody_Input_QCHBR)
            {
                return;
            }

            if (message.Gtosplus_ops_body is WmsMsgBody_Input_WSUP update)
            {
                // SetParameter's result maps to "00" on success and "01" on failure in the WSUPR
                // reply.
                string error = this.SetParameter(update) ? "00" : "01";
                AddTask(MsgUtils.CreateWmsMessage_WSUPR("P", error));
            }
            else
            {
                // All other bodies are converted to ACCS messages and handed to the QCMS client
                // under the message's transaction id.
                base.OwnerContext.AccsClient_QCMS.SetTask(message.GetTransId(), message.Gtosplus_ops_body.CreateAccsMessage());
            }
        }
        /// <summary>
        /// Validation, handler and codec errors get a QCIM that holds the exception text, and the
        /// method returns true; any other exception returns false.
        /// </summary>
        public override bool ChannelException(IChannelHandlerContext context, Exception exception)
        {
            if (exception is MessageInvalidException || exception is ChannelHandlerException ||
                exception is DecoderException || exception is EncoderException)
            {
                AddTask(MsgUtils.CreateWmsMessage_QCIM("P", exception.Message));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Snapshots must arrive in order. Each check compares the new status with m_CraneStatus,
        /// and that field is replaced only at the end.
        /// </summary>
        public override void SetCraneStatus(AccsMsg_Input_QCMS status)
        {
            // On the first snapshot there is nothing to compare with. The heartbeat, startup and
            // operation status messages are queued at once, and both timers start.
            if (m_CraneStatus == null)
            {
                AddTask(MsgUtils.CreateWmsMessage_QCHB("P"));
                m_LastHeartbeatTime = DateTime.Now;

                AddTask(MsgUtils.CreateWmsMessage_QCSU_PrimaryTrolley(status));
                // The trigger code is computed against the old QCOS baseline before the baseline
                // is overwritten. On the first call that baseline is the empty initial instance.
                AddTask(MsgUtils.CreateWmsMessage_QCOS_PrimaryTrolley(status, status.ComputeTriggerCode_PrimaryTrolley(m_QcosStatus)));

                m_QcosStatus = status;
                m_LastOperationStatusTime = DateTime.Now;

                m_CraneStatus = status;

                return;
            }

            // A valid WSJOR is queued only for a new, nonempty job id whose execution stage is 1.
            // A new id at any other stage sends nothing here.
            if (!string.IsNullOrEmpty(status.STR_PT_WSJOR_VALID_job_instruction_id) && !string.Equals(status.STR_PT_WSJOR_VALID_job_instruction_id, m_CraneStatus.STR_PT_WSJOR_VALID_job_instruction_id))
            {
                if (status.PT_WSJOR_VALID_job_exe_stage == 1)
                {
                    AddTask(MsgUtils.CreateWmsMessage_WSJOR_Valid_PrimaryTrolley(status));
                }
            }

            // Because && binds tighter than ||, this fires for a new nonempty job id or for any
            // stage change, even when the id is empty. For example, stage 2 going to 3 on the same
            // id queues a WSJOR.
            if (!string.IsNullOrEmpty(status.STR_PT_WSJOR_job_instruction_id) && !string.Equals(status.STR_PT_WSJOR_job_instruction_id, m_CraneStatus.STR_PT_WSJOR_job_instruction_id) || status.PT_WSJOR_job_exe_stage != m_CraneStatus.PT_WSJOR_job_exe_stage)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSJOR_PrimaryTrolley(status));
            }

            if (!string.IsNullOrEmpty(status.STR_PT_WSPKR_VALID_job_instruction_id) && !string.Equals(status.STR_PT_WSPKR_VALID_job_instruction_id, m_CraneStatus.STR_PT_WSPKR_VALID_job_instruction_id))
            {
                AddTask(MsgUtils.CreateWmsMessage_WSPKR_Valid_PrimaryTrolley(status));
            }

            // The counter checks share one rule: zero means nothing to report, and a nonzero value
            // that differs from the previous snapshot queues one report, so a repeated value is
            // not sent again.
            if (status.PT_WSLRR_update_id != 0 && status.PT_WSLRR_update_id != m_CraneStatus.PT_WSLRR_update_id)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSLRR_PrimaryTrolley(status));
            }

            if (status.PT_WSCOR_index != 0 && status.PT_WSCOR_index != m_CraneStatus.PT_WSCOR_index)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSCOR_PrimaryTrolley(status));
            }

            if (status.PT_QCMI_UpdateID != 0 && status.PT_QCMI_UpdateID != m_CraneStatus.PT_QCMI_UpdateID)
            {
                AddTask(MsgUtils.CreateWmsMessage_QCMI_PrimaryTrolley(status));
            }

            // QCIS is reported here; the secondary trolley client has no matching step.
            if (status.QCIS_UpdateId != 0 && status.QCIS_UpdateId != m_CraneStatus.QCIS_UpdateId)
            {
                AddTask(MsgUtils.CreateWmsMessage_QCIS(status));
            }

            // The QCOS baseline and its timer change only when a QCOS is actually queued.
            if (this.NeedResponseOperationStatus(status))
            {
                AddTask(MsgUtils.CreateWmsMessage_QCOS_PrimaryTrolley(status, status.ComputeTriggerCode_PrimaryTrolley(m_QcosStatus)));

                m_QcosStatus = status;
                m_LastOperationStatusTime = DateTime.Now;
            }

            // The heartbeat is only checked when a snapshot arrives, so its real spacing also
            // depends on how often statuses come in.
            if (this.NeedResponseHeartbeat())
            {
                AddTask(MsgUtils.CreateWmsMessage_QCHB("P"));
                m_LastHeartbeatTime = DateTime.Now;
            }

            // Stored last so that the comparisons above, including IsEqual_PrimaryTrolleyStatus,
            // saw the previous snapshot.
            m_CraneStatus = status;
        }

        /// <summary>
        /// Returns true only for the QCOS and QCHB transaction ids, using an exact, case-sensitive
        /// match; every other id returns false.
        /// </summary>
        protected override bool CanDiscard(WmsMsg task)
        {
            var messageType = task.GetTransId();

            return string.Equals(messageType, "QCOS", StringComparison.Ordinal) || string.Equals(messageType, "QCHB", StringComparison.Ordinal);
        }

        public override void SetCnrsResult(CnrsMsg_Input_CNRSRR result)
        {
            throw new NotImplementedException("Impossible");
        }
        public override void SetCnrsStatus(CnrsMsg_Input_CNRSOS status)
        {
            throw new NotImplementedException("Impossible");
        }

        /// <summary>
        /// Resends QCSU from the latest snapshot. Does nothing while disconnected or before the
        /// first status has arrived.
        /// </summary>
        public override void ForceSendStartupMessage()
        {
            if (!this.IsConnected())
            {
                return;
            }

            var status = m_CraneStatus;
            if (status != null)
            {
                AddTask(MsgUtils.CreateWmsMessage_QCSU_PrimaryTrolley(status));
            }
        }

        #region Needs Response Check ....
        /// <summary>
        /// Returns false while disconnected and leaves the baseline and timer untouched. Each
        /// movement check uses a strict &gt;. For example, with a GantryMovementInterval of 50 and
        /// a baseline of 100, a position of 150 sends nothing but 151 does.
        /// </summary>
        private bool NeedResponseOperationStatus(AccsMsg_Input_QCMS message)
        {
            if (!this.Connected)
            {
                return false;
            }

            if (Math.Abs(message.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position - m_QcosStatus.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position) > GantryMovementInterval)
            {
                m_Idle = false;
                return true;
            }

            if (Math.Abs(message.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position - m_QcosStatus.PT_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position) > TrolleyInterval)
            {
                m_Idle = false;
                return true;
            }

            if (Math.Abs(message.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt - m_QcosStatus.PT_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt) > HgtInterval)
            {
                m_Idle = false;
                return true;
            }

            // Apart from movement, any difference found by IsEqual_PrimaryTrolleyStatus against
            // the previous snapshot forces a send.
            if (!m_CraneStatus.IsEqual_PrimaryTrolleyStatus(message))
            {
                m_Idle = false;
                return true;
            }

            if (this.NeedResponseOperationStatus_Interval(message))
            {
                return true;
            }

            return false;
        }
        private bool NeedResponseHeartbeat()
        {
            if (!this.Connected)
            {
                return false;
            }

            return DateTime.Now.Subtract(m_LastHeartbeatTime).TotalSeconds >= HeartbeatInterval;
        }
        /// <summary>
        /// Chooses the periodic pacing. In active auto mode a QCOS goes out every
        /// JobActiveTimeInterval seconds. Once idle mode appears, one QCOS goes out after
        /// IdlePeriod seconds since the last send, and later sends are spaced by IdleInterval. For
        /// example, with IdlePeriod 10 and IdleInterval 60, sends come at 10 s and then every 60 s.
        /// </summary>
        private bool NeedResponseOperationStatus_Interval(AccsMsg_Input_QCMS message)
        {
            double timeRange = DateTime.Now.Subtract(m_LastOperationStatusTime).TotalSeconds;

            if (!Def_curr_auto_active_mode.IsIdle(message.PT_QCOS_curr_auto_active_mode))
            {
                m_Idle = false;

                return timeRange >= JobActiveTimeInterval;
            }

            if (m_Idle)
            {
                return timeRange >= IdleInterval;
            }

            if (timeRange < IdlePeriod)
            {
                return false;
            }

            // From here on, later calls use IdleInterval until movement, a status change or active
            // mode clears the flag.
            m_Idle = true;

            return true;
        }
        #endregion
    }
}
