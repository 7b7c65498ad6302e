/*
 * Builds, runs and shuts down the set of communication channels for one crane-side exchange
 * process. Initialize loads settings from appsettings.config in the application directory, copies
 * the crane identity into GlobalSettings, then creates and initializes each channel one at a time.
 * Start launches every channel and then the monitoring thread, whose work callback drives each
 * channel's FrameMove and periodically publishes a connection summary through the CMS datacenter.
 * Stop halts monitoring first, then stops all channels in parallel with an 8-second wait. The WST
 * UI client and both anticollision channels exist only when configured, so each use of them is
 * null-checked, while the remaining channels are always created.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Threading.Tasks;

using Newtonsoft.Json;

using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;

namespace DRAVEVIA.CIU.Contexts
{
    public class CmsContext : BaseContext
    {
        /// <summary>
        /// Null until Initialize runs; Force and MonitorStatus dereference it, so neither may be
        /// called before Initialize.
        /// </summary>
        private CiuSettings m_Settings;
        /// <summary>
        /// Set only as the last step of Initialize, so if any step throws, the flag stays false and
        /// a later call runs every step again.
        /// </summary>
        private bool m_IsInitialized;
        /// <summary>
        /// One instance reused for the process lifetime: each monitor tick overwrites its
        /// per-channel fields and publishes its Payload.
        /// </summary>
        private readonly ContextStatus m_Status = new ContextStatus();
        /// <summary>
        /// Starts at construction time, so the first status publication waits until
        /// Monitor.Interval has passed since the object was built, not since Start.
        /// </summary>
        private DateTime m_MonitorTime = DateTime.Now;
        
        public CmsContext()
        {
            // Assigned in the constructor so Initialize can log before any settings are read.
            this.Logger = XlogManager.Logger_CIU;
        }

        public override void Initialize()
        {
            if (m_IsInitialized)
            {
                throw new Exception("Already initialized.");
            }

            this.Logger.Info("Load settings...");
            // The settings file name and location are fixed; everything later in Initialize reads
            // from this object.
            m_Settings = CiuSettings.Load(Path.Combine(FileUtils.AppDirectory, "appsettings.config"));

            // Crane fields are copied into process-wide equipment identity, with CraneIndex cast
            // to int.
            GlobalSettings.EqptClass = m_Settings.CraneClass;
            GlobalSettings.EqptIndex = (int)m_Settings.CraneIndex;
            GlobalSettings.EqptId = m_Settings.CraneId;
            GlobalSettings.EqptName = m_Settings.CraneName;
            GlobalSettings.EqptAlias = m_Settings.CraneAlias;

            GlobalSettings.EnableInternalLogger = m_Settings.EnableInternalLogger;
            // Retention and cleanup timing are handed to base-class properties rather than kept
            // here.
            this.LogFileCleanDays = m_Settings.Cache.LogFileCacheDays;
            this.HisFileCleanDays = m_Settings.Cache.HisFileCacheDays;
            this.FileCleanInterval = m_Settings.Cache.CleanInterval;

            if (m_Settings.EnableInternalLogger)
            {
                XlogManager.EnableInternalLogger();
            }

            this.Logger.Info("Initialize environment...");
            // Runs before any channel is created, so the directories exist by the time channels
            // initialize.
            FileUtils.InitDirectories();

            this.Logger.Info("Initialize accs client of cms high speed...");
            // Every channel gets the same four things: a Name that StartChannel and StopChannel
            // match against, its own config section, a back-reference to this context and a
            // dedicated logger. Each is initialized before the next one is built, so an exception
            // stops construction of all later channels.
            this.AccsClient_CMSH = new AccsClient_CMSH
            {
                Name = "ACCS_CMSH",
                Config = m_Settings.AccsClient_CMSH,
                OwnerContext = this,
                Logger = XlogManager.Logger_ACCS_CMSH
            };
            this.AccsClient_CMSH.Initialize();

            this.Logger.Info("Initialize accs client of cms low speed...");
            this.AccsClient_CMSL = new AccsClient_CMSL
            {
                Name = "ACCS_CMSL",
                Config = m_Settings.AccsClient_CMSL,
                OwnerContext = this,
                Logger = XlogManager.Logger_ACCS_CMSL
            };
            this.AccsClient_CMSL.Initialize();

            // When disabled, AccsClient_WSTUI stays null and every later method skips it.
            if (m_Settings.EnableWstChannel)
            {
                this.Logger.Info("Initialize accs client of cms wst user interface(if need)...");
                this.AccsClient_WSTUI = new AccsClient_WSTUI
                {
                    Name = "ACCS_WSTUI",
                    Config = m_Settings.AccsClient_WSTUI,
                    OwnerContext = this,
                    Logger = XlogManager.Logger_ACCS_WSTUI
                };
                this.AccsClient_WSTUI.Initialize();
            }

            // Presence of the config section alone decides whether the anticollision client
            // exists; the same rule applies to the server below.
            if (m_Settings.AntiClient != null)
            {
                this.Logger.Info("Initialize anticollision client...");
                this.AntiClient = new AnticollisionClient
                {
                    Name = "ANTI_CLIENT",
                    Config = m_Settings.AntiClient,
                    OwnerContext = this,
                    Logger = XlogManager.Logger_ANTI_CLIENT
                };
                this.AntiClient.Initialize();
            }

            if (m_Settings.AntiServer != null)
            {
                this.Logger.Info("Initialize anticollision server...");
                this.AntiServer = new AnticollisionServer
                {
                    Name = "ANTI_SERVER",
                    Config = m_Settings.AntiServer,
                    OwnerContext = this,
                    Logger = XlogManager.Logger_ANTI_SERVER
                };
                this.AntiServer.Initialize();
            }

            this.Logger.Info("Initialize vms server of lors ...");
            this.VmsServer_LORS = new VmsServer_LORS
            {
                Name = "VMS_LORS",
                Config = m_Settings.VmsServer_LORS,
                OwnerContext = this,
                Logger = XlogManager.Logger_VMS_LORS
            };
            this.VmsServer_LORS.Initialize();

            this.Logger.Info("Initialize vms server of cabin ...");
            this.VmsServer_CABIN = new VmsServer_CABIN
            {
                Name = "VMS_CABIN",
                Config = m_Settings.VmsServer_CABIN,
                OwnerContext = this,
                Logger = XlogManager.Logger_VMS_CABIN
            };
            this.VmsServer_CABIN.Initialize();

            this.Logger.Info("Initialize tdsp server...");
            this.TdspServer = new TdspServer
            {
                Name = "TDSP",
                Config = m_Settings.TdspServer,
                OwnerContext = this,
                Logger = XlogManager.Logger_TDSP
            };
            this.TdspServer.Initialize();

            this.Logger.Info("Initialize cms datacenter...");
            this.CmsDatacenter = new CmsDatacenter
            {
                Name = "DC_CMS",
                Config = m_Settings.CmsDatacenter,
                OwnerContext = this,
                Logger = XlogManager.Logger_CMS
            };
            this.CmsDatacenter.Initialize();

            this.Logger.Info("Initialize lcms datacenter...");
            // Same type as the CMS datacenter with a different config and logger. It is always
            // created and started, but FrameMove drives it only when the low-speed ACCS client
            // reports EnableLcms.
            this.LcmsDatacenter = new CmsDatacenter
            {
                Name = "DC_LCMS",
                Config = m_Settings.LcmsDatacenter,
                OwnerContext = this,
                Logger = XlogManager.Logger_LCMS
            };
            this.LcmsDatacenter.Initialize();

            // Reached only if every channel initialized without throwing.
            m_IsInitialized = true;
        }

        /// <summary>
        /// Requires a completed Initialize, because the always-present channels are dereferenced
        /// without null checks. The tasks returned by StartAsync are discarded rather than awaited.
        /// </summary>
        public override void Start()
        {
            this.Logger.Info("Start accs client of cms high speed...");
            this.AccsClient_CMSH.StartAsync();

            this.Logger.Info("Start accs client of cms low speed...");
            this.AccsClient_CMSL.StartAsync();

            if (this.AccsClient_WSTUI != null)
            {
                this.Logger.Info("Start accs client of cms wst user interface...");
                this.AccsClient_WSTUI.StartAsync();
            }

            if (this.AntiClient != null)
            {
                this.Logger.Info("Start anticollision client...");
                this.AntiClient.StartAsync();
            }

            if (this.AntiServer != null)
            {
                this.Logger.Info("Start anticollision server...");
                this.AntiServer.StartAsync();
            }

            this.Logger.Info("Start vms server of lors ...");
            this.VmsServer_LORS.StartAsync();

            this.Logger.Info("Start vms server of cabin ...");
            this.VmsServer_CABIN.StartAsync();

            this.Logger.Info("Start tdsp server...");
            this.TdspServer.StartAsync();

            this.Logger.Info("Start cms datacenter...");
            this.CmsDatacenter.StartAsync();

            this.Logger.Info("Start lcms datacenter...");
            this.LcmsDatacenter.StartAsync();

            this.Logger.Info("Start monitoring...");
            // Monitoring starts only after StartAsync has been called on every channel.
            this.StartThread();

            Syslogger.AppStart(AppKind.CIU_EXCH);
        }

        /// <summary>
        /// Monitoring stops before any channel is told to stop. The StopAsync tasks are gathered so
        /// that all channels shut down in parallel under a single timeout.
        /// </summary>
        public override void Stop()
        {
            var tasks = new List<Task>();

            this.Logger.Info("Stop monitoring...");
            this.StopThread();

            if (this.AntiClient != null)
            {
                this.Logger.Info("Stop anticollision client...");
                tasks.Add(this.AntiClient.StopAsync());
            }

            if (this.AntiServer != null)
            {
                this.Logger.Info("Stop anticollision server...");
                tasks.Add(this.AntiServer.StopAsync());
            }

            this.Logger.Info("Stop accs client of cms high speed...");
            tasks.Add(this.AccsClient_CMSH.StopAsync());

            this.Logger.Info("Stop accs client of cms low speed...");
            tasks.Add(this.AccsClient_CMSL.StopAsync());

            if (this.AccsClient_WSTUI != null)
            {
                this.Logger.Info("Stop accs client of cms wst user interface...");
                tasks.Add(this.AccsClient_WSTUI.StopAsync());
            }

            this.Logger.Info("Stop vms server of lors ...");
            tasks.Add(this.VmsServer_LORS.StopAsync());

            this.Logger.Info("Stop vms server of cabin ...");
            tasks.Add(this.VmsServer_CABIN.StopAsync());

            this.Logger.Info("Stop tdsp server...");
            tasks.Add(this.TdspServer.StopAsync());

            this.Logger.Info("Stop cms datacenter...");
            tasks.Add(this.CmsDatacenter.StopAsync());

            this.Logger.Info("Stop lcms datacenter...");
            tasks.Add(this.LcmsDatacenter.StopAsync());

            try
            {
                // WaitAll returns false if any task is still running after 8000 ms; in that case
                // nothing is logged and shutdown continues anyway. A faulted task makes WaitAll
                // throw, which the catch logs at Debug level.
                if (Task.WaitAll(tasks.ToArray(), 8000))
                {
                    this.Logger.Info("System stoped...");
                }
            }
            catch (Exception ex)
            {
                this.Logger.Debug("System stop fail.", ex);
            }

            // Runs whether or not every channel stopped in time.
            Syslogger.AppClose(AppKind.CIU_EXCH);
        }

        /// <summary>
        /// Routes a forced value by index. The ACCS index list is checked first, so an index listed
        /// in both sets goes to the low-speed client. An index in neither set, or a WST index while
        /// the WST channel is absent, is silently ignored.
        /// </summary>
        public override void Force(short index, int value)
        {
            if (m_Settings.Forcing.Index_ACCS.Contains(index))
            {
                ((AccsClient_CMSL)this.AccsClient_CMSL).SetForceData(index, value);
                return;
            }

            if (this.AccsClient_WSTUI != null && m_Settings.Forcing.Index_WST.Contains(index))
            {
                ((AccsClient_WSTUI)this.AccsClient_WSTUI).SetForceData(index, value);
                return;
            }
        }

        /// <summary>
        /// Each pass of the monitoring loop first advances every channel, then runs the throttled
        /// status check.
        /// </summary>
        protected override void ContextWorkFun()
        {
            this.FrameMove();
            this.MonitorStatus();
        }

        /// <summary>
        /// Runs on the monitoring thread; optional channels are advanced only when they exist.
        /// </summary>
        private void FrameMove()
        {
            this.AccsClient_CMSH.FrameMove();
            this.AccsClient_CMSL.FrameMove();

            if (this.AccsClient_WSTUI != null)
            {
                this.AccsClient_WSTUI.FrameMove();
            }

            if (this.AntiClient != null)
            {
                this.AntiClient.FrameMove();
            }

            if (this.AntiServer != null)
            {
                this.AntiServer.FrameMove();
            }

            this.VmsServer_LORS.FrameMove();
            this.VmsServer_CABIN.FrameMove();
            this.TdspServer.FrameMove();
            this.CmsDatacenter.FrameMove();

            if (this.AccsClient_CMSL.EnableLcms)
            {
                this.LcmsDatacenter.FrameMove();
            }
        }

        /// <summary>
        /// Publishes at most once per Monitor.Interval milliseconds, and only while the CMS
        /// datacenter is connected. Example with Interval 1000: after a publish at t=0, a call at
        /// t=600 returns early and a call at t=1050 publishes and resets the timer.
        /// </summary>
        private void MonitorStatus()
        {
            // m_MonitorTime is not updated on this path, so once the connection returns, the first
            // tick publishes immediately if the interval has already elapsed.
            if (!this.CmsDatacenter.IsConnected())
            {
                return;
            }

            if ((DateTime.Now - m_MonitorTime).TotalMilliseconds < m_Settings.Monitor.Interval)
            {
                return;
            }

            m_Status.SetStatus_ACCS_CMSH(this.AccsClient_CMSH.Connected);
            m_Status.SetStatus_ACCS_CMSL(this.AccsClient_CMSL.Connected);

            // With no WST channel its status is never set and keeps whatever ContextStatus holds
            // by default; the anticollision channels are not reported at all.
            if (this.AccsClient_WSTUI != null)
            {
                m_Status.SetStatus_ACCS_WSTUI(this.AccsClient_WSTUI.Connected);
            }

            m_Status.SetStatus_VMS_LORS(this.VmsServer_LORS.ServerStarted, this.VmsServer_LORS.ClientConnected);
            m_Status.SetStatus_VMS_CABIN(this.VmsServer_CABIN.ServerStarted, this.VmsServer_CABIN.ClientConnected);
            m_Status.SetStatus_TDSP(this.TdspServer.ServerStarted, this.TdspServer.ClientConnected);
            // LCMS status is reported even when EnableLcms is off and its FrameMove is skipped.
            m_Status.SetStatus_LCMS(this.LcmsDatacenter.IsConnected());

            this.CmsDatacenter.PublishStatus(m_Status.Payload);
            // Reset only after a successful publish call, so an exception in PublishStatus leaves
            // the timer unchanged and the next tick retries.
            m_MonitorTime = DateTime.Now;
        }

        public override string LoggerTest(string name)
        {
            return XlogManager.LoggerTest(name);
        }

        /// <summary>
        /// Matches the channel against the Name values set in Initialize, ignoring case, so
        /// "accs_cmsh" selects ACCS_CMSH; the first match wins. Each branch starts its channel only
        /// if it is not already running. Clients check Connected, servers check ServerStarted, and
        /// datacenters check IsConnected(). A name that matches nothing, including an optional
        /// channel that was never created, throws.
        /// </summary>
        public override void StartChannel(string channel)
        {
            this.Logger.Info($"User try start channel of {channel}...");

            if (string.Equals(channel, this.AccsClient_CMSH.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.AccsClient_CMSH.Connected)
                {
                    this.AccsClient_CMSH.StartAsync();
                }
            }
            else if (string.Equals(channel, this.AccsClient_CMSL.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.AccsClient_CMSL.Connected)
                {
                    this.AccsClient_CMSL.StartAsync();
                }
            }
            else if (this.AccsClient_WSTUI != null && string.Equals(channel, this.AccsClient_WSTUI.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.AccsClient_WSTUI.Connected)
                {
                    this.AccsClient_WSTUI.StartAsync();
                }
            }
            else if (string.Equals(channel, this.VmsServer_LORS.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.VmsServer_LORS.ServerStarted)
                {
                    this.VmsServer_LORS.StartAsync();
                }
            }
            else if (string.Equals(channel, this.VmsServer_CABIN.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.VmsServer_CABIN.ServerStarted)
                {
                    this.VmsServer_CABIN.StartAsync();
                }
            }
            else if (string.Equals(channel, this.TdspServer.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.TdspServer.ServerStarted)
                {
                    this.TdspServer.StartAsync();
                }
            }
            else if (string.Equals(channel, this.CmsDatacenter.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.CmsDatacenter.IsConnected())
                {
                    this.CmsDatacenter.StartAsync();
                }
            }
            else if (string.Equals(channel, this.LcmsDatacenter.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.LcmsDatacenter.IsConnected())
                {
                    this.LcmsDatacenter.StartAsync();
                }
            }
            else if (this.AntiClient != null && string.Equals(channel, this.AntiClient.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.AntiClient.Connected)
                {
                    this.AntiClient.StartAsync();
                }
            }
            else if (this.AntiServer != null && string.Equals(channel, this.AntiServer.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.AntiServer.ServerStarted)
                {
                    this.AntiServer.StartAsync();
                }
            }
            else
            {
                throw new Exception($"Unknown channel name of {channel}.");
            }
        }

        /// <summary>
        /// Uses the same name matching as StartChannel, but stops the channel without checking its
        /// state and without awaiting the returned task. Unknown names throw.
        /// </summary>
        public override void StopChannel(string channel)
        {
            this.Logger.Info($"User try stop channel of {channel}...");

            if (string.Equals(channel, this.AccsClient_CMSH.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.AccsClient_CMSH.StopAsync();
            }
            else if (string.Equals(channel, this.AccsClient_CMSL.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.AccsClient_CMSL.StopAsync();
            }
            else if (this.AccsClient_WSTUI != null && string.Equals(channel, this.AccsClient_WSTUI.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.AccsClient_WSTUI.StopAsync();
            }
            else if (string.Equals(channel, this.VmsServer_LORS.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.VmsServer_LORS.StopAsync();
            }
            else if (string.Equals(channel, this.VmsServer_CABIN.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.VmsServer_CABIN.StopAsync();
            }
            else if (string.Equals(channel, this.TdspServer.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.TdspServer.StopAsync();
            }
            else if (string.Equals(channel, this.CmsDatacenter.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.CmsDatacenter.StopAsync();
            }
            else if (string.Equals(channel, this.LcmsDatacenter.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.LcmsDatacenter.StopAsync();
            }
            else if (this.AntiClient != null && string.Equals(channel, this.AntiClient.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.AntiClient.StopAsync();
            }
            else if (this.AntiServer != null && string.Equals(channel, this.AntiServer.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.AntiServer.StopAsync();
            }
            else
            {
                throw new Exception($"Unknown channel name of {channel}.");
            }
        }

        /// <summary>
        /// Gathers each channel's diagnostic output into one indented JSON object. The keys are
        /// fixed labels, independent of channel Name, and keys for absent optional channels are
        /// simply omitted.
        /// </summary>
        public override string Dumpsys()
        {
            try
            {
                dynamic data = new ExpandoObject();
                data.ACCS_CMSH = this.AccsClient_CMSH.Dumpsys();
                data.ACCS_CMSL = this.AccsClient_CMSL.Dumpsys();

                if (this.AccsClient_WSTUI != null)
                {
                    data.ACCS_WSTUI = this.AccsClient_WSTUI.Dumpsys();
                }

                data.VMS_LORS = this.VmsServer_LORS.Dumpsys();
                data.VMS_CABIN = this.VmsServer_CABIN.Dumpsys();
                data.TDSP = this.TdspServer.Dumpsys();
                data.CMS = this.CmsDatacenter.Dumpsys();
                data.LCMS = this.LcmsDatacenter.Dumpsys();

                if (this.AntiClient != null)
                {
                    data.ANTICOLLISION_CLIENT = this.AntiClient.Dumpsys();
                }

                if (this.AntiServer != null)
                {
                    data.ANTICOLLISION_SERVER = this.AntiServer.Dumpsys();
                }

                // Heartbeat data from the base class is included, so the dump also shows whether
                // the monitoring loop is alive.
                data.ThreadMonitor = this.ThreadHeartBeat;

                return JsonConvert.SerializeObject(data, Formatting.Indented);
            }
            catch (Exception ex)
            {
                // Any failure while collecting or serializing is returned as the exception text
                // instead of JSON, so callers always get a string back.
                return ex.ToString();
            }
        }
    }
}
