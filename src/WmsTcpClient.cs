/*
 * Queues outgoing WMS messages and sends them over a TCP channel from one background worker, one
 * message per pass. Callers and channel callbacks add to a shared list under m_SyncRoot. Every
 * ThreadInterval milliseconds the worker looks at the head of that list. If it is connected it
 * sends that message, publishes it and then removes it. If it is not connected it only trims the
 * list once it reaches the publisher buffer size. Incoming messages are type-checked and
 * validated, then handed to the subclass. Exceptions are rethrown for the channel to handle.
 * Initialize must run before StartAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;
using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Contexts
{

  #region 类定义

  internal abstract class WmsTcpClient : BaseWmsClient, ITcpClientChannelHandler
  {
    /// <summary>
    /// Outgoing queue in arrival order. It is filled by AddTask and trimmed by the channel
    /// callbacks while the worker reads and removes entries, so every access goes through
    /// m_SyncRoot.
    /// </summary>
    private readonly List<WmsMsg> m_Cache = new List<WmsMsg>();
    /// <summary>
    /// Null until a subclass stores its first crane status sample. Subclasses compare each new
    /// sample against this one.
    /// </summary>
    protected AccsMsg_Input_QCMS m_CraneStatus;

    private readonly TcpClientChannel m_Channel;
    private Thread? m_Thread = null;
    /// <summary>
    /// Paces the passes by ThreadInterval milliseconds; StopThread signals it to end the wait.
    /// </summary>
    private readonly AutoResetEvent m_ThreadWait = new AutoResetEvent(false);
    public bool ThreadRunning { get; private set; }
    /// <summary>
    /// Counts worker passes. An exception in a pass resets it to zero. Dumpsys reports it as
    /// ThreadDispatch.
    /// </summary>
    public int ThreadHeartBeat { get; private set; }
    public int ThreadInterval { get; set; }
    public int JobActiveTimeInterval { get; set; }
    public int HeartbeatInterval { get; set; }
    public int GantryMovementInterval { get; set; }
    public int TrolleyInterval { get; set; }
    public int HgtInterval { get; set; }
    public int IdlePeriod { get; set; }
    public int IdleInterval { get; set; }

    private readonly object m_SyncRoot = new object();

    /// <summary>
    /// Written by the ChannelActive and ChannelInactive callbacks and read by the worker outside
    /// the lock.
    /// </summary>
    public bool Connected { get; private set; } = false;
    public WmsClientConfig Config { get; set; } = null!;
    public Xlogger Logger { get; set; } = null!;

    public WmsTcpClient()
    {
      // The channel reports connect, disconnect, receive and exception events back to this
      // instance through ITcpClientChannelHandler.
      m_Channel = new WmsTcpClientChannel() { ChannelHandler = this };
    }

    #region 启动停止

    public override bool IsConnected()
    {
      return Connected;
    }

    public override void Initialize()
    {
      ThreadInterval = 200;
      // Both intervals get a floor of 50: a configured 10 becomes 50, while 120 stays 120. The
      // other intervals are copied as they are.
      JobActiveTimeInterval = Math.Max(50, Config.JobActiveTimeInterval);
      HeartbeatInterval = Math.Max(50, Config.HeartbeatInterval);
      GantryMovementInterval = Config.GantryMovementInterval;
      TrolleyInterval = Config.TrolleyInterval;
      HgtInterval = Config.HgtInterval;
      IdlePeriod = Config.IdlePeriod;
      IdleInterval = Config.IdleInterval;

      // Config and Logger are both read here, so they must be assigned before Initialize. The
      // channel's own Initialize runs only after all its settings are copied.
      m_Channel.Host = Config.TcpClient.Host;
      m_Channel.Port = Config.TcpClient.Port;
      m_Channel.ReaderIdleTime = Config.TcpClient.ReaderIdleTime;
      m_Channel.WriterIdleTime = Config.TcpClient.WriterIdleTime;
      m_Channel.AllIdleTime = Config.TcpClient.AllIdleTime;
      m_Channel.ReconnectInterval = Config.TcpClient.ReconnectInterval;
      m_Channel.HexDumpDecoderBuffer = Config.TcpClient.HexDumpInput;
      m_Channel.HexDumpEncoderBuffer = Config.TcpClient.HexDumpOutput;
      m_Channel.Logger = Logger;
      m_Channel.Initialize();
    }

    public override async Task StartAsync()
    {
      // The worker starts before the channel connects. Until ChannelActive sets Connected, its
      // passes only trim the cache.
      StartThread();
      await m_Channel.StartAsync();
    }

    public override async Task StopAsync()
    {
      // The worker is joined before the channel is stopped, so no pass is still sending while the
      // channel shuts down.
      StopThread();
      await m_Channel.StopAsync();
    }

    #endregion

    #region 帧

    public override void FrameMove()
    {
      m_Channel.FrameMove();
    }
    #endregion

    #region 通道
    public void ChannelActive(IChannelHandlerContext context)
    {
      // On connect, and on disconnect, entries the subclass accepts in CanDiscard are dropped from
      // the queue before Connected changes.
      lock (m_SyncRoot)
      {
        m_Cache.RemoveAll(CanDiscard);
      }
      Connected = true;
    }

    public void ChannelInactive(IChannelHandlerContext context)
    {
      lock (m_SyncRoot)
      {
        m_Cache.RemoveAll(CanDiscard);
      }
      Connected = false;
    }

    public void ChannelReceive(IChannelHandlerContext context, object message)
    {
      // Anything the decoder hands over that is not a WmsMsg gets a QCIM reply with code "P" and
      // is not processed.
      if (message is not WmsMsg receive)
      {
        AddTask(MsgUtils.CreateWmsMessage_QCIM("P", "Channel read message is not a accs message."));
        return;
      }

      if (Config.TcpClient.HexDumpInput == HexDumpType.String)
      {
        Logger.Info("Received:" + receive.ToMessageString());
      }

      // A false result means the subclass rejected the message; any reply it needs is queued by
      // the subclass itself.
      if (!ValidateReceiveMessage(receive))
      {
        return;
      }

      // A MessageInvalidException passes through unchanged. Any other exception becomes a
      // ChannelHandlerException that carries an invalid-message reply built from the received
      // message.
      try
      {
        OnChannelReceive(context, receive);
      }
      catch (MessageInvalidException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new ChannelHandlerException(MsgUtils.CreateInvalidMessage(receive, ex.Message), ex);
      }
    }

    protected abstract bool ValidateReceiveMessage(WmsMsg receive);

    public abstract bool ChannelException(IChannelHandlerContext context, Exception exception);

    protected abstract void OnChannelReceive(IChannelHandlerContext context, WmsMsg message);

    protected abstract bool CanDiscard(WmsMsg task);
    #endregion

    #region 线程

    private void StartThread()
    {
      // Calling StartAsync while the worker is running does not start a second worker.
      if (ThreadRunning)
      {
        return;
      }

      ThreadRunning = true;
      m_Thread = new Thread(WorkThread) { IsBackground = true, Priority = ThreadPriority.Normal };
      m_Thread.Start();
    }

    private void StopThread()
    {
      try
      {
        if (!ThreadRunning)
        {
          return;
        }

        ThreadRunning = false;

        if (m_Thread != null)
        {
          // Set wakes the worker from its wait between passes; the loop then ends because
          // ThreadRunning is false, and Join waits for that, so a restart never runs two workers.
          m_ThreadWait.Set();
          m_Thread.Join();
        }

        m_Thread = null;
      }
      catch (Exception ex)
      {
        Logger.Debug("Stop fail.", ex);
      }
    }

    private void WorkThread()
    {
      // ThreadRunning is checked once per pass, so a stop takes effect after the current pass and
      // the wake from the wait.
      while (ThreadRunning)
      {
        try
        {
          WorkFunc();
        }
        catch (ThreadAbortException)
        {

        }
        catch (Exception ex)
        {
          // The wait below still runs after a failure, so a failing pass is retried about every
          // ThreadInterval, which is 200 ms after Initialize.
          ThreadHeartBeat = 0;
          Logger.Error("Thread exception.", ex);
        }

        m_ThreadWait.WaitOne(ThreadInterval);
        ThreadHeartBeat++;
      }
    }

    /// <summary>
    /// Each pass sends at most one message. With three queued and ThreadInterval 200, the last goes
    /// out after about 400 ms of waits plus send time.
    /// </summary>
    private void WorkFunc()
    {
      if (!Connected)
      {
        DiscardTask();
        return;
      }

      WmsMsg? message = DispatchTask();
      if (message == null)
      {
        return;
      }


      // A failed send leaves the message at the head. The next pass retries it before anything
      // queued behind it.
      if (!TrySendTask(message))
      {
        return;
      }

      // The message is removed only after both the send and the publish have succeeded.
      RemoveTask(message);

    }

    private bool TrySendTask(WmsMsg message)
    {
      try
      {
        // The message is stamped on every attempt, so a retried message carries the time of the
        // attempt that succeeded.
        message.SetEventInfo(GlobalSettings.EqptClass, GlobalSettings.EqptId, DateTime.Now);
        // Wait blocks the worker until the send completes. A failure surfaces here as an exception
        // and is caught below.
        m_Channel.SendMessageAsync(message).Wait();
        OwnerContext.CmsDatacenter.Publish(message);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Warn("Send wms message fail.", ex);
        return false;
      }
    }

    /// <summary>
    /// The loop returns on its first element: this is a peek without removal, and an empty cache
    /// yields null.
    /// </summary>
    private WmsMsg? DispatchTask()
    {
      lock (m_SyncRoot)
      {
        foreach (WmsMsg task in m_Cache)
        {
          return task;
        }
      }

      return null;
    }

    protected void AddTask(WmsMsg task)
    {
      lock (m_SyncRoot)
      {
        m_Cache.Add(task);
      }
      Logger.Debug($"Add task of {task.GetTransId()}");
    }

    /// <summary>
    /// List.Remove deletes the first entry equal to the task. It returns false if a CanDiscard
    /// sweep already removed it.
    /// </summary>
    private bool RemoveTask(WmsMsg task)
    {
      if (task == null)
      {
        return false;
      }

      Boolean result;
      lock (m_SyncRoot)
      {
        result = m_Cache.Remove(task);
      }

      if (result)
      {
        Logger.Debug($"Remove task of {task.GetTransId()}");
      }
      return result;
    }

    private void DiscardTask()
    {
      // A BufferSize of zero or less disables trimming, so the cache keeps every message while
      // disconnected.
      if (Config.Publisher.BufferSize <= 0)
      {
        return;
      }

      WmsMsg? message = null;
      lock (m_SyncRoot)
      {
        // Example: with BufferSize 100 and 100 entries, the oldest is removed and 99 remain. At
        // most one entry is dropped per pass.
        if (m_Cache.Count < Config.Publisher.BufferSize)
        {
          return;
        }
        message = m_Cache[0];
        m_Cache.RemoveAt(0);
      }

      if (message != null)
      {
        Logger.Warn("Discard:" + message.ToMessageString());
      }
    }

    private int GetTaskCount()
    {
      lock (m_SyncRoot)
      {
        return m_Cache.Count;
      }
    }

    /// <summary>
    /// Values are copied as received, without the floor of 50 that Initialize applies. Both
    /// overloads always return true.
    /// </summary>
    protected Boolean SetParameter(WmsMsgBody_Input_WSUP message)
    {
      JobActiveTimeInterval = message.Plc_job_active_time_interval;
      GantryMovementInterval = message.Plc_gantry_movement_interval;
      TrolleyInterval = message.Plc_trolley_interval;
      HgtInterval = message.Plc_hgt_interval;
      IdlePeriod = message.Plc_idle_period;
      IdleInterval = message.Plc_idle_interval;
      HeartbeatInterval = message.Plc_heartbeat_interval;
      return true;
    }

    protected Boolean SetParameter(WmsMsgBody_Input_WSUPP message)
    {
      HeartbeatInterval = message.Plc_heartbeat_interval;
      return true;
    }
    #endregion

    public override dynamic Dumpsys()
    {
      dynamic model = new System.Dynamic.ExpandoObject();

      #region 基础属性
      // ChannelConnnected comes from the channel itself and Connected from the handler callbacks.
      // They are read separately.
      model.ChannelConnnected = m_Channel.IsConnected();
      model.Connected = Connected;
      model.CacheTask = GetTaskCount();
      model.ThreadDispatch = ThreadHeartBeat;
      #endregion

      return model;
    }


  }

  #endregion

}
