/*
 * Turns crane status samples and container-recognition updates into outgoing platform messages and
 * routes received WMS messages. The first crane sample queues heartbeat, startup and status
 * messages. Later samples are compared with the stored previous one, and messages are queued only
 * on transitions: suspend and coning edges, platform status changes and new update ids. A
 * heartbeat is added once HeartbeatInterval seconds have passed. Received messages are published
 * first. Everything except heartbeat replies is then forwarded to the QCMS client. Only queued
 * heartbeats are dropped when the connection changes.
 */
using System;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;
using DotNetty.Codecs;
using DotNetty.Transport.Channels;

namespace DRAVEVIA.CIU.Contexts
{

  #region 类定义

  internal class WmsTcpClient_Platform : WmsTcpClient
  {
    /// <summary>
    /// Recognition and operation state fed by SetCnrsStatus and SetCnrsResult, plus container
    /// heights taken from crane samples. It is passed into the outgoing status messages.
    /// </summary>
    private readonly CnrsStatus m_CnrsStatus;
    /// <summary>
    /// Time the last LPHB was queued. It is first set by the first crane sample.
    /// </summary>
    private DateTime m_HeartbeatTime;

    public WmsTcpClient_Platform()
    {
      m_CnrsStatus = new CnrsStatus();
    }

    #region 发报
    protected override bool ValidateReceiveMessage(WmsMsg receive)
    {
      // Validation against EqptId with an empty second argument. On failure a QCIM with code "S"
      // and the reason is queued, and the message is dropped.
      if (receive.Validate(GlobalSettings.EqptId, string.Empty, out String errorReason))
      {
        return true;
      }

      AddTask(MsgUtils.CreateWmsMessage_QCIM("S", errorReason));
      return false;
    }

    public override void SetCraneStatus(AccsMsg_Input_QCMS status)
    {
      // Heights are updated before any message is built, so messages queued in this call use the
      // new heights.
      m_CnrsStatus.SetCntrHeight(status.LPOS_LPUCCS_landing_pad_info_ls_cntr_height, status.LPOS_LPUCCS_landing_pad_info_ss_cntr_height);

      // For the first sample, LPHB, LPSU and LPOS are queued in that order without any comparison,
      // and the heartbeat timer starts.
      if (m_CraneStatus == null)
      {
        AddTask(MsgUtils.CreateWmsMessage_LPHB());
        m_HeartbeatTime = DateTime.Now;

        AddTask(MsgUtils.CreateWmsMessage_LPSU());

        AddTask(MsgUtils.CreateWmsMessage_LPOS(status, m_CnrsStatus));


        m_CraneStatus = status;
        return;
      }

      #region 联系作业msg
      // An UpdateId of zero is ignored. A non-zero id that differs from the previous sample queues
      // one WSUPPR.
      if (status.WSUPPR_UpdateId != 0 && status.WSUPPR_UpdateId != m_CraneStatus.WSUPPR_UpdateId)
      {
        AddTask(MsgUtils.CreateWmsMessage_WSUPPR(JobStatusCode.Format(status.WSUPPR_update_param_st_c)));
      }

      #endregion
      #region 识别状态

      // When pad detection on a side falls from 1 to anything else, that side's recognition result
      // is reset.
      if (m_CraneStatus.LPOS_landing_pad_info_ls_pad_detected_i == 1
&& status.LPOS_landing_pad_info_ls_pad_detected_i != 1)
        m_CnrsStatus.ResetRecognizeResult_Landside();

      if (m_CraneStatus.LPOS_landing_pad_info_ss_pad_detected_i == 1
        && status.LPOS_landing_pad_info_ss_pad_detected_i != 1)
        m_CnrsStatus.ResetRecognizeResult_Seaside();
      #endregion

      #region 悬停状态

      // Queued only on the change to 1. Samples 0, 1, 1 queue one message, not two.
      if (m_CraneStatus.LPOS_LPUSS_landing_pad_info_ls_suspend_i != 1
        && status.LPOS_LPUSS_landing_pad_info_ls_suspend_i == 1)
        AddTask(MsgUtils.CreateWmsMessage_LPUSS_ls(status, m_CnrsStatus.DeepCopy()));

      if (m_CraneStatus.LPOS_LPUSS_landing_pad_info_ss_suspend_i != 1
      && status.LPOS_LPUSS_landing_pad_info_ss_suspend_i == 1)
        AddTask(MsgUtils.CreateWmsMessage_LPUSS_ss(status, m_CnrsStatus.DeepCopy()));

      #endregion

      #region 抓放吊具

      // A status changing to 2 queues LPUCCS for that side: coning with "C", deconing with "D".
      if (m_CraneStatus.LPOS_LPUCCS_landing_pad_info_ls_coning_status != 2
        && status.LPOS_LPUCCS_landing_pad_info_ls_coning_status == 2)
        AddTask(MsgUtils.CreateWmsMessage_LPUCCS_Landside(status, "C"));

      if (m_CraneStatus.LPOS_LPUCCS_landing_pad_info_ls_deconing_status != 2
        && status.LPOS_LPUCCS_landing_pad_info_ls_deconing_status == 2)
        AddTask(MsgUtils.CreateWmsMessage_LPUCCS_Landside(status, "D"));

      if (m_CraneStatus.LPOS_LPUCCS_landing_pad_info_ss_coning_status != 2
        && status.LPOS_LPUCCS_landing_pad_info_ss_coning_status == 2)
        AddTask(MsgUtils.CreateWmsMessage_LPUCCS_Seaside(status, "C"));

      if (m_CraneStatus.LPOS_LPUCCS_landing_pad_info_ss_deconing_status != 2
        && status.LPOS_LPUCCS_landing_pad_info_ss_deconing_status == 2)
        AddTask(MsgUtils.CreateWmsMessage_LPUCCS_Seaside(status, "D"));


      #endregion

      #region 平台状态结果

      // These later messages get the DeepCopy result rather than the shared m_CnrsStatus instance.
      if ((m_CraneStatus.IsEqual_LashingPlatformStatus(status) == false))
        AddTask(MsgUtils.CreateWmsMessage_LPOS(status, m_CnrsStatus.DeepCopy()));
      #endregion

      #region 发送心跳
      // Heartbeats are checked only when a crane sample arrives. Without new samples, none are
      // queued.
      if (NeedResponseHeartbeat())
      {
        AddTask(MsgUtils.CreateWmsMessage_LPHB());
        m_HeartbeatTime = DateTime.Now;
      }
      #endregion

      // Stored last, so every comparison above uses the previous sample.
      m_CraneStatus = status;
    }

    private Boolean NeedResponseHeartbeat()
    {
      if (Connected == false)
      {
        return false;
      }

      // Elapsed time is compared in seconds. With an interval of 60, a sample 59.9 s after the
      // last LPHB queues nothing, while one at 60 s queues one. While disconnected this returns
      // false, so the timer is not reset.
      return (DateTime.Now - m_HeartbeatTime).TotalSeconds >= HeartbeatInterval;
    }

    public override void SetCnrsStatus(CnrsMsg_Input_CNRSOS status)
    {
      m_CnrsStatus.SetOperationStatus(status);
      // Before the first crane sample there is nothing to build LPOS from. The operation status is
      // still recorded.
      if (m_CraneStatus == null)
      {
        return;
      }
      AddTask(MsgUtils.CreateWmsMessage_LPOS(m_CraneStatus, m_CnrsStatus.DeepCopy()));
    }

    public override void SetCnrsResult(CnrsMsg_Input_CNRSRR result)
    {
      m_CnrsStatus.SetRecognizeResult(result);
      // The builder may return null, in which case nothing is queued.
      WmsMsg? message = MsgUtils.CreateWmsMessage_LPCRR(result, m_CnrsStatus);
      if (message == null)
      {
        return;
      }
      AddTask(message);
    }

    #endregion

    #region 收报
    public override bool ChannelException(IChannelHandlerContext context, Exception exception)
    {
      // These four exception types get a QCIM with an empty code and count as handled. Any other
      // type returns false.
      if (exception is ChannelHandlerException ||
            exception is DecoderException ||
            exception is EncoderException ||
              exception is MessageInvalidException)
      {
        AddTask(MsgUtils.CreateWmsMessage_QCIM(string.Empty, exception.Message));
        return true;
      }

      return false;
    }

    protected override bool CanDiscard(WmsMsg task)
    {
      // Ordinal exact match: only heartbeat messages are dropped on connect and disconnect.
      return string.Equals(task.GetTransId(),"LPHB",StringComparison.Ordinal);
    }

    protected override void OnChannelReceive(IChannelHandlerContext context, WmsMsg message)
    {
      // Every validated message is published first, including heartbeat replies, which end here.
      OwnerContext.CmsDatacenter.Publish(message);

      if (message.Gtosplus_ops_body is WmsMsgBody_Input_LPHBR)
      {
        return;
      }

      // WSUPP updates HeartbeatInterval and is then forwarded like other messages, keyed by its
      // trans id.
      if (message.Gtosplus_ops_body is WmsMsgBody_Input_WSUPP message_WSUPP)
      {
        if (SetParameter(message_WSUPP))
        {
          OwnerContext.AccsClient_QCMS.SetTask(message.GetTransId(), message.Gtosplus_ops_body.CreateAccsMessage());
        }
        else
        {
          AddTask(MsgUtils.CreateWmsMessage_WSUPPR("01"));
        }
        return;
      }

      OwnerContext.AccsClient_QCMS.SetTask(message.GetTransId(), message.Gtosplus_ops_body.CreateAccsMessage());
    }
    #endregion

    public override void ForceSendStartupMessage()
    {
      // LPSU is queued only while connected and after a first crane sample has been stored.
      if (!IsConnected())
      {
        return;
      }

      if (m_CraneStatus == null)
      {
        return;
      }


      AddTask(MsgUtils.CreateWmsMessage_LPSU());
    }
  }
  #endregion

}
