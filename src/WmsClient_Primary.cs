/*
 * Bridges crane status and a WMS peer for the "P" role. SetCraneStatus receives successive
 * AccsMsg_Input_QCMS snapshots and compares each one with two earlier snapshots. m_CraneStatus
 * holds the previous snapshot, and m_QcosStatus holds the last one buffered as QCOS. From these
 * comparisons it buffers result, operation-status and heartbeat messages on m_Publisher. Incoming
 * WMS messages pass through ValidateReceiveMessage and then HandleReceiveMessage, which publishes
 * them and either answers WSUP itself or forwards the converted body to the ACCS client. The idle
 * flag and the two timestamps are shared between SetCraneStatus and its throttling helpers.
 */
using System;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// WMS客户端(作为Primary客户端)。
    /// </summary>
    internal class WmsClient_Primary : WmsClient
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
        public WmsClient_Primary()
        {
            // The idle flag starts cleared, so once the mode turns idle the code first waits
            // IdlePeriod before it moves to the slower IdleInterval cadence.
            m_Idle = false;
            // An empty snapshot instead of null lets the invalid-reply builders and the first
            // trigger-code computation run before any QCOS has been sent.
            m_QcosStatus = new AccsMsg_Input_QCMS();
        }

        /// <summary>
        /// 校验接收到的消息。
        /// </summary>
        /// <param name="receive"></param>
        protected override bool ValidateReceiveMessage(WmsMsg receive)
        {
            // 1.基础校验

            if (!receive.Validate(GlobalSettings.EqptId, "P", out var error))
            {
                // A failed base validation always reports the error text as QCIM. WSJO and WSPK
                // also get an invalid reply built from the last status sent as QCOS.
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCIM("P", error));
                if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSJO WSJO)
                {
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSJOR_PrimaryTrolley_Invalid(WSJO, m_QcosStatus));
                }
                else if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSPK WSPK)
                {
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSPKR_PrimaryTrolley_Invalid(WSPK, m_QcosStatus));
                }

                // Returning false reports the message as invalid to the caller, after the replies
                // above have been buffered.
                return false;
            }

            // 作业模式特定校验。

            if (receive.Gtosplus_ops_body is WmsMsgBody_Input_WSSM WSSM)
            {
                // A WSSM is accepted only while the auto-active mode in the last status sent as
                // QCOS is idle. That status can lag the newest snapshot when no QCOS was sent for
                // it.
                if (m_QcosStatus == null || !Def_curr_auto_active_mode.IsIdle(m_QcosStatus.PT_QCOS_curr_auto_active_mode))
                {
                    // The rejection names the ops_mode field and echoes the requested value inside
                    // a QCIM.
                    m_Publisher.BufferMessage(
                        MsgUtils.CreateWmsMessage_QCIM("P",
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
            // m_CraneStatus is null only before the first snapshot. That call sends heartbeat,
            // QCSU and QCOS with no IsConnected check and seeds both timestamps.
            if (m_CraneStatus == null)
            {
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCHB("P"));
                m_LastHeartbeatTime = DateTime.Now;

                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCSU_PrimaryTrolley(status));

                // The trigger code is computed against the old m_QcosStatus (the empty initial
                // instance), so it must run before the next line replaces it.
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCOS_PrimaryTrolley(status, status.ComputeTriggerCode_PrimaryTrolley(m_QcosStatus)));
                m_QcosStatus = status;
                m_LastOperationStatusTime = DateTime.Now;

                m_CraneStatus = status;
            }
            else
            {
                // Each block below compares with the previous snapshot, which stays in
                // m_CraneStatus until the last line, so a result is buffered once per change
                // rather than once per snapshot.
                if (!string.IsNullOrEmpty(status.STR_PT_WSJOR_VALID_job_instruction_id) &&
                    !string.Equals(status.STR_PT_WSJOR_VALID_job_instruction_id, m_CraneStatus.STR_PT_WSJOR_VALID_job_instruction_id))
                {
                    // A new valid WSJOR id is reported only when its stage is 1. If the id first
                    // arrives with another stage it is never sent for that id, because later
                    // snapshots then match the stored id.
                    if (status.PT_WSJOR_VALID_job_exe_stage == 1)
                    {
                        Logger.Info($"Accs wsjor. valid_job_id:{status.STR_PT_WSJOR_VALID_job_instruction_id},valid_job_stage:{status.PT_WSJOR_VALID_job_exe_stage}.");
                        m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSJOR_Valid_PrimaryTrolley(status));
                    }
                }

                // The plain WSJOR fires on a new non-empty id or on any stage change. For example,
                // the same id moving from stage 2 to 3 triggers it, and so does a stage change
                // while the id is empty.
                if ((!string.IsNullOrEmpty(status.STR_PT_WSJOR_job_instruction_id) &&
                    !string.Equals(status.STR_PT_WSJOR_job_instruction_id, m_CraneStatus.STR_PT_WSJOR_job_instruction_id)) ||
                    status.PT_WSJOR_job_exe_stage != m_CraneStatus.PT_WSJOR_job_exe_stage)
                {
                    Logger.Info($"Accs wsjor. job_id:{status.STR_PT_WSJOR_job_instruction_id},job_stage:{status.PT_WSJOR_job_exe_stage}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSJOR_PrimaryTrolley(status));
                }

                if (!string.IsNullOrEmpty(status.STR_PT_WSPKR_VALID_job_instruction_id) &&
                    !string.Equals(status.STR_PT_WSPKR_VALID_job_instruction_id, m_CraneStatus.STR_PT_WSPKR_VALID_job_instruction_id))
                {
                    Logger.Info($"Accs wspkr. job_id:{status.STR_PT_WSPKR_VALID_job_instruction_id}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSPKR_Valid_PrimaryTrolley(status));
                }

                // Update counters use 0 as "nothing": a change from 5 to 6 sends WSLRR, while a
                // drop from 5 to 0 sends nothing.
                if (status.PT_WSLRR_update_id != 0 && status.PT_WSLRR_update_id != m_CraneStatus.PT_WSLRR_update_id)
                {
                    Logger.Info($"Accs wslrr. update_id:{status.PT_WSLRR_update_id}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSLRR_PrimaryTrolley(status));
                }

                if (status.PT_WSCOR_index != 0 && status.PT_WSCOR_index != m_CraneStatus.PT_WSCOR_index)
                {
                    Logger.Info($"Accs wscor. index:{status.PT_WSCOR_index}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSCOR_PrimaryTrolley(status));
                }

                // QCMI, and QCIS below, follow the same rule: non-zero and different from the
                // previous snapshot.
                if (status.PT_QCMI_UpdateID != 0 && status.PT_QCMI_UpdateID != m_CraneStatus.PT_QCMI_UpdateID)
                {
                    Logger.Info($"Accs qcmi. update_id:{status.PT_QCMI_UpdateID}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCMI_PrimaryTrolley(status));
                }

                if (status.QCIS_UpdateId != 0 && status.QCIS_UpdateId != m_CraneStatus.QCIS_UpdateId)
                {
                    Logger.Info($"Accs qcis. update_id:{status.QCIS_UpdateId}.");
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCIS(status));
                }

                // QCOS is throttled, and the snapshot sent becomes the baseline for later position
                // and trigger-code comparisons.
                if (NeedResponseOperationStatus(status))
                {
                    // As on the first call, the trigger code is computed before m_QcosStatus is
                    // replaced.
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCOS_PrimaryTrolley(status, status.ComputeTriggerCode_PrimaryTrolley(m_QcosStatus)));
                    m_QcosStatus = status;
                    m_LastOperationStatusTime = DateTime.Now;
                }

                // The heartbeat is independent of other traffic but is checked only when a
                // snapshot arrives.
                if (NeedResponseHeartbeat())
                {
                    m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCHB("P"));
                    m_LastHeartbeatTime = DateTime.Now;
                }

                // Stored last so every comparison above saw the previous snapshot.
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
            // While disconnected, no QCOS goes out and the baseline is kept, so position deltas
            // are later measured from the last status sent.
            if (!IsConnected())
            {
                return false;
            }

            // Positions are compared with the last sent QCOS, not the previous snapshot, so slow
            // drift adds up. Moves of 3 per snapshot against an interval of 10 trigger on the
            // fourth snapshot, when the total reaches 12.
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

            // Any other difference from the previous snapshot, as judged by
            // IsEqual_PrimaryTrolleyStatus, also forces a send and leaves the idle state.
            if (!m_CraneStatus.IsEqual_PrimaryTrolleyStatus(message))
            {
                m_Idle = false;
                return true;
            }

            // Reached only when nothing moved or changed, so the timed cadence decides.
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

            // True once HeartbeatInterval seconds or more have passed since the last heartbeat
            // buffered.
            return (DateTime.Now - m_LastHeartbeatTime).TotalSeconds >= HeartbeatInterval;
        }

        /// <summary>
        /// 是否需要回复作业状态消息。
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool NeedResponseOperationStatus_Interval(AccsMsg_Input_QCMS message)
        {
            // Seconds since the last QCOS, whatever triggered that send.
            var interval = (DateTime.Now - m_LastOperationStatusTime).TotalSeconds;
            // While the mode is active, QCOS repeats every JobActiveTimeInterval seconds.
            if (!Def_curr_auto_active_mode.IsIdle(message.PT_QCOS_curr_auto_active_mode))
            {
                m_Idle = false;
                return interval >= JobActiveTimeInterval;
            }
            else
            {
                // Idle handling has two phases. With IdlePeriod 10 and IdleInterval 60, the first
                // unchanged send comes 10 s after the previous QCOS and sets m_Idle. After that,
                // sends come every 60 s until movement, a status difference or an active mode
                // clears m_Idle.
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
            // Every received message, heartbeat replies included, is published to the data center
            // before dispatch.
            OwnerContext.CmsDatacenter.Publish(message);

            // A QCHBR needs no further action.
            if (message.Gtosplus_ops_body is WmsMsgBody_Input_QCHBR)
            {
                return;
            }

            if (message.Gtosplus_ops_body is WmsMsgBody_Input_WSUP WSUP)
            {
                // WSUP is handled locally, and the parameter result is answered as "00" on success
                // or "01" on failure.
                var returnCode = SetParameter(WSUP) ? "00" : "01";
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSUPR("P", returnCode));
            }
            else
            {
                // All other bodies become an ACCS message queued on the ACCS client under the
                // message's transaction id.
                OwnerContext.AccsClient_QCMS.SetTask(message.GetTransId(), message.Gtosplus_ops_body.CreateAccsMessage());
            }
        }
        /// <summary>
        /// 处理异常。
        /// </summary>
        /// <param name="exception"></param>
        public override bool ChannelException(Exception exception)
        {
            // These four exception kinds are answered with a QCIM carrying the exception message
            // and reported as handled. Any other exception returns false and is left to the
            // caller.
            if (exception is MessageInvalidException ||
                exception is ChannelHandlerException ||
                exception is DotNetty.Codecs.DecoderException ||
                exception is DotNetty.Codecs.EncoderException)
            {
                m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCIM("P", exception.Message));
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

            // Reading the field once means the null check and the send use the same snapshot, even
            // if SetCraneStatus replaces it in between.
            var craneStatus = m_CraneStatus;
            // Before the first snapshot there is no status to report, so nothing is sent.
            if (craneStatus == null)
            {
                return;
            }

            m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCSU_PrimaryTrolley(craneStatus));
        }
    }
}
