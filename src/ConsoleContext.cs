/*
 * Builds and runs one console context. Initialize reads appsettings.config from the application
 * directory and copies crane identity and cache limits into shared settings. It then creates and
 * initializes an ACCS console client, an optional audio client, four console servers and a CMS
 * datacenter. Start launches the client, audio and datacenter channels plus the monitoring thread,
 * whose work step pumps frames and periodically publishes channel status to the datacenter.
 * StartChannel and StopChannel toggle a single channel by name, Dumpsys gathers every channel's
 * state into JSON, and Stop halts the thread before stopping all channels concurrently.
 */
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Common;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// The channel objects live in base-class properties assigned by Initialize, so Initialize must
    /// run before Start, StartChannel, StopChannel, the work step or Dumpsys, which all use them
    /// and the loaded settings.
    /// </summary>
    public class ConsoleContext : BaseContext
    {
        /// <summary>
        /// Null until Initialize loads it; MonitorStatus reads Monitor.Interval from it on every
        /// throttled check.
        /// </summary>
        private CiuSettings m_Settings;

        /// <summary>
        /// Set only after every channel has initialized, so a failure partway leaves it false and a
        /// later call runs the whole sequence again.
        /// </summary>
        private bool m_IsInitialized = false;

        /// <summary>
        /// One status object reused for every publish; each due monitoring pass refreshes all five
        /// channel entries before sending its Payload.
        /// </summary>
        private readonly ContextStatus m_Status = new ContextStatus();

        /// <summary>
        /// Time of the last status publish, seeded with construction time so the first publish
        /// waits at least one monitor interval after the context is created.
        /// </summary>
        private DateTime m_MonitorTime = DateTime.Now;

        public ConsoleContext()
        {
            // Assigned here so Initialize can log its very first step.
            this.Logger = XlogManager.Logger_CIU;
        }

        public override void Initialize()
        {
            // A second call throws instead of building new channels over the existing ones.
            if (this.m_IsInitialized)
            {
                throw new Exception("Already initialized.");
            }

            this.Logger.Info("Load settings...");
            // Settings must load before anything else, since every following step reads from them.
            this.m_Settings = CiuSettings.Load(Path.Combine(FileUtils.AppDirectory, "appsettings.config"));

            // Copies the crane identity and logging switches into GlobalSettings, where they are
            // shared beyond this context.
            GlobalSettings.EqptClass = this.m_Settings.CraneClass;
            GlobalSettings.EqptIndex = this.m_Settings.CraneIndex;
            GlobalSettings.EqptId = this.m_Settings.CraneId;
            GlobalSettings.EqptName = this.m_Settings.CraneName;
            GlobalSettings.EqptAlias = this.m_Settings.CraneAlias;
            GlobalSettings.LinkupErrors = this.m_Settings.LinkupErrors;
            GlobalSettings.EnableInternalLogger = this.m_Settings.EnableInternalLogger;

            // Cache settings become the base class's log and history file retention days and its
            // clean interval.
            this.LogFileCleanDays = this.m_Settings.Cache.LogFileCacheDays;
            this.HisFileCleanDays = this.m_Settings.Cache.HisFileCacheDays;
            this.FileCleanInterval = this.m_Settings.Cache.CleanInterval;

            if (this.m_Settings.EnableInternalLogger)
            {
                XlogManager.EnableInternalLogger();
            }

            this.Logger.Info("Initialize environment...");
            FileUtils.InitDirectories();

            this.Logger.Info("Initialize accs client of console...");
            // Each channel gets a fixed Name, which StartChannel and StopChannel compare against,
            // this context as owner, and its own logger.
            this.AccsClient_Console = new AccsClient_CONSOLE
            {
                Name = "ACCS_CONSOLE",
                Config = this.m_Settings.AccsClient_Console,
                OwnerContext = this,
                Logger = XlogManager.Logger_ACCS_CONSOLE
            };
            this.AccsClient_Console.Initialize();

            // The audio client is optional: with no AudioClient section it is never created, and
            // every later use of it checks for null.
            if (this.m_Settings.AudioClient != null)
            {
                this.Logger.Info("Initialize audio client...");
                this.AudioClient = new AudioClient
                {
                    Name = "AUDIO",
                    OwnerContext = this,
                    Config = this.m_Settings.AudioClient,
                    Logger = XlogManager.Logger_AUDIO
                };
                this.AudioClient.Initialize();
            }

            this.Logger.Info("Initialize console server of roc control...");
            // Controller true marks the control server and false the view server; both ROC servers
            // share the ROC decoder settings, or null when audio is not configured.
            this.ConsoleServer_RocControl = new ConsoleServer_ROC
            {
                Name = "ROC_CONTROL",
                Controller = true,
                Config = this.m_Settings.ConsoleServer_RocControl,
                AudioConfig = this.m_Settings.AudioClient == null ? null : this.m_Settings.AudioClient.Decoder_ROC,
                OwnerContext = this,
                Logger = XlogManager.Logger_ROC_CONTROL
            };
            this.ConsoleServer_RocControl.Initialize();

            this.Logger.Info("Initialize console server of roc view...");
            this.ConsoleServer_RocView = new ConsoleServer_ROC
            {
                Name = "ROC_VIEW",
                Controller = false,
                Config = this.m_Settings.ConsoleServer_RocView,
                AudioConfig = this.m_Settings.AudioClient == null ? null : this.m_Settings.AudioClient.Decoder_ROC,
                OwnerContext = this,
                Logger = XlogManager.Logger_ROC_VIEW
            };
            this.ConsoleServer_RocView.Initialize();

            this.Logger.Info("Initialize console server of acoc control...");
            // The ACOC pair mirrors the ROC pair but takes the ACOC decoder settings.
            this.ConsoleServer_AcocControl = new ConsoleServer_ACOC
            {
                Name = "ACOC_CONTROL",
                Controller = true,
                Config = this.m_Settings.ConsoleServer_AcocControl,
                AudioConfig = this.m_Settings.AudioClient == null ? null : this.m_Settings.AudioClient.Decoder_ACOC,
                OwnerContext = this,
                Logger = XlogManager.Logger_ACOC_CONTROL
            };
            this.ConsoleServer_AcocControl.Initialize();

            this.Logger.Info("Initialize console server of acoc view...");
            this.ConsoleServer_AcocView = new ConsoleServer_ACOC
            {
                Name = "ACOC_VIEW",
                Controller = false,
                Config = this.m_Settings.ConsoleServer_AcocView,
                AudioConfig = this.m_Settings.AudioClient == null ? null : this.m_Settings.AudioClient.Decoder_ACOC,
                OwnerContext = this,
                Logger = XlogManager.Logger_ACOC_VIEW
            };
            this.ConsoleServer_AcocView.Initialize();

            this.Logger.Info("Initialize cms datacenter...");
            this.CmsDatacenter = new CmsDatacenter
            {
                Name = "DC_CMS",
                Config = this.m_Settings.CmsDatacenter,
                OwnerContext = this,
                Logger = XlogManager.Logger_CMS,
            };
            this.CmsDatacenter.Initialize();

            this.m_IsInitialized = true;
        }

        /// <summary>
        /// Launches the ACCS client, optional audio client and CMS datacenter without awaiting
        /// their tasks, then starts the monitoring thread and records the application start.
        /// </summary>
        public override void Start()
        {
            this.Logger.Info("Start accs client of console...");
            this.AccsClient_Console.StartAsync();

            if (this.AudioClient != null)
            {
                this.Logger.Info("Start audio client...");
                this.AudioClient.StartAsync();
            }

            this.Logger.Info("Star cms datacenter...");
            this.CmsDatacenter.StartAsync();

            this.Logger.Info("Start monitoring...");
            this.StartThread();

            Syslogger.AppStart(AppKind.CIU);
        }

        public override void Stop()
        {
            // Stop tasks are collected so all channels shut down concurrently under one shared
            // timeout.
            var jobs = new List<Task>();

            this.Logger.Info("Stop monitoring...");
            this.StopThread();

            this.Logger.Info("Stop console server of roc control ...");
            jobs.Add(this.ConsoleServer_RocControl.StopAsync());

            this.Logger.Info("Stop console server of roc view ...");
            jobs.Add(this.ConsoleServer_RocView.StopAsync());

            this.Logger.Info("Stop console server of acoc control ...");
            jobs.Add(this.ConsoleServer_AcocControl.StopAsync());

            this.Logger.Info("Stop console server of acoc view ...");
            jobs.Add(this.ConsoleServer_AcocView.StopAsync());

            this.Logger.Info("Stop accs client of console...");
            jobs.Add(this.AccsClient_Console.StopAsync());

            if (this.AudioClient != null)
            {
                this.Logger.Info("Stop audio client...");
                jobs.Add(this.AudioClient.StopAsync());
            }

            this.Logger.Info("Stop cms datacenter...");
            jobs.Add(this.CmsDatacenter.StopAsync());

            try
            {
                // Waits up to 5000 ms for all stops; on timeout WaitAll returns false and nothing
                // is logged, while a faulted or cancelled stop task raises an AggregateException
                // that the catch logs at debug level.
                if (Task.WaitAll(jobs.ToArray(), 5000))
                {
                    this.Logger.Info("System stoped...");
                }
            }
            catch (Exception x)
            {
                this.Logger.Debug("System stop fail.", x);
            }

            // Recorded whether the stops finished, timed out or failed.
            Syslogger.AppClose(AppKind.CIU);
        }

        public override void Force(short index, int value)
        {
        }

        /// <summary>
        /// One monitoring step: advance the ACCS client and datacenter, then publish status if it
        /// is due.
        /// </summary>
        protected override void ContextWorkFun()
        {
            this.FrameMove();

            this.MonitorStatus();
        }

        private void FrameMove()
        {
            this.AccsClient_Console.FrameMove();
            this.CmsDatacenter.FrameMove();
        }

        private void MonitorStatus()
        {
            // Without a datacenter connection there is nowhere to publish; m_MonitorTime is left
            // unchanged, so a publish follows on the first connected step once the interval has
            // passed.
            if (!this.CmsDatacenter.IsConnected())
            {
                return;
            }

            // Throttle: with an interval of 1000 and the last publish at time t, a step at t+400
            // ms returns here, while one at t+1000 ms publishes and resets the timer.
            if ((DateTime.Now - this.m_MonitorTime).TotalMilliseconds < this.m_Settings.Monitor.Interval)
            {
                return;
            }

            // Snapshot of the client connection and each server's started and client-connected
            // state, written into the reused status object.
            this.m_Status.SetStatus_ACCS_CONSOLE(this.AccsClient_Console.Connected);

            this.m_Status.SetStatus_ROC_CONTROL(
                this.ConsoleServer_RocControl.ServerStarted,
                this.ConsoleServer_RocControl.ClientConnected
                );

            this.m_Status.SetStatus_ROC_VIEW(
                this.ConsoleServer_RocView.ServerStarted,
                this.ConsoleServer_RocView.ClientConnected
                );

            this.m_Status.SetStatus_ACOC_CONTROL(
                this.ConsoleServer_AcocControl.ServerStarted,
                this.ConsoleServer_AcocControl.ClientConnected
                );

            this.m_Status.SetStatus_ACOC_VIEW(
                this.ConsoleServer_AcocView.ServerStarted,
                this.ConsoleServer_AcocView.ClientConnected
                );

            this.CmsDatacenter.PublishStatus(this.m_Status.Payload);

            // If PublishStatus throws, the timer is not reset and the exception leaves this
            // method.
            this.m_MonitorTime = DateTime.Now;
        }

        public override string LoggerTest(string name)
        {
            return XlogManager.LoggerTest(name);
        }

        /// <summary>
        /// Looks the channel up by the Name given in Initialize, ignoring case, so "roc_view"
        /// matches ROC_VIEW; a channel is started only if not already connected or started, and the
        /// start task is not awaited.
        /// </summary>
        public override void StartChannel(string channel)
        {
            this.Logger.Info($"User try start channel of {channel}...");

            if (string.Equals(channel, this.AccsClient_Console.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.AccsClient_Console.Connected)
                {
                    this.AccsClient_Console.StartAsync();
                }

                return;
            }

            if (string.Equals(channel, this.ConsoleServer_RocControl.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.ConsoleServer_RocControl.ServerStarted)
                {
                    this.ConsoleServer_RocControl.StartAsync();
                }

                return;
            }

            if (string.Equals(channel, this.ConsoleServer_RocView.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.ConsoleServer_RocView.ServerStarted)
                {
                    this.ConsoleServer_RocView.StartAsync();
                }

                return;
            }

            if (string.Equals(channel, this.ConsoleServer_AcocControl.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.ConsoleServer_AcocControl.ServerStarted)
                {
                    this.ConsoleServer_AcocControl.StartAsync();
                }

                return;
            }

            if (string.Equals(channel, this.ConsoleServer_AcocView.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.ConsoleServer_AcocView.ServerStarted)
                {
                    this.ConsoleServer_AcocView.StartAsync();
                }

                return;
            }

            // The audio client is started on every match with no running check, and is matched
            // only when it exists; otherwise its name falls through to the unknown-channel
            // exception.
            if (this.AudioClient != null && string.Equals(channel, this.AudioClient.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.AudioClient.StartAsync();
                return;
            }

            if (string.Equals(channel, this.CmsDatacenter.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.CmsDatacenter.IsConnected())
                {
                    this.CmsDatacenter.StartAsync();
                }

                return;
            }

            // Names matching no channel, including null, end here.
            throw new Exception($"Unknown channel name of {channel}.");
        }

        /// <summary>
        /// Uses the same case-insensitive lookup as StartChannel, but stops without checking state
        /// first and does not await the returned task.
        /// </summary>
        public override void StopChannel(string channel)
        {
            this.Logger.Info($"User try stop channel of {channel}...");

            if (string.Equals(channel, this.AccsClient_Console.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.AccsClient_Console.StopAsync();
                return;
            }

            if (string.Equals(channel, this.ConsoleServer_RocControl.Name, StringComparison.OrdinalIgnoreCase))
            {
                // Console servers only stop listening here, whereas Stop calls their StopAsync.
                this.ConsoleServer_RocControl.StopListeningAsync();
                return;
            }

            if (string.Equals(channel, this.ConsoleServer_RocView.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.ConsoleServer_RocView.StopListeningAsync();
                return;
            }

            if (string.Equals(channel, this.ConsoleServer_AcocControl.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.ConsoleServer_AcocControl.StopListeningAsync();
                return;
            }

            if (string.Equals(channel, this.ConsoleServer_AcocView.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.ConsoleServer_AcocView.StopListeningAsync();
                return;
            }

            if (this.AudioClient != null && string.Equals(channel, this.AudioClient.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.AudioClient.StopAsync();
                return;
            }

            if (string.Equals(channel, this.CmsDatacenter.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.CmsDatacenter.StopAsync();
                return;
            }

            throw new Exception($"Unknown channel name of {channel}.");
        }

        /// <summary>
        /// Builds one JSON object keyed by channel, each value being that channel's own Dumpsys
        /// result, plus the base thread heartbeat.
        /// </summary>
        public override string Dumpsys()
        {
            try
            {
                // ExpandoObject lets each assignment below add a property, which Json.NET
                // serializes as a key.
                dynamic status = new ExpandoObject();

                status.ACCS_CONSOLE = this.AccsClient_Console.Dumpsys();
                status.ROC_CONTROL = this.ConsoleServer_RocControl.Dumpsys();
                status.ROC_VIEW = this.ConsoleServer_RocView.Dumpsys();
                status.ACOC_CONTROL = this.ConsoleServer_AcocControl.Dumpsys();
                status.ACOC_VIEW = this.ConsoleServer_AcocView.Dumpsys();

                // Without an audio client the AudioClient key is left out of the JSON instead of
                // being null.
                if (this.AudioClient != null)
                {
                    status.AudioClient = this.AudioClient.Dumpsys();
                }

                status.CMS = this.CmsDatacenter.Dumpsys();
                status.ThreadMonitor = this.ThreadHeartBeat;

                return JsonConvert.SerializeObject(status, Formatting.Indented);
            }
            catch (Exception x)
            {
                // Any failure, such as a channel's Dumpsys throwing, returns the exception text in
                // place of JSON, so callers get a string either way.
                return x.ToString();
            }
        }
    }
}
