using System;
using System.IO;
using System.Threading;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Logging;

namespace DRAVEVIA.CIU.Base
{
    /// <summary>
    /// A context owns the links of one CIU kind and steps them on one background thread. The
    /// links a context leaves out stay null.
    /// </summary>
    public abstract class BaseContext
    {
        /// <summary>
        /// Milliseconds between two cycles of the monitoring thread.
        /// </summary>
        public const int ThreadInterval = 20;

        private Thread m_Thread;
        private volatile bool m_ThreadRunning;
        private readonly AutoResetEvent m_ThreadWait = new AutoResetEvent(false);
        private DateTime m_FileCleanTime = DateTime.MinValue;

        public Xlogger Logger { get; set; }

        public BaseAccsClient AccsClient_CMSH { get; set; }
        public BaseAccsClient AccsClient_CMSL { get; set; }
        public BaseAccsClient AccsClient_WSTUI { get; set; }
        public BaseAccsClient AccsClient_Console { get; set; }
        public BaseAccsClient AccsClient_QCMS { get; set; }
        public BaseAnticollisionClient AntiClient { get; set; }
        public BaseAnticollisionServer AntiServer { get; set; }
        public BaseVmsServer VmsServer_LORS { get; set; }
        public BaseVmsServer VmsServer_CABIN { get; set; }
        public BaseTdspServer TdspServer { get; set; }
        public BaseConsoleServer ConsoleServer_RocControl { get; set; }
        public BaseConsoleServer ConsoleServer_RocView { get; set; }
        public BaseConsoleServer ConsoleServer_AcocControl { get; set; }
        public BaseConsoleServer ConsoleServer_AcocView { get; set; }
        public BaseAudioClient AudioClient { get; set; }
        public BaseWmsClient WmsClient_PT { get; set; }
        public BaseWmsClient WmsClient_ST { get; set; }
        public BaseWmsClient WmsClient_LP { get; set; }
        public BaseCnrsClient CnrsClient { get; set; }
        public BaseCmsDatacenter CmsDatacenter { get; set; }
        public BaseCmsDatacenter LcmsDatacenter { get; set; }

        /// <summary>
        /// Log files older than this many days are deleted; 0 or less keeps them.
        /// </summary>
        public int LogFileCleanDays { get; set; }

        /// <summary>
        /// Historian (.his) files older than this many days are deleted; 0 or less keeps them.
        /// </summary>
        public int HisFileCleanDays { get; set; }

        /// <summary>
        /// Milliseconds between two file cleanings; 0 or less turns cleaning off.
        /// </summary>
        public int FileCleanInterval { get; set; }

        /// <summary>
        /// Counts the cycles of the monitoring thread; set back to 0 when a cycle throws.
        /// </summary>
        public int ThreadHeartBeat { get; private set; }

        public abstract void Initialize();
        public abstract void Start();
        public abstract void Stop();
        public abstract void Force(short index, int value);
        public abstract string LoggerTest(string name);
        public abstract void StartChannel(string channel);
        public abstract void StopChannel(string channel);
        public abstract string Dumpsys();

        protected abstract void ContextWorkFun();

        /// <summary>
        /// Cleans the files of a CNRS cache; the base has none.
        /// </summary>
        protected virtual void CleanCnrsFiles()
        {
        }

        protected void StartThread()
        {
            if (m_ThreadRunning)
            {
                return;
            }
            m_ThreadRunning = true;
            m_Thread = new Thread(WorkThread) { IsBackground = true, Name = GetType().Name };
            m_Thread.Start();
        }

        protected void StopThread()
        {
            if (!m_ThreadRunning)
            {
                return;
            }
            m_ThreadRunning = false;
            m_ThreadWait.Set();
            if (m_Thread != Thread.CurrentThread)
            {
                m_Thread?.Join();
            }
            m_Thread = null;
        }

        private void WorkThread()
        {
            while (m_ThreadRunning)
            {
                try
                {
                    ContextWorkFun();
                    CleanFiles();
                    ThreadHeartBeat++;
                }
                catch (Exception ex)
                {
                    ThreadHeartBeat = 0;
                    Logger.Error("Thread context exception.", ex);
                }
                m_ThreadWait.WaitOne(ThreadInterval);
            }
        }

        private void CleanFiles()
        {
            if (FileCleanInterval <= 0 || (DateTime.Now - m_FileCleanTime).TotalMilliseconds < FileCleanInterval)
            {
                return;
            }
            m_FileCleanTime = DateTime.Now;

            var n = DeleteFiles(FileUtils.LogDirectory, LogFileCleanDays);
            n += DeleteFiles(FileUtils.CacheDirectory_CMSH, HisFileCleanDays, "*.his");
            n += DeleteFiles(FileUtils.CacheDirectory_CMSL, HisFileCleanDays, "*.his");
            if (n != 0)
            {
                Logger.Info($"Clean {n} log and his files.");
            }
            CleanCnrsFiles();
        }

        /// <summary>
        /// Deletes the files and folders directly in directory last written more than days ago;
        /// returns how many. Nothing is deleted when days is 0 or less or the directory is missing.
        /// </summary>
        protected int DeleteFiles(string directory, int days, string pattern = "*")
        {
            if (days <= 0 || string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return 0;
            }
            var limit = DateTime.Now.AddDays(-days);
            var n = 0;
            foreach (var entry in new DirectoryInfo(directory).EnumerateFileSystemInfos(pattern))
            {
                if (entry.LastWriteTime >= limit)
                {
                    continue;
                }
                if (entry is DirectoryInfo folder)
                {
                    folder.Delete(true);
                }
                else
                {
                    entry.Delete();
                }
                n++;
            }
            return n;
        }
    }
}
