/*
 * Base for publishers that each run one background thread calling the subclass's WorkFunc in a
 * loop. Start creates the thread once. Stop flushes the historian when HistorianActive is set,
 * then clears ThreadRunning, wakes the wait and joins the thread. Each cycle waits up to
 * ThreadInterval milliseconds, and ThreadHeartBeat counts cycles so GetDumpInfo can show whether
 * the loop is alive. Subclasses supply buffering, sending and the dump detail text.
 */
using System;
using System.Dynamic;
using System.Threading;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Contexts
{
    internal abstract class Publisher
    {
        /// <summary>
        /// Historian compares Id with the CMSH and CMSL names: the plain ones when writing, the
        /// _HIS ones when reading.
        /// </summary>
        public const string PUBLISHER_CMSH = "CMSH";
        public const string PUBLISHER_CMSH_HIS = "CMSH_HIS";
        public const string PUBLISHER_CMSL = "CMSL";
        public const string PUBLISHER_CMSL_HIS = "CMSL_HIS";
        public const string PUBLISHER_WMS = "WMS";
        public const string PUBLISHER_ROC_CTRL_DQCR = "ROC_CTRL_DQCR";
        public const string PUBLISHER_ROC_CTRL_DQST = "ROC_CTRL_DQST";
        public const string PUBLISHER_ACOC_CTRL_DACR = "ACOC_CTRL_DACR";
        public const string PUBLISHER_ACOC_CTRL_DAST = "ACOC_CTRL_DAST";
        public const string PUBLISHER_CNRSOS = "CNRSOS";
        public const string PUBLISHER_CNRSRR = "CNRSRR";
        public const string PUBLISHER_CNRS_QCOS = "CNRS_QCOS";
        public const string PUBLISHER_TDSPOS = "TDSPOS";
        public const string PUBLISHER_TDSP_QCOS = "TDSP_QCOS";
        public const string PUBLISHER_CIU_STATUS = "CIU_STATUS";

        #region Property

        public string Id { get; set; }
        public int BufferSize { get; set; }
        public string TransId { get; set; }
        public int SamplingFrequency { get; set; }
        public bool HistorianActive { get; set; }
        public int HistorianInterval { get; set; }
        public int HistorianBufferSize { get; set; } = 2048;

        public bool ThreadRunning { get; private set; }

        /// <summary>
        /// Milliseconds waited between WorkFunc calls.
        /// </summary>
        public int ThreadInterval { get; set; } = 20;

        public int ThreadHeartBeat { get; private set; }

        /// <summary>
        /// Must be set before Start. Subclass WorkFunc calls it without a null check, so a null
        /// channel makes every cycle throw, which WorkThread logs as an error.
        /// </summary>
        public IPublishChannel PublisherChannel { get; set; }
        public Xlogger Logger { get; set; }

        #endregion

        /// <summary>
        /// The ThreadRunning guard means a second Start while running creates no second thread.
        /// </summary>
        public void Start()
        {
            if (ThreadRunning)
            {
                return;
            }

            ThreadRunning = true;
            m_Thread = new Thread(WorkThread)
            {
                IsBackground = true,
                Priority = ThreadPriority.Normal
            };
            m_Thread.Start();
        }

        public abstract void Initialize();

        public void Stop()
        {
            // The flush runs even when the thread is not running, before the ThreadRunning check
            // returns.
            if (HistorianActive)
            {
                HistorianFlush();
            }

            try
            {
                if (!ThreadRunning)
                {
                    return;
                }

                // Cleared before waking the thread so the loop condition ends it.
                ThreadRunning = false;
                if (m_Thread != null)
                {
                    // Set ends the wait between cycles; Join waits until the thread has exited
                    // before the reference is dropped.
                    m_ThreadWait.Set();
                    m_Thread.Join();
                }

                m_Thread = null;
            }
            catch (Exception ex)
            {
                Logger.Debug("Stop publisher fail.", ex);
            }
        }

        public abstract int GetBufferdCount();

        public abstract void ClearBuffer(bool onlyCanDiscard);

        public abstract void BufferMessage(MsgBase message);

        protected abstract void WorkFunc();

        protected abstract void HistorianFlush();

        #region Thread

        private readonly AutoResetEvent m_ThreadWait = new AutoResetEvent(false);
        private Thread m_Thread;

        private void WorkThread()
        {
            while (ThreadRunning)
            {
                try
                {
                    WorkFunc();
                }
                catch (ThreadAbortException)
                {
                    // DoNothing.
                }
                catch (Exception ex)
                {
                    // A failing cycle resets the heartbeat to 0 and the loop keeps running, so a
                    // dump shows the count restarting.
                    ThreadHeartBeat = 0;
                    Logger.Error("Thread publisher exception.", ex);
                }

                // Paces the loop by timeout; Stop sets this event to end the wait.
                m_ThreadWait.WaitOne(ThreadInterval);
                // Counts completed cycles, including those whose WorkFunc returned early.
                ThreadHeartBeat++;
            }
        }

        #endregion

        #region Dump

        /// <summary>
        /// Builds a dynamic snapshot. ChannnelConnected is false when no channel is set, so a
        /// missing channel does not throw here.
        /// </summary>
        public object GetDumpInfo()
        {
            dynamic info = new ExpandoObject();

            info.Publisher = Id;
            info.BufferCount = GetBufferdCount();
            info.ChannnelConnected = PublisherChannel != null && PublisherChannel.IsConnected();
            info.Info = GetDetailInfo();
            info.Thread = ThreadHeartBeat;
            return info;
        }

        protected abstract string GetDetailInfo();

        #endregion
    }
}
