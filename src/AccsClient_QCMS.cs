/*
 * Holds the most recent crane status message received on the channel and passes it to the three
 * WMS clients. On each response it sends one message: the oldest queued task if there is one,
 * otherwise a reusable heartbeat message that carries the latest CNRS status fields. Three pieces
 * of state are shared across calls: the received input, the heartbeat object that SetCnrsStatus
 * updates in place, and the task queue that SetTask fills and OnChannelResponse empties. A queued
 * task is removed only after its send call returns.
 */
using System;
using System.Collections.Concurrent;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// 接出站客户端类。(accs <- qcms)
    /// </summary>
    internal class AccsClient_QCMS : AccsClient
    {
        /// <summary>
        /// PLC状态响应消息。
        /// </summary>
        private AccsMsg_Input_QCMS m_Input;

        /// <summary>
        /// 机械手队列任务响应消息。
        /// </summary>
        private readonly AccsMsg_Output_QCMS_HEARTBEAT m_Output;

        /// <summary>
        /// 任务队列。
        /// </summary>
        private readonly ConcurrentQueue<QcmsTask> m_Tasks;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public AccsClient_QCMS()
        {
            // A concurrent queue, because SetTask may add tasks while channel responses are
            // removing them.
            m_Tasks = new ConcurrentQueue<QcmsTask>();
            // One heartbeat instance is reused for every response. SetCnrsStatus changes it in
            // place instead of replacing it.
            m_Output = new AccsMsg_Output_QCMS_HEARTBEAT();
        }

        #region 重载方法。

        /// <summary>
        /// 获取桥吊状态。
        /// </summary>
        /// <returns>AccsMsg</returns>
        public override AccsMsg GetCraneStatus()
        {
            // Returns null until OnChannelReceive has accepted the first input message.
            return m_Input;
        }

        /// <summary>
        /// 设置CNRS状态响应消息。
        /// </summary>
        /// <param name="status">收到CNRS状态响应消息。</param>
        public override void SetCnrsStatus(CnrsMsg_Input_CNRSOS status)
        {
            // A null status sets all ten fields to zero, so the heartbeat does not keep sending
            // stale CNRS values.
            if (null == status) {
                m_Output.Cdrs_recording_status_ls = 0x00;
                m_Output.Cdrs_recording_status_ws = 0x00;
                m_Output.Cnrs_check_status_ls = 0x00;
                m_Output.Cnrs_check_status_ws = 0x00;
                m_Output.Door_direction_check_status_ls = 0x00;
                m_Output.Door_direction_check_status_ws = 0x00;
                m_Output.Door_open_check_status_ls = 0x00;
                m_Output.Door_open_check_status_ws = 0x00;
                m_Output.DoorOpenDetectedP = 0x00;
                m_Output.DoorOpenDetectedS = 0x00;
                return;
            }

            // Copies each field into the shared heartbeat, and the next response without a task
            // sends these values.
            m_Output.Cdrs_recording_status_ls = status.Cdrs_recording_status_ls;
            m_Output.Cdrs_recording_status_ws = status.Cdrs_recording_status_ws;
            m_Output.Cnrs_check_status_ls = status.Cnrs_check_status_ls;
            m_Output.Cnrs_check_status_ws = status.Cnrs_check_status_ws;
            m_Output.Door_direction_check_status_ls = status.Door_direction_check_status_ls;
            m_Output.Door_direction_check_status_ws = status.Door_direction_check_status_ws;
            m_Output.Door_open_check_status_ls = status.Door_open_check_status_ls;
            m_Output.Door_open_check_status_ws = status.Door_open_check_status_ws;
            m_Output.DoorOpenDetectedP = status.DoorOpenDetectedP;
            m_Output.DoorOpenDetectedS = status.DoorOpenDetectedS;
        }

        /// <summary>
        /// 设置任务请求消息。
        /// </summary>
        /// <param name="trans_id">任务ID</param>
        /// <param name="task">任务请求消息。</param>
        public override void SetTask(string trans_id, AccsMsg task)
        {
            // The task is not sent here. It is sent by a later OnChannelResponse, in the order it
            // was queued.
            AddTask(new QcmsTask { TransId = trans_id, AccsTask = task, });
        }

        #endregion

        #region 实现方法。

        /// <summary>
        /// 添加任务消息。
        /// </summary>
        /// <param name="task">任务消息。</param>
        private void AddTask(QcmsTask task)
        {
            m_Tasks.Enqueue(task);
            Logger.Info($"Task add {task}.");
        }

        #endregion

        #region 重载事件方法。

        /// <summary>
        /// 处理输出通道连接事件。
        /// </summary>
        /// <param name="context">通道上下文。</param>
        protected override void OnChannelActive(IChannelHandlerContext context)
        {
            // A new connection gets a message straight away: either the head task or the
            // heartbeat.
            OnChannelResponse(context);
        }

        /// <summary>
        /// 处理通道断开事件。
        /// </summary>
        /// <param name="context">通道上下文。</param>
        protected override void OnChannelInactive(IChannelHandlerContext context)
        {
            // Nothing.
        }

        /// <summary>
        /// 处理通道接收数据事件。
        /// </summary>
        /// <param name="context">通道上下文。</param>
        /// <param name="message">AccsMsg消息。</param>
        protected override void OnChannelReceive(IChannelHandlerContext context, AccsMsg message)
        {
            // A message of any other type throws, and the last stored input stays as it was.
            if (!(message is AccsMsg_Input_QCMS))
                throw new MessageInvalidException("Not accs message of Input_QCMS.");
            m_Input = (AccsMsg_Input_QCMS)message;

            // WMS处理。
            OwnerContext.WmsClient_PT.SetCraneStatus(m_Input);
            OwnerContext.WmsClient_ST.SetCraneStatus(m_Input);
            OwnerContext.WmsClient_LP.SetCraneStatus(m_Input);
        }

        /// <summary>
        /// 通道响应消息函数。
        /// </summary>
        protected override void OnChannelResponse(IChannelHandlerContext context)
        {
            AccsMsg msg = m_Output;
            // Peek instead of dequeue, so that if SendMessage throws, the task stays at the head
            // of the queue and is sent again on the next response.
            bool hasTask = m_Tasks.TryPeek(out var task);
            if (hasTask) {
                Logger.Debug($"Task peek {task}.");
                msg = task.AccsTask;
            }

            // Only one message is sent per response. For example, with two tasks queued, the first
            // response sends task one, the second sends task two, and the third sends the
            // heartbeat.
            SendMessage(context, msg);

            if (hasTask) {
                // The head is expected to be the task that was peeked. The Id check below throws
                // if some other consumer removed it first.
                if (!m_Tasks.TryDequeue(out var t)) {
                    throw new Exception($"Impossible, dequeue task {task} fail.");
                }

                if (t.Id != task.Id) {
                    throw new Exception($"Impossible, dequeue task {t} is not peek task {task}.");
                }

                Logger.Debug($"Task remove {task}.");
            }
        }

        /// <summary>
        /// 获取运行状态信息。
        /// </summary>
        public override object Dumpsys()
        {
            dynamic o = base.Dumpsys();
            // Adds the number of pending tasks to the base status object.
            o.CacheTask = m_Tasks.Count;
            return o;
        }

        #endregion
    }
}
