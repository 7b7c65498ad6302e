/*
 * Links the secondary trolley's crane status to a WMS TCP link and tags every outgoing message
 * "S". Incoming WMS traffic is validated and published. A parameter update is answered with a
 * WSUPR; other bodies except heartbeat replies are forwarded to the QCMS client as ACCS messages.
 * Each status snapshot is compared with the previous one to queue job, lock, correction and
 * indication replies from the ST fields. QCOS is paced by thresholds measured from the last sent
 * status, and QCHB by a timer. Unlike the primary client, it never forwards QCIS.
 */
using DotNetty.Codecs;
using DotNetty.Transport.Channels;
using System;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    class WmsTcpClient_Secondary : WmsTcpClient
    {
        /// <summary>
        /// Marks that idle pacing is active; it is cleared by movement, a secondary trolley status
        /// change or active mode.
        /// </summary>
        private bool m_Idle = false;

        /// <summary>
        /// Start of the heartbeat timer, reset whenever a QCHB is queued.
        /// </summary>
        private DateTime m_LastHeartbeatTime;
        /// <summary>
        /// Start of the periodic QCOS timer, reset whenever a QCOS is queued.
        /// </summary>
        private DateTime m_LastOperationStatusTime;

        /// <summary>
        /// Baseline of the last sent QCOS. It starts empty so the first trigger code and the
        /// distance checks have a value to compare with.
        /// </summary>
        private AccsMsg_Input_QCMS m_QcosStatus = new AccsMsg_Input_QCMS();

        /// <summary>
        /// Validates against the equipment id and trolley tag "S", and queues a QCIM with the
        /// failure text. A valid WSSM is refused while the last sent secondary trolley status shows
        /// a non-idle auto mode.
        /// </summary>
        protected override bool ValidateReceiveMessage(WmsMsg receive)
        {
            if (receive.Validate(GlobalSettings.EqptId, "S", out string message))
            {
                if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSSM body)
                {
                    if (m_QcosStatus == null || !Def_curr_auto_active_mode.IsIdle(m_QcosStatus.ST_QCOS_curr_auto_active_mode))
                    {
                        AddTask(MsgUtils.CreateWmsMessage_QCIM("S", receive.CreateInvalidMessage("ops_mode", body.Ops_mode)));

                        return false;
                    }
                }

                return true;
            }

            AddTask(MsgUtils.CreateWmsMessage_QCIM("S", message));

            // A failed job instruction or position lock also gets a matching invalid reply, built
            // from the last sent status.
            if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSJO jobInstruction)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSJOR_SecondaryTrolley_Invalid(jobInstruction, m_QcosStatus));
            }
            else if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSPK positionLocked)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSPKR_SecondaryTrolley_Invalid(positionLocked, m_QcosStatus));
            }

            return false;
        }

        /// <summary>
        /// Publishes before dispatch, so heartbeat replies are still published even though they are
        /// not forwarded.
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
                // "00" means SetParameter succeeded and "01" means it failed.
                string error = this.SetParameter(update) ? "00" : "01";
                AddTask(MsgUtils.CreateWmsMessage_WSUPR("S", error));
            }
            else
            {
                // The body is converted to an ACCS message and passed on with the transaction id
                // as its key.
                base.OwnerContext.AccsClient_QCMS.SetTask(message.GetTransId(), message.Gtosplus_ops_body.CreateAccsMessage());
            }
        }
        /// <summary>
        /// Only validation, handler and codec errors are answered with a QCIM and reported as
        /// handled; anything else returns false.
        /// </summary>
        public override bool ChannelException(IChannelHandlerContext context, Exception exception)
        {
            if (exception is MessageInvalidException || exception is ChannelHandlerException
                || exception is DecoderException || exception is EncoderException)
            {
                AddTask(MsgUtils.CreateWmsMessage_QCIM("S", exception.Message));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the incoming snapshot with m_CraneStatus, so the order of the steps matters:
        /// that field is overwritten only after every check has run.
        /// </summary>
        public override void SetCraneStatus(AccsMsg_Input_QCMS status)
        {
            // The first snapshot skips the comparisons, queues QCHB, QCSU and QCOS immediately,
            // and starts both timers.
            if (m_CraneStatus == null)
            {
                AddTask(MsgUtils.CreateWmsMessage_QCHB("S"));
                m_LastHeartbeatTime = DateTime.Now;

                AddTask(MsgUtils.CreateWmsMessage_QCSU_SecondaryTrolley(status));
                // The trigger code compares the new status with the prior QCOS baseline, which on
                // the first call is the empty initial instance.
                AddTask(MsgUtils.CreateWmsMessage_QCOS_SecondaryTrolley(status, status.ComputeTriggerCode_SecondaryTrolley(m_QcosStatus)));

                m_QcosStatus = status;
                m_LastOperationStatusTime = DateTime.Now;

                m_CraneStatus = status;

                return;
            }

            // Requires both a new nonempty id and execution stage 1; the same id seen again queues
            // nothing.
            if (!string.IsNullOrEmpty(status.STR_ST_WSJOR_VALID_job_instruction_id) && !string.Equals(status.STR_ST_WSJOR_VALID_job_instruction_id, m_CraneStatus.STR_ST_WSJOR_VALID_job_instruction_id))
            {
                if (status.ST_WSJOR_VALID_job_exe_stage == 1)
                {
                    AddTask(MsgUtils.CreateWmsMessage_WSJOR_Valid_SecondaryTrolley(status));
                }
            }

            // Evaluated as (new nonempty id) or (stage changed). A stage change alone, even with
            // an empty id, queues a WSJOR.
            if (!string.IsNullOrEmpty(status.STR_ST_WSJOR_job_instruction_id) && !string.Equals(status.STR_ST_WSJOR_job_instruction_id, m_CraneStatus.STR_ST_WSJOR_job_instruction_id) || status.ST_WSJOR_job_exe_stage != m_CraneStatus.ST_WSJOR_job_exe_stage)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSJOR_SecondaryTrolley(status));
            }

            if (!string.IsNullOrEmpty(status.STR_ST_WSPKR_VALID_job_instruction_id) && !string.Equals(status.STR_ST_WSPKR_VALID_job_instruction_id, m_CraneStatus.STR_ST_WSPKR_VALID_job_instruction_id))
            {
                AddTask(MsgUtils.CreateWmsMessage_WSPKR_Valid_SecondaryTrolley(status));
            }

            // A zero counter is ignored; any nonzero change from the previous snapshot queues
            // exactly one report.
            if (status.ST_WSLRR_update_id != 0 && status.ST_WSLRR_update_id != m_CraneStatus.ST_WSLRR_update_id)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSLRR_SecondaryTrolley(status));
            }

            if (status.ST_WSCOR_index != 0 && status.ST_WSCOR_index != m_CraneStatus.ST_WSCOR_index)
            {
                AddTask(MsgUtils.CreateWmsMessage_WSCOR_SecondaryTrolley(status));
            }

            if (status.ST_QCMI_UpdateID != 0 && status.ST_QCMI_UpdateID != m_CraneStatus.ST_QCMI_UpdateID)
            {
                AddTask(MsgUtils.CreateWmsMessage_QCMI_SecondaryTrolley(status));
            }

            // When a QCOS is queued, the baseline and timer move forward, so the distance checks
            // restart from this status.
            if (this.NeedResponseOperationStatus(status))
            {
                AddTask(MsgUtils.CreateWmsMessage_QCOS_SecondaryTrolley(status, status.ComputeTriggerCode_SecondaryTrolley(m_QcosStatus)));

                m_QcosStatus = status;
                m_LastOperationStatusTime = DateTime.Now;
            }

            // Checked only on snapshot arrival, so heartbeats cannot go out faster than statuses
            // arrive.
            if (this.NeedResponseHeartbeat())
            {
                AddTask(MsgUtils.CreateWmsMessage_QCHB("S"));
                m_LastHeartbeatTime = DateTime.Now;
            }

            // Updated after NeedResponseOperationStatus, whose IsEqual_SecondaryTrolleyStatus
            // check needs the previous snapshot.
            m_CraneStatus = status;
        }

        /// <summary>
        /// QCOS and QCHB are the only transaction ids that answer true, matched with ordinal
        /// comparison.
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
        /// Re-queues QCSU from the newest snapshot when connected; it is a no-op before any status
        /// has been received.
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
                AddTask(MsgUtils.CreateWmsMessage_QCSU_SecondaryTrolley(status));
            }
        }

        #region Needs Response Check ....
        /// <summary>
        /// Returns false without side effects when disconnected. Gantry, trolley and spreader
        /// height are each compared with the last sent QCOS using a strict &gt;, so a distance
        /// exactly equal to the interval does not trigger a send.
        /// </summary>
        private bool NeedResponseOperationStatus(AccsMsg_Input_QCMS message)
        {
            if (!this.Connected)
            {
                return false;
            }

            if (Math.Abs(message.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position - m_QcosStatus.ST_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position) > GantryMovementInterval)
            {
                m_Idle = false;
                return true;
            }

            if (Math.Abs(message.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position - m_QcosStatus.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position) > TrolleyInterval)
            {
                m_Idle = false;
                return true;
            }

            if (Math.Abs(message.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt - m_QcosStatus.ST_QCOS_QCMI_WSJOR_WSPKR_landside_spr_SprdHgt) > HgtInterval)
            {
                m_Idle = false;
                return true;
            }

            // A secondary trolley status difference from the previous snapshot forces a send, even
            // without movement.
            if (!m_CraneStatus.IsEqual_SecondaryTrolleyStatus(message))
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
        /// In active mode a send is due every JobActiveTimeInterval seconds. In idle mode the
        /// client first waits IdlePeriod seconds since the last send, sends once, and then spaces
        /// sends by IdleInterval until something clears m_Idle.
        /// </summary>
        private bool NeedResponseOperationStatus_Interval(AccsMsg_Input_QCMS message)
        {
            double timeRange = DateTime.Now.Subtract(m_LastOperationStatusTime).TotalSeconds;

            if (!Def_curr_auto_active_mode.IsIdle(message.ST_QCOS_curr_auto_active_mode))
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

            // This switch to IdleInterval pacing lasts until movement, a status change or active
            // mode clears the flag.
            m_Idle = true;

            return true;
        }
        #endregion
    }
}
