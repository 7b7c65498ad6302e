/*
 * Connects crane status and a WMS peer for the "S" role, reading the ST-prefixed fields of each
 * AccsMsg_Input_QCMS. SetCraneStatus checks every new snapshot against two earlier ones. The
 * previous snapshot (m_CraneStatus) decides which result messages to buffer, and the last snapshot
 * sent as QCOS (m_QcosStatus) anchors the movement thresholds. Received WMS messages are first
 * validated, then published and either answered (WSUP) or forwarded as ACCS tasks. The idle flag
 * and the two timestamps tie SetCraneStatus to its heartbeat and operation-status throttling
 * helpers.
 */
using System;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// WMS客户端(作为Secondary客户端)。
    /// </summary>
    internal class WmsClient_Secondary : WmsClient
    {
        /// <summary>
        /// 是否空闲状态。
        /// </summary>
        private bool m_Idle;
        /// <summary>
        /// 心跳状态上一次的更新时间。
        /// </summary>
        private DateTime m_LastHeartbeatTime;
        /// <summary>
        /// 作业状态上一次的更新时间。
        /// </summary>
        private DateTime m_LastOperationStatusTime;
        /// <summary>
        /// 上一次作业状态。
        /// </summary>
        private AccsMsg_Input_QCMS m_QcosStatus;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public WmsClient_Secondary()
        {
            // Starting non-idle means the idle cadence begins only after IdlePeriod has elapsed in
            // idle mode.
            m_Idle = false;
            // A placeholder snapshot so trigger-code computation and invalid replies have a
            // baseline before the first QCOS.
            m_QcosStatus = new AccsMsg_Input_QCMS();
        }

        /// <summary>
        /// 校验接收到的消息。
        /// </summary>
        /// <param name="receive"></param>
        protected override bool ValidateReceiveMessage(WmsMsg receive)
        {
            // 1.基础校验

            if (!receive.Validate(GlobalSettings.EqptId, "S", out var error))
            {
                // Base validation failures are reported as QCIM, and a WSJO or WSPK also receives
                // an invalid reply built from the last sent operation status.
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCIM("S", error));
                if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSJO WSJO)
                {
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSJOR_SecondaryTrolley_Invalid(WSJO, m_QcosStatus));
                }
                else if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSPK WSPK)
                {
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSPKR_SecondaryTrolley_Invalid(WSPK, m_QcosStatus));
                }

                // False tells the caller the message was rejected, after the replies above are
                // buffered.
                return false;
            }

            // 作业模式特定校验。

            if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSSM WSSM)
            {
                // A mode switch is refused unless the last status sent as QCOS shows an idle
                // auto-active mode, which may be older than the latest snapshot.
                if (m_QcosStatus == null || !Def_curr_auto_active_mode.IsIdle(m_QcosStatus.ST_QCOS_curr_auto_active_mode))
                {
                    // The refusal reports the ops_mode field with the value that was asked for.
                    m_Publisher.BufferMessage(
                        MsgUtils.CreateWmsMessage_QCIM("S",
                            receive.CreateInvalidMessage("ops_mode", WSSM.Ops_mode)));
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// 通知岸桥当前状态。
        /// </summary>
        /// <param name="status"></param>
        public override void SetCraneStatus(AccsMsg_Input_QCMS status)
        {
            // Only the first snapshot takes this path, which buffers heartbeat, QCSU and QCOS
            // without checking the connection and starts both timers.
            if (m_CraneStatus == null)
            {
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCHB("S"));
                m_LastHeartbeatTime = DateTime.Now;

                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCSU_SecondaryTrolley(status));

                // The trigger code compares against the placeholder baseline, so it has to be
                // computed before the assignment that follows.
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCOS_SecondaryTrolley(status, status.ComputeTriggerCode_SecondaryTrolley(m_QcosStatus)));
                m_QcosStatus = status;
                m_LastOperationStatusTime = DateTime.Now;

                m_CraneStatus = status;
            }
            else
            {
                // Comparisons below use the previous snapshot, because m_CraneStatus is replaced
                // only at the end, so each result goes out once per change.
                if (!string.IsNullOrEmpty(status.STR_ST_WSJOR_VALID_job_instruction_id) &&
                    !string.Equals(status.STR_ST_WSJOR_VALID_job_instruction_id, m_CraneStatus.STR_ST_WSJOR_VALID_job_instruction_id))
                {
                    // Stage 1 is required. A new valid id seen first with another stage is skipped
                    // for good, since the next snapshot's id then equals the stored one.
                    if (status.ST_WSJOR_VALID_job_exe_stage == 1)
                    {
                        Logger.Info($"Accs wsjor. valid_job_id:{status.STR_ST_WSJOR_VALID_job_instruction_id},valid_job_stage:{status.ST_WSJOR_VALID_job_exe_stage}.");
                        m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSJOR_Valid_SecondaryTrolley(status));
                    }
                }

                // Sent on a new non-empty id or on any stage change. For example, the same id
                // going from stage 1 to 2 sends, as does a stage change with an empty id.
                if ((!string.IsNullOrEmpty(status.STR_ST_WSJOR_job_instruction_id) &&
                    !string.Equals(status.STR_ST_WSJOR_job_instruction_id, m_CraneStatus.STR_ST_WSJOR_job_instruction_id)) ||
                    status.ST_WSJOR_job_exe_stage != m_CraneStatus.ST_WSJOR_job_exe_stage)
                {
                    Logger.Info($"Accs wsjor. job_id:{status.STR_ST_WSJOR_job_instruction_id},job_stage:{status.ST_WSJOR_job_exe_stage}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSJOR_SecondaryTrolley(status));
                }

                if (!string.IsNullOrEmpty(status.STR_ST_WSPKR_VALID_job_instruction_id) &&
                    !string.Equals(status.STR_ST_WSPKR_VALID_job_instruction_id, m_CraneStatus.STR_ST_WSPKR_VALID_job_instruction_id))
                {
                    Logger.Info($"Accs wspkr. job_id:{status.STR_ST_WSPKR_VALID_job_instruction_id}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSPKR_Valid_SecondaryTrolley(status));
                }

                // Zero counters are ignored: 7 to 8 sends WSLRR, but 7 to 0 does not.
                if (status.ST_WSLRR_update_id != 0 && status.ST_WSLRR_update_id != m_CraneStatus.ST_WSLRR_update_id)
                {
                    Logger.Info($"Accs wslrr. update_id:{status.ST_WSLRR_update_id}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSLRR_SecondaryTrolley(status));
                }

                if (status.ST_WSCOR_index != 0 && status.ST_WSCOR_index != m_CraneStatus.ST_WSCOR_index)
                {
                    Logger.Info($"Accs wscor. index:{status.ST_WSCOR_index}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSCOR_SecondaryTrolley(status));
                }

                // WSCOR above and QCMI here use the same non-zero-and-changed rule.
                if (status.ST_QCMI_UpdateID != 0 && status.ST_QCMI_UpdateID != m_CraneStatus.ST_QCMI_UpdateID)
                {
                    Logger.Info($"Accs qcmi. update_id:{status.ST_QCMI_UpdateID}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCMI_SecondaryTrolley(status));
                }

                // When QCOS is sent, that snapshot becomes the baseline for movement thresholds
                // and the next trigger code.
                if (NeedResponseOperationStatus(status))
                {
                    // The trigger code is computed before m_QcosStatus is overwritten.
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCOS_SecondaryTrolley(status, status.ComputeTriggerCode_SecondaryTrolley(m_QcosStatus)));
                    m_QcosStatus = status;
                    m_LastOperationStatusTime = DateTime.Now;
                }

                // Heartbeats follow their own timer but are evaluated only when a snapshot
                // arrives.
                if (NeedResponseHeartbeat())
                {
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCHB("S"));
                    m_LastHeartbeatTime = DateTime.Now;
                }

                // Kept last so every check above compared against the prior snapshot.
                m_CraneStatus = status;
            }
        }
        /// <summary>
        /// 通知CNRS结果。
        /// </summary>
        /// <param name="result"></param>
        public override void SetCnrsResult(CnrsMsg_Input_CNRSRR result)
        {
            throw new NotImplementedException("Impossible");
        }
        /// <summary>
        /// 通知CNRS状态。
        /// </summary>
        /// <param name="status"></param>
        public override void SetCnrsStatus(CnrsMsg_Input_CNRSOS status)
        {
            throw new NotImplementedException("Impossible");
        }

        /// <summary>
        /// 是否需要回复作业状态消息。
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool NeedResponseOperationStatus(AccsMsg_Input_QCMS message)
        {
            // Without a connection, neither the baseline nor the timer moves, so deltas keep
            // accumulating from the last sent status.
            if (!IsConnected())
            {
                return false;
            }

            // Movement is measured from the last QCOS rather than the previous snapshot. Steps of
            // 4 against an interval of 10 fire on the third step, when the total reaches 12.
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

            // Any difference reported by IsEqual_SecondaryTrolleyStatus also forces a send and
            // clears idle.
            if (!m_CraneStatus.IsEqual_SecondaryTrolleyStatus(message))
            {
                m_Idle = false;
                return true;
            }

            // Only unchanged snapshots get here, and whether to send depends on elapsed time.
            if (NeedResponseOperationStatus_Interval(message))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 是否需要回复心跳消息。
        /// </summary>
        /// <returns></returns>
        private bool NeedResponseHeartbeat()
        {
            if (!IsConnected())
            {
                return false;
            }

            // True when at least HeartbeatInterval seconds have passed since the last heartbeat.
            return (DateTime.Now - m_LastHeartbeatTime).TotalSeconds >= HeartbeatInterval;
        }

        /// <summary>
        /// 是否需要回复作业状态消息。
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool NeedResponseOperationStatus_Interval(AccsMsg_Input_QCMS message)
        {
            // Elapsed seconds since the last QCOS of any cause.
            var interval = (DateTime.Now - m_LastOperationStatusTime).TotalSeconds;
            // In active mode the resend period is JobActiveTimeInterval seconds.
            if (!Def_curr_auto_active_mode.IsIdle(message.ST_QCOS_curr_auto_active_mode))
            {
                m_Idle = false;
                return interval >= JobActiveTimeInterval;
            }
            else
            {
                // With IdlePeriod 5 and IdleInterval 30, an idle crane gets one send 5 s after the
                // last QCOS, which sets m_Idle, and then one every 30 s until something changes.
                if (m_Idle)
                {
                    return interval >= IdleInterval;
                }

                if (interval < IdlePeriod)
                {
                    return false;
                }

                m_Idle = true;
                return true;
            }
        }

        /// <summary>
        /// 处理接收到的消息。
        /// </summary>
        /// <param name="message"></param>
        protected override void HandleReceiveMessage(WmsMsg message)
        {
            // Each received message, including QCHBR, is published to the data center first.
            OwnerContext.CmsDatacenter.Publish(message);

            // Nothing else is done for QCHBR.
            if (message.Gtosplus_ops_body is WmsMsgBody_Input_QCHBR)
            {
                return;
            }

            if (message.Gtosplus_ops_body is WmsMsgBody_Input_WSUP WSUP)
            {
                // WSUP is answered here, with "00" when SetParameter succeeds and "01" otherwise.
                var returnCode = SetParameter(WSUP) ? "00" : "01";
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSUPR("S", returnCode));
            }
            else
            {
                // Other bodies are converted and handed to the ACCS client keyed by the
                // transaction id.
                OwnerContext.AccsClient_QCMS.SetTask(message.GetTransId(), message.Gtosplus_ops_body.CreateAccsMessage());
            }
        }
        /// <summary>
        /// 处理异常。
        /// </summary>
        /// <param name="exception"></param>
        public override bool ChannelException(Exception exception)
        {
            // These exception types are reported to the peer as QCIM and marked handled. Any other
            // exception returns false.
            if (exception is MessageInvalidException ||
                exception is ChannelHandlerException ||
                exception is DotNetty.Codecs.DecoderException ||
                exception is DotNetty.Codecs.EncoderException)
            {
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCIM("S", exception.Message));
                return true;
            }

            return false;
        }
        /// <summary>
        /// 强制发送初始化消息。
        /// </summary>
        public override void ForceSendStartupMessage()
        {
            if (!IsConnected())
            {
                return;
            }

            // A single read keeps the null check and the QCSU build on the same snapshot.
            var craneStatus = m_CraneStatus;
            // Nothing is sent until a first status exists.
            if (craneStatus == null)
            {
                return;
            }

            m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCSU_SecondaryTrolley(craneStatus));
        }
    }
}
