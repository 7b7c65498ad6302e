/*
 * Lashing-platform client that turns crane and recognition updates into outgoing WMS messages and
 * forwards incoming WMS messages to the ACCS side. SetCraneStatus compares each new status with
 * the previous one and buffers a message only on the transitions it watches; the first status
 * instead sends the startup set of LPHB, LPSU and LPOS. It also records container landings on the
 * two PlatformContainer pads ("1" and "2"), sends heartbeats when they are due and calls
 * CheckLpcrr. A landing leaves its pad waiting for a CNRSRR result. SetCnrsResult answers that
 * wait with an LPCRR, while CheckLpcrr sends a dummy LPCRR once LpcrrTimeout passes, and both
 * change pad state under m_LpcrrLocker.
 */
using System;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;
using DotNetty.Codecs;

namespace DRAVEVIA.CIU.Contexts
{
    internal class WmsClient_Platform : WmsClient
    {
        #region Parameters

        /// <summary>
        /// Holds container heights and the recognition and operation state; later messages get a
        /// DeepCopy, but the startup LPOS is given this instance itself.
        /// </summary>
        private readonly CnrsStatus m_CnrsStatus;
        /// <summary>
        /// Time the last LPHB was buffered, set on the first status and on each later heartbeat.
        /// </summary>
        private DateTime m_HeartbeatTime;

        /// <summary>
        /// Figure order from crane main trolley to ground(1-9).
        /// </summary>
        private readonly PlatformContainer m_Seaside = new PlatformContainer {Landing_pad_id = "1"};

        /// <summary>
        /// Figure order from crane main trolley to ground(1-9).
        /// </summary>
        private readonly PlatformContainer m_Landside = new PlatformContainer {Landing_pad_id = "2"};

        /// <summary>
        /// Guards the response-state changes that SetCnrsResult and CheckLpcrr make on both pads.
        /// </summary>
        private readonly object m_LpcrrLocker = new object();

        #endregion

        #region LifeCircle

        public WmsClient_Platform()
        {
            this.m_CnrsStatus = new CnrsStatus();
        }

        #endregion

        protected override bool ValidateReceiveMessage(WmsMsg receive)
        {
            string resultBuffer;
            // Checks against GlobalSettings.EqptId with an empty second argument; on failure the
            // text returned in resultBuffer is sent back in a QCIM reply with "S".
            var validate = receive.Validate(GlobalSettings.EqptId, string.Empty, out resultBuffer);

            if (!validate)
            {
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCIM("S", resultBuffer));
                return false;
            }

            return true;
        }

        public override void SetCraneStatus(AccsMsg_Input_QCMS status)
        {
            // Heights are stored before anything else, so the first status also updates them.
            this.m_CnrsStatus.SetCntrHeight(status.LPOS_LPUCCS_landing_pad_info_ls_cntr_height,
                status.LPOS_LPUCCS_landing_pad_info_ss_cntr_height);

            // With no previous status there is nothing to compare, so the startup messages go out
            // in the order LPHB, LPSU, LPOS and all edge checks are skipped.
            if (this.m_CraneStatus == null) //Send startup lashing_platform
            {
                //Send LPHB
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPHB());
                this.m_HeartbeatTime = DateTime.Now;
                
                //Send LPSU
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPSU());

                //Send LPOS
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPOS(status, this.m_CnrsStatus));

                this.m_CraneStatus = status;

                return;
            }

            //Job status report
            if (status.WSUPPR_UpdateId != 0 && status.WSUPPR_UpdateId != this.m_CraneStatus.WSUPPR_UpdateId)
            {
                this.Logger.Info($"Accs wsuppr. update_id:{status.WSUPPR_UpdateId}.");
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSUPPR(JobStatusCode.Format(status.WSUPPR_update_param_st_c)));
            }

            //Reset recognize result when target on crane warning land.
            if (this.m_CraneStatus.LPOS_landing_pad_info_ls_pad_detected_i == 1 &&
                status.LPOS_landing_pad_info_ls_pad_detected_i != 1)
            {
                this.m_CnrsStatus.ResetRecognizeResult_Landside();
            }
            if (this.m_CraneStatus.LPOS_landing_pad_info_ss_pad_detected_i == 1 &&
                status.LPOS_landing_pad_info_ss_pad_detected_i != 1)
            {
                this.m_CnrsStatus.ResetRecognizeResult_Seaside();
            }

            //Send LPUSS
            if (this.m_CraneStatus.LPOS_LPUSS_landing_pad_info_ls_suspend_i != 1 &&
                status.LPOS_LPUSS_landing_pad_info_ls_suspend_i == 1)
            {
                this.Logger.Info($"Accs lpuss. ls_suspend_i:{status.LPOS_LPUSS_landing_pad_info_ls_suspend_i}.");
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPUSS_ls(status, this.m_CnrsStatus.DeepCopy()));
            }
            if (this.m_CraneStatus.LPOS_LPUSS_landing_pad_info_ss_suspend_i != 1 &&
                status.LPOS_LPUSS_landing_pad_info_ss_suspend_i == 1)
            {
                this.Logger.Info($"Accs lpuss. ss_suspend_i:{status.LPOS_LPUSS_landing_pad_info_ss_suspend_i}.");
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPUSS_ss(status, this.m_CnrsStatus.DeepCopy()));
            }

            //Send lpucc - start butt container
            if (this.m_CraneStatus.LPOS_LPUCCS_landing_pad_info_ls_coning_status != 2 &&
                status.LPOS_LPUCCS_landing_pad_info_ls_coning_status == 2)
            {
                this.Logger.Info($"Accs lpuccs. ls_coning_status:{status.LPOS_LPUCCS_landing_pad_info_ls_coning_status}.");
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPUCCS_Landside(status, "C"));
            }
            if (this.m_CraneStatus.LPOS_LPUCCS_landing_pad_info_ls_deconing_status != 2 &&
                status.LPOS_LPUCCS_landing_pad_info_ls_deconing_status == 2)
            {
                this.Logger.Info($"Accs lpuccs. ls_deconing_status:{status.LPOS_LPUCCS_landing_pad_info_ls_deconing_status}.");
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPUCCS_Landside(status, "D"));
            }
            if (this.m_CraneStatus.LPOS_LPUCCS_landing_pad_info_ss_coning_status != 2 &&
                status.LPOS_LPUCCS_landing_pad_info_ss_coning_status == 2)
            {
                this.Logger.Info($"Accs lpuccs. ss_coning_status:{status.LPOS_LPUCCS_landing_pad_info_ss_coning_status}.");
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPUCCS_Seaside(status, "C"));
            }
            if (this.m_CraneStatus.LPOS_LPUCCS_landing_pad_info_ss_deconing_status != 2 &&
                status.LPOS_LPUCCS_landing_pad_info_ss_deconing_status == 2)
            {
                this.Logger.Info($"Accs lpuccs. ss_deconing_status:{status.LPOS_LPUCCS_landing_pad_info_ss_deconing_status}.");
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPUCCS_Seaside(status, "D"));
            }

            //Calc landed count
            if (status.PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i == 1 &&
                status.PT_QCOS_landside_spr_spr_land == 1 &&
                this.m_CraneStatus.PT_QCOS_landside_spr_spr_land == 2)
            {
                if (ByteUtils.GetBit2(status.AtPad, 0))
                {
                    this.m_Seaside.MainTrolleyGround(status.PT_QCOS_WSJOR_curr_lift_type_c,
                        status.PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size,
                        status.LPOS_LPUCCS_landing_pad_info_ss_cntr_height,
                        this.Logger);
                }
                if (ByteUtils.GetBit2(status.AtPad, 1))
                {
                    this.m_Landside.MainTrolleyGround(status.PT_QCOS_WSJOR_curr_lift_type_c,
                        status.PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size,
                        status.LPOS_LPUCCS_landing_pad_info_ls_cntr_height,
                        this.Logger);
                }
            }

            // Same landing check for the ST spreader, using bits 2 and 3 of AtPad and
            // PortalTrolleyGround.
            if (status.ST_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i == 1 &&
                status.ST_QCOS_landside_spr_spr_land == 1 &&
                this.m_CraneStatus.ST_QCOS_landside_spr_spr_land == 2)
            {
                if (ByteUtils.GetBit2(status.AtPad, 2))
                {
                    this.m_Seaside.PortalTrolleyGround(status.ST_QCOS_WSJOR_curr_lift_type_c,
                        status.ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size,
                        status.LPOS_LPUCCS_landing_pad_info_ss_cntr_height,
                        this.Logger);
                }
                if (ByteUtils.GetBit2(status.AtPad, 3))
                {
                    this.m_Landside.PortalTrolleyGround(status.ST_QCOS_WSJOR_curr_lift_type_c,
                        status.ST_QCOS_QCMI_WSJOR_landside_spr_spreader_size,
                        status.LPOS_LPUCCS_landing_pad_info_ls_cntr_height,
                        this.Logger);
                }
            }

            //Send LPOS
            if (!this.m_CraneStatus.IsEqual_LashingPlatformStatus(status))
            {
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPOS(status, this.m_CnrsStatus.DeepCopy()));
            }

            //Check lphbr timeout
            if (this.NeedResponseHeartbeat())
            {
                //Send LPHB
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPHB());

                this.m_HeartbeatTime = DateTime.Now;
            }

            //Check lpcrr timeout
            this.CheckLpcrr();

            // Stored last so that every comparison above sees the previous status.
            this.m_CraneStatus = status;
        }

        private bool NeedResponseHeartbeat()
        {
            if (!this.IsConnected())
            {
                return false;
            }

            // Measured in seconds; for example, with an interval of 50 an LPHB goes out on the
            // first connected update 50 or more seconds after the last one. While disconnected the
            // time is not refreshed, so one is sent on the first update after reconnecting.
            return (DateTime.Now - this.m_HeartbeatTime).TotalSeconds >= this.HeartbeatInterval;
        }

        public override void SetCnrsStatus(CnrsMsg_Input_CNRSOS status)
        {
            // Operation status is stored even before any crane status, but LPOS needs a crane
            // status to build from.
            this.m_CnrsStatus.SetOperationStatus(status);

            if (this.m_CraneStatus == null)
            {
                return;
            }

            this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPOS(this.m_CraneStatus, this.m_CnrsStatus.DeepCopy()));
        }

        public override void SetCnrsResult(CnrsMsg_Input_CNRSRR result)
        {
            this.m_CnrsStatus.SetRecognizeResult(result);

            // The LPCRR is built after the result is stored; a null result from the builder means
            // nothing is sent and no pad state changes.
            var lpcrr = MsgUtils.CreateWmsMessage_LPCRR(result, this.m_CnrsStatus);
            if(lpcrr == null)
            {
                return;
            }

            // Pad 1: while waiting, the LPCRR is sent and the state becomes NormalLpcrr. After a
            // dummy it is sent only if LpcrrIgnorTimeout is positive and more than that many
            // milliseconds have passed since the dummy; for example, with 3000, a result 2000 ms
            // after the dummy is dropped and one 4000 ms after is sent. In any other state it is
            // sent and the state is left unchanged.
            if (result.Landing_pad_id == 1)
            {
                this.Logger.Debug($"Cnrsrr received, Landing_pad_id:{result.Landing_pad_id},Seaside:{this.m_Seaside.Index}-{this.m_Seaside.ResponseState}.");
                lock (this.m_LpcrrLocker)
                {
                    if (this.m_Seaside.ResponseState == PlatformContainer.LpcrrResponseState.WaitCnrs)
                    {
                        this.m_Publisher.BufferMessage(lpcrr);
                        this.m_Seaside.LpcrrResponsed(PlatformContainer.LpcrrResponseState.NormalLpcrr, this.Logger);
                        return;
                    }
                    if (this.m_Seaside.ResponseState == PlatformContainer.LpcrrResponseState.DummyLpcrr)
                    {
                        if (this.Config.LpcrrIgnorTimeout > 0)
                        {
                            if ((DateTime.Now - this.m_Seaside.ResponseTime).TotalMilliseconds > this.Config.LpcrrIgnorTimeout)
                            {
                                this.m_Publisher.BufferMessage(lpcrr);
                                this.m_Seaside.LpcrrResponsed(PlatformContainer.LpcrrResponseState.NormalLpcrr, this.Logger);
                            }
                        }
                        return;
                    }
                }
                this.m_Publisher.BufferMessage(lpcrr);
                return;
            }
            // Pad 2 follows the same rules against the landside container.
            if (result.Landing_pad_id == 2)
            {
                this.Logger.Debug($"Cnrsrr received, Landing_pad_id:{result.Landing_pad_id},Landside:{this.m_Landside.Index}-{this.m_Landside.ResponseState}.");
                lock (this.m_LpcrrLocker)
                {
                    if (this.m_Landside.ResponseState == PlatformContainer.LpcrrResponseState.WaitCnrs)
                    {
                        this.m_Publisher.BufferMessage(lpcrr);
                        this.m_Landside.LpcrrResponsed(PlatformContainer.LpcrrResponseState.NormalLpcrr, this.Logger);
                        return;
                    }
                    if (this.m_Landside.ResponseState == PlatformContainer.LpcrrResponseState.DummyLpcrr)
                    {
                        if (this.Config.LpcrrIgnorTimeout > 0)
                        {
                            if ((DateTime.Now - this.m_Landside.ResponseTime).TotalMilliseconds > this.Config.LpcrrIgnorTimeout)
                            {
                                this.m_Publisher.BufferMessage(lpcrr);
                                this.m_Landside.LpcrrResponsed(PlatformContainer.LpcrrResponseState.NormalLpcrr, this.Logger);
                            }
                        }
                        return;
                    }
                }
                this.m_Publisher.BufferMessage(lpcrr);
                return;
            }

            // Any other pad id is logged and dropped.
            this.Logger.Warn($"Unknown cnrs landing_pad_id of {result.Landing_pad_id}, ignor and not build lpcrr.");
        }

        private void CheckLpcrr()
        {
            // A zero or negative LpcrrTimeout turns dummy replies off.
            if (this.Config.LpcrrTimeout <= 0)
            {
                return;
            }

            lock (this.m_LpcrrLocker)
            {
                // A pad that waits longer than LpcrrTimeout milliseconds since LandTime gets a
                // dummy LPCRR and moves to DummyLpcrr; the ResponseTime set there starts the
                // ignore window that SetCnrsResult checks.
                if (this.m_Seaside.ResponseState == PlatformContainer.LpcrrResponseState.WaitCnrs)
                {
                    if ((DateTime.Now - this.m_Seaside.LandTime).TotalMilliseconds > this.Config.LpcrrTimeout)
                    {
                        this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_dummy_lpcrr(this.m_Seaside, this.Config.LpcrrDummyImageFolder));
                        this.m_Seaside.LpcrrResponsed(PlatformContainer.LpcrrResponseState.DummyLpcrr, this.Logger);
                    }
                }
                if (this.m_Landside.ResponseState == PlatformContainer.LpcrrResponseState.WaitCnrs)
                {
                    if ((DateTime.Now - this.m_Landside.LandTime).TotalMilliseconds > this.Config.LpcrrTimeout)
                    {
                        this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_dummy_lpcrr(this.m_Landside, this.Config.LpcrrDummyImageFolder));
                        this.m_Landside.LpcrrResponsed(PlatformContainer.LpcrrResponseState.DummyLpcrr, this.Logger);
                    }
                }
            }

        }

        public override bool ChannelException(Exception exception)
        {
            // These four exception types are reported as QCIM with an empty first argument and
            // count as handled; any other exception returns false.
            if (exception is ChannelHandlerException || exception is DecoderException || exception is EncoderException || exception is MessageInvalidException)
            {
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCIM(string.Empty, exception.Message));
                return true;
            }

            return false;
        }

        protected override void HandleReceiveMessage(WmsMsg message)
        {
            // Every accepted message is published to the datacenter first; LPHBR goes no further.
            this.OwnerContext.CmsDatacenter.Publish(message);
            if (message.Gtosplus_ops_body is WmsMsgBody_Input_LPHBR)
            {
                return;
            }

            // A WSUPP updates the heartbeat interval and is then passed on as an ACCS task; if
            // SetParameter reported failure, WSUPPR "01" would be buffered instead.
            var paramterMsg = message.Gtosplus_ops_body as WmsMsgBody_Input_WSUPP;
            if(paramterMsg != null)
            {
                if (this.SetParameter(paramterMsg))
                {
                    this.OwnerContext.AccsClient_QCMS.SetTask(message.GetTransId(),
                        message.Gtosplus_ops_body.CreateAccsMessage());
                    return;
                }

                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_WSUPPR("01"));
                return;
            }

            // Any other body is converted with CreateAccsMessage and queued under the message's
            // trans id.
            this.OwnerContext.AccsClient_QCMS.SetTask(message.GetTransId(),
                message.Gtosplus_ops_body.CreateAccsMessage());
        }

        public override void ForceSendStartupMessage()
        {
            // LPSU is sent only while connected and after a crane status exists, because
            // SetCraneStatus sends the startup set otherwise.
            if (!this.IsConnected())
            {
                return;
            }

            if (this.m_CraneStatus == null)
            {
                return;
            }

            this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_LPSU());
        }

        #region Types

        /// <summary>
        /// Per-pad state of the last landed container and its LPCRR progress.
        /// </summary>
        public class PlatformContainer
        {
            /// <summary>
            /// Starts at None1 (the default), moves to WaitCnrs on each landing, then to DummyLpcrr
            /// or NormalLpcrr.
            /// </summary>
            public enum LpcrrResponseState
            {
                None1, //Not response lpcrr
                WaitCnrs, //Wait cnrsrr
                DummyLpcrr, //Not received cnrsrr, send lpcrr not contain barcode_val_status and vis_img_filler_path
                NormalLpcrr, //Normal lpcrr
            }

            public int Index { get; set; }
            public string Landing_pad_id { get; set; }
            public string MovementType { get; set; } //P or S
            public int ContainerNumber { get; set; }
            public byte SpreaderSize { get; set; }
            public ushort ContainerHeight { get; set; }
            public LpcrrResponseState ResponseState { get; set; }
            public DateTime LandTime { get; set; }
            public DateTime ResponseTime { get; set; }

            public void MainTrolleyGround(byte lift_type_c, byte spreader_size, ushort container_height, Xlogger logger)
            {
                // Main-trolley landings store movement type "01" and portal-trolley landings store
                // "04"; the "P"/"S" value is only logged.
                this.PaltformLanded("P", "01", lift_type_c, spreader_size, container_height, logger);
            }

            public void PortalTrolleyGround(byte lift_type_c, byte spreader_size, ushort container_height, Xlogger logger)
            {
                this.PaltformLanded("S", "04", lift_type_c, spreader_size, container_height, logger);
            }

            /// <summary>
            /// ResponseTime is recorded for DummyLpcrr as well, which is what the ignore window is
            /// measured from.
            /// </summary>
            public void LpcrrResponsed(LpcrrResponseState response, Xlogger logger)
            {
                this.ResponseState = response;
                this.ResponseTime = DateTime.Now;

                logger.Info($"Platform {this.Landing_pad_id} container lpcrr responsed({this.Index}), Response:{response}.");
            }
            
            private void PaltformLanded(string trolley_type_c, string movement_type_c, byte lift_type_c, byte spreader_size, ushort container_height, Xlogger logger)
            {
                // Each landing increments Index, restarts LandTime and resets the state to
                // WaitCnrs, replacing any response still pending. ContainerNumber is 2 only when
                // lift_type_c is 2; 1 or 3 give 1.
                this.Index += 1;
                this.ResponseState = LpcrrResponseState.WaitCnrs;
                this.MovementType = movement_type_c;
                this.ContainerNumber = lift_type_c == 2 ? 2 : 1;
                this.SpreaderSize = spreader_size;
                this.ContainerHeight = container_height;
                this.LandTime = DateTime.Now;

                logger.Info($"Platform {this.Landing_pad_id} container landed({this.Index}), " +
                            $"Trolley_type_c:{trolley_type_c},Lift_type_c:{lift_type_c},SpreaderSize:{spreader_size},ContainerHeight:{container_height}.");
            }
        }

        #endregion
    }
}
