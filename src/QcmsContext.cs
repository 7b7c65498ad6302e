/*
 * Sets up and runs the QCMS equipment context, which owns six communication modules: the ACCS_QCMS
 * client, three WMS channels (PT, ST, LP), the CNRS client and the CMS datacenter. Initialize
 * reads appsettings.config, copies the crane identity and cache options into global and inherited
 * settings, then builds and initializes each module. Start launches the modules and the monitoring
 * thread, and Stop stops them and waits a bounded time for them to finish. ContextWorkFun advances
 * every module each cycle and, at the configured interval, publishes a connection status word
 * through the CMS datacenter. Start, Stop, Force and the channel methods all use the modules that
 * Initialize creates, so Initialize must run first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Threading.Tasks;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// Implemetation of qcms context.
    /// </summary>
    public class QcmsContext : BaseContext
    {
        #region 成员变量

        /// <summary>
        /// The business xml of ciu.
        /// </summary>
        private CiuSettings m_Settings = null;

        /// <summary>
        /// 上下文初始化标志.
        /// </summary>
        private bool m_IsInitialized = false;

        /// <summary>
        /// The system status.
        /// </summary>
        private readonly ContextStatus m_Status = new ContextStatus();

        /// <summary>
        /// 上次状态监控的时间.
        /// </summary>
        private DateTime m_MonitorTime = DateTime.Now;

        #endregion

        #region 构造函数

        /// <summary>
        /// Initializes a new instance of the Context class.
        /// </summary>
        public QcmsContext()
        {
            // 注入系统默认的日志记录器.
            this.Logger = XlogManager.Logger_CIU;
        }
        #endregion

        #region 抽象方法实现
        /// <summary>
        /// 初始化上下文.
        /// </summary>
        public override void Initialize()
        {
            // 不能重入.
            if (m_IsInitialized)
            {
                // A second call throws. m_IsInitialized is set only on the last line, so if any
                // step below throws, the flag stays false and a later call rebuilds every module
                // from the start.
                throw new Exception("Already initialized.");
            }

            // 加载配置文本
            //
            Logger.Info("Load settings...");
            // The configuration file is read from the application directory, not the working
            // directory. Every later step reads from m_Settings.
            m_Settings = CiuSettings.Load(Path.Combine(FileUtils.AppDirectory, "appsettings.config"));

            // 初始化本应用的当前设备信息
            //
            GlobalSettings.EqptClass = m_Settings.CraneClass;
            // The crane index is explicitly cast to Int32 before it is stored globally. The other
            // identity fields are copied unchanged.
            GlobalSettings.EqptIndex = (Int32)m_Settings.CraneIndex;
            GlobalSettings.EqptId = m_Settings.CraneId;
            GlobalSettings.EqptName = m_Settings.CraneName;
            GlobalSettings.EqptAlias = m_Settings.CraneAlias;
            GlobalSettings.LinkupErrors = m_Settings.LinkupErrors;

            // 初始化应用级选项.
            //
            GlobalSettings.EnableInternalLogger = m_Settings.EnableInternalLogger;
            // These retention values go to inherited properties rather than to GlobalSettings. The
            // CNRS retention is read separately in CleanCnrsFiles.
            LogFileCleanDays = m_Settings.Cache.LogFileCacheDays;
            HisFileCleanDays = m_Settings.Cache.HisFileCacheDays;
            FileCleanInterval = m_Settings.Cache.CleanInterval;

            // 是否开启框架的内置日志记录.
            //
            if (m_Settings.EnableInternalLogger)
            {
                // This only switches internal logging on. A false setting leaves the logger
                // manager in whatever state it already has.
                XlogManager.EnableInternalLogger();
            }

            // 初始化环境(必须放在日志记录器初始化之后).
            //
            Logger.Info("Initialize environment...");
            FileUtils.InitDirectories();

            // 加载QCMS通讯模块.
            //
            Logger.Info("Initialize accs client of qcms...");
            // Every module gets a Name, its own Config section, this context as owner and a
            // dedicated logger before Initialize is called. StartChannel and StopChannel later
            // match these Name values without regard to case.
            this.AccsClient_QCMS = new AccsClient_QCMS()
            {
                Name = "ACCS_QCMS",
                Config = m_Settings.AccsClient_QCMS,
                OwnerContext = this,
                Logger = XlogManager.Logger_ACCS_QCMS,
            };
            this.AccsClient_QCMS.Initialize();

            // 加载primary trolley的WMS通讯模块.
            //
            Logger.Info("Initialize wms client of primary trolley...");
            // UsingEsbClient picks between two implementations for the same WMS_PT slot. The rest
            // of the context only calls Initialize, StartAsync, StopAsync, FrameMove, IsConnected,
            // ForceSendStartupMessage and Dumpsys on it, so both variants must support those
            // calls.
            if (m_Settings.WmsClient_PT.UsingEsbClient)
            {
                this.WmsClient_PT = new WmsClient_Primary()
                {
                    Name = "WMS_PT",
                    Config = m_Settings.WmsClient_PT,
                    OwnerContext = this,
                    Logger = XlogManager.Logger_WMS_PRIMARY,
                };
            }
            else
            {
                this.WmsClient_PT = new WmsTcpClient_Primary()
                {
                    Name = "WMS_PT",
                    Config = m_Settings.WmsClient_PT,
                    OwnerContext = this,
                    Logger = XlogManager.Logger_WMS_PRIMARY,
                };
            }
            // The module is initialized only after the ESB or TCP variant has been chosen, so its
            // configuration is already set at this point.
            this.WmsClient_PT.Initialize();

            // 加载secondary trolley的WMS通讯模块.
            //
            Logger.Info("Initialize wms client of secondary trolley...");
            // The secondary trolley follows the same ESB or TCP choice, driven by its own
            // WmsClient_ST flag. It is independent of the PT choice.
            if (m_Settings.WmsClient_ST.UsingEsbClient)
            {
                this.WmsClient_ST = new WmsClient_Secondary()
                {
                    Name = "WMS_ST",
                    Config = m_Settings.WmsClient_ST,
                    OwnerContext = this,
                    Logger = XlogManager.Logger_WMS_SECONDARY,
                };
            }
            else
            {
                this.WmsClient_ST = new WmsTcpClient_Secondary()
                {
                    Name = "WMS_ST",
                    Config = m_Settings.WmsClient_ST,
                    OwnerContext = this,
                    Logger = XlogManager.Logger_WMS_SECONDARY,
                };
            }
            this.WmsClient_ST.Initialize();

            // 加载lashing platform的WMS通讯模块.
            //
            Logger.Info("Initialize wms client of lashing platform...");
            // The lashing platform makes the same choice from WmsClient_LP. A mixed setup, with
            // some channels on ESB and some on TCP, is allowed.
            if (m_Settings.WmsClient_LP.UsingEsbClient)
            {
                this.WmsClient_LP = new WmsClient_Platform()
                {
                    Name = "WMS_LP",
                    Config = m_Settings.WmsClient_LP,
                    OwnerContext = this,
                    Logger = XlogManager.Logger_WMS_PLATFORM,
                };
            }
            else
            {
                this.WmsClient_LP = new WmsTcpClient_Platform()
                {
                    Name = "WMS_LP",
                    Config = m_Settings.WmsClient_LP,
                    OwnerContext = this,
                    Logger = XlogManager.Logger_WMS_PLATFORM,
                };
            }
            this.WmsClient_LP.Initialize();

            // 加载CNRS通讯模块.
            //
            Logger.Info("Initialize cnrs client ...");
            // CNRS has only one implementation, so there is no choice here.
            this.CnrsClient = new CnrsClient()
            {
                Name = "CNRS",
                Config = m_Settings.CnrsClient,
                OwnerContext = this,
                Logger = XlogManager.Logger_CNRS,
            };
            this.CnrsClient.Initialize();

            // 加载CMS数据中心通讯模块.
            //
            Logger.Info("Initialize cms datacenter...");
            // The CMS datacenter is created last. MonitorStatus depends on it both to gate
            // monitoring and to publish status.
            this.CmsDatacenter = new CmsDatacenter()
            {
                Name = "DC_CMS",
                Config = m_Settings.CmsDatacenter,
                OwnerContext = this,
                Logger = XlogManager.Logger_CMS,
            };
            this.CmsDatacenter.Initialize();

            // 设置初始化已完成状态.
            m_IsInitialized = true;
        }

        /// <summary>
        /// 开启上下文各功能模块的运行.
        /// </summary>
        public override void Start()
        {
            // ACCS_QCMS模块先启动, 因为后续的模块是靠DEVICE_START消息拉取起来的.
            //
            Logger.Info("Star accs client of qcms...");
            // Start does not wait on any StartAsync result. Each module's start is issued in turn,
            // and the method moves on straight away.
            this.AccsClient_QCMS.StartAsync();

            // WMS_PRIMARY模块启动.
            //
            Logger.Info("Star wms client of primary trolley...");
            this.WmsClient_PT.StartAsync();

            // WMS_SECONDARY模块启动.
            //
            Logger.Info("Star wms client of secondary trolley...");
            this.WmsClient_ST.StartAsync();

            // WMS_LASHING_PLATFORM模块启动.
            //
            Logger.Info("Star wms client of lashing platform...");
            this.WmsClient_LP.StartAsync();

            // CNRS模块启动.
            //
            Logger.Info("Star cnrs client ...");
            this.CnrsClient.StartAsync();

            // CMS datacenter启动.
            //
            Logger.Info("Star cms datacenter...");
            this.CmsDatacenter.StartAsync();

            // 启动状态监控
            //
            Logger.Info("Start monitoring...");
            // The monitoring thread starts only after every module start has been issued.
            // ContextWorkFun calls FrameMove on all six modules, so they must already exist.
            this.StartThread();

            // 记录日志
            //
            Syslogger.AppStart(AppKind.QCMS_EQPT);
        }

        /// <summary>
        /// 停止上下文各功能模块的运行.
        /// </summary>
        public override void Stop()
        {
            // 各模块的停止任务.
            //
            List<Task> Tasks = new List<Task>();

            // 停止状态监控.
            //
            Logger.Info("Stop monitoring...");
            // Monitoring is stopped before any module stop is requested. The module stops below
            // are then issued one after another and gathered into a single list.
            this.StopThread();

            // 关闭accs qcms模块
            //
            Logger.Info("Stop accs client of qcms...");
            // Each StopAsync task is collected rather than awaited, so all six modules can shut
            // down concurrently.
            Tasks.Add(this.AccsClient_QCMS.StopAsync());

            // 关闭WMS primary trolley模块
            //
            Logger.Info("Stop wms client of primary trolley...");
            Tasks.Add(this.WmsClient_PT.StopAsync());

            // 关闭WMS secondary trolley模块
            //
            Logger.Info("Stop wms client of secondary trolley...");
            Tasks.Add(this.WmsClient_ST.StopAsync());

            // 关闭WMS lashing platform模块
            //
            Logger.Info("Stop wms client of lashing platform...");
            Tasks.Add(this.WmsClient_LP.StopAsync());

            // 关闭CNRS模块
            //
            Logger.Info("Stop cnrs client...");
            Tasks.Add(this.CnrsClient.StopAsync());

            // 关闭CMS datacenter模块
            //
            Logger.Info("Stop cms datacenter...");
            Tasks.Add(this.CmsDatacenter.StopAsync());

            // 等待它们关闭.
            //
            try
            {
                // The wait is capped at 8000 ms. For example, if five modules stop within 2 s and
                // one hangs, WaitAll returns false at 8 s, nothing is logged, and shutdown
                // continues anyway.
                if (Task.WaitAll(Tasks.ToArray(), 8000))
                {
                    Logger.Info("System stoped...");
                }
            }
            catch (Exception ex)
            {
                // If any stop task faulted, WaitAll throws. That exception is logged only at Debug
                // level, and AppClose below still runs.
                Logger.Debug("System stope fail.", ex);
            }

            // 记录日志
            //
            Syslogger.AppClose(AppKind.QCMS_EQPT);
        }

        /// <summary>
        /// Force函数.
        /// 用户可以用此函数来达到某些调试或者修复数据的目的.
        /// </summary>
        /// <param name="index">数值索引.</param>
        /// <param name="value">附加数据.</param>
        public override void Force(Int16 index, Int32 value)
        {
            // 强制应用进入作业状态.
            //
            if (index == m_Settings.Forcing.Index_Startup)
            {
                // 记录业务日志.
                //
                this.Logger.Info($"Froce send startup messages.Index:{index},Value:{value}.");

                // 向三套wms channel发送startup消息.
                //
                this.WmsClient_PT.ForceSendStartupMessage();
                // The three WMS channels are forced in the order PT, ST, LP. The value argument is
                // only written to the log, and any index other than Forcing.Index_Startup does
                // nothing.
                this.WmsClient_ST.ForceSendStartupMessage();
                this.WmsClient_LP.ForceSendStartupMessage();
            }
        }
        #endregion

        #region CiuContext重载
        /// <summary>
        /// 上下文工作函数.
        /// </summary>
        protected override void ContextWorkFun()
        {
            // 功能模块帧移动.
            //
            this.FrameMove();

            // 状态监控.
            //
            MonitorStatus();
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// Advances each module once per work cycle, synchronously and in a fixed order. A module
        /// whose FrameMove blocks delays every module after it and the status monitoring in the
        /// same cycle.
        /// </summary>
        private void FrameMove()
        {
            // ACCS_QCMS 模块
            this.AccsClient_QCMS.FrameMove();

            // 三套WMS通道
            this.WmsClient_PT.FrameMove();
            this.WmsClient_ST.FrameMove();
            this.WmsClient_LP.FrameMove();

            // CNRS模块
            this.CnrsClient.FrameMove();

            // CMS数据中心
            this.CmsDatacenter.FrameMove();
        }
        #endregion

        #region 监控设备的状态

        /// <summary>
        /// 监控设备的状态.
        /// </summary>
        private void MonitorStatus()
        {
            // 若数据中心连接不可用, 那么不执行本监控.
            //
            if (!this.CmsDatacenter.IsConnected())
            {
                // When the datacenter is down, m_MonitorTime is not updated. Publishing therefore
                // resumes on the first connected cycle in which the interval has already elapsed.
                return;
            }

            // 判断间隔.
            //
            if ((DateTime.Now - this.m_MonitorTime).TotalMilliseconds < this.m_Settings.Monitor.Interval)
            {
                // The interval is in milliseconds. With Interval 5000, a call 3200 ms after the
                // last publish returns here, while one at 5000 ms or later publishes. An Interval
                // of 0 or less publishes every cycle. The first publish waits a full interval from
                // construction, because m_MonitorTime starts at creation time.
                return;
            }

            // 生成并所有通道的连接状态.
            //
            this.m_Status.SetStatus_ACCS_QCMS(this.AccsClient_QCMS.Connected);
            // The same status object is reused, and all five channel flags are overwritten each
            // time. CMS has no flag of its own, since reaching this line already requires its
            // connection. ACCS and CNRS are read through a Connected property, while the WMS
            // channels use IsConnected().
            this.m_Status.SetStatus_WMS_PT(this.WmsClient_PT.IsConnected());
            this.m_Status.SetStatus_WMS_ST(this.WmsClient_ST.IsConnected());
            this.m_Status.SetStatus_WMS_LP(this.WmsClient_LP.IsConnected());
            this.m_Status.SetStatus_CNRS(this.CnrsClient.Connected);

            // 广播该状态字
            //
            this.CmsDatacenter.PublishStatus(this.m_Status.Payload);

            // 记录监控时间.
            //
            this.m_MonitorTime = DateTime.Now;
        }
        #endregion

        #region 正式接口

        /// <summary>
        /// 测试指定名为 name 的logger是否可用.
        /// </summary>
        /// <param name="name">Logger名称.</param>
        /// <returns>若成功则返回Logger的类名称, 若失败则返回null.</returns>
        public override String LoggerTest(String name)
        {
            // This delegates directly to the logger manager, with no check of its own on the name.
            return XlogManager.LoggerTest(name);
        }

        /// <summary>
        /// 启动指定名称的通道.
        /// </summary>
        /// <param name="channel">通道名称.</param>
        public override void StartChannel(String channel)
        {
            // Channels are matched by module Name ignoring case, so "wms_pt" selects WMS_PT. A
            // channel that is already connected is left alone. A null or unmatched name falls
            // through every check and throws at the end.
            Logger.Info($"User try start channel of {channel}...");

            // 启动ACCS通道.
            //
            if (String.Equals(channel, this.AccsClient_QCMS.Name, StringComparison.OrdinalIgnoreCase))
            {
                // StartAsync runs only when the channel reports itself disconnected. Asking to
                // start a running channel therefore changes nothing.
                if (!this.AccsClient_QCMS.Connected)
                {
                    this.AccsClient_QCMS.StartAsync();
                }

                return;
            }

            // 启动 PT
            //
            if (String.Equals(channel, this.WmsClient_PT.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.WmsClient_PT.IsConnected())
                {
                    this.WmsClient_PT.StartAsync();
                }

                return;
            }


            // 启动 ST
            //
            if (String.Equals(channel, this.WmsClient_ST.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.WmsClient_ST.IsConnected())
                {
                    this.WmsClient_ST.StartAsync();
                }

                return;
            }


            // 启动 LP
            //
            if (String.Equals(channel, this.WmsClient_LP.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.WmsClient_LP.IsConnected())
                {
                    this.WmsClient_LP.StartAsync();
                }

                return;
            }


            // 启动CNRS
            //
            if (String.Equals(channel, this.CnrsClient.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.CnrsClient.Connected)
                {
                    this.CnrsClient.StartAsync();
                }

                return;
            }


            // 启动CMS
            //
            if (String.Equals(channel, this.CmsDatacenter.Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.CmsDatacenter.IsConnected())
                {
                    this.CmsDatacenter.StartAsync();
                }

                return;
            }


            // This is reached only when no module Name matches. For a null channel, the
            // interpolated name in the message is empty.
            throw new Exception($"Unknown channel name of {channel}.");
        }

        /// <summary>
        /// 停止指定名称的通道.
        /// </summary>
        /// <param name="channel">通道名称.</param>
        public override void StopChannel(String channel)
        {
            // Unlike StartChannel, every stop is requested whatever the connection state. The
            // returned task is not waited on, so the method returns before the channel has
            // actually stopped.
            Logger.Info($"User try stop channel of {channel}...");

            // 停止ACCS
            //
            if (String.Equals(channel, this.AccsClient_QCMS.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.AccsClient_QCMS.StopAsync();
                return;
            }

            // 停止 PT
            //
            if (String.Equals(channel, this.WmsClient_PT.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.WmsClient_PT.StopAsync();
                return;
            }


            // 停止 ST
            //
            if (String.Equals(channel, this.WmsClient_ST.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.WmsClient_ST.StopAsync();
                return;
            }


            // 停止 LP
            //
            if (String.Equals(channel, this.WmsClient_LP.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.WmsClient_LP.StopAsync();
                return;
            }


            // 停止CNRS
            //
            if (String.Equals(channel, this.CnrsClient.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.CnrsClient.StopAsync();
                return;
            }


            // 停止CMS
            //
            if (String.Equals(channel, this.CmsDatacenter.Name, StringComparison.OrdinalIgnoreCase))
            {
                this.CmsDatacenter.StopAsync();
                return;
            }


            // Unknown or null names throw in the same way as in StartChannel.
            throw new Exception($"Unknown channel name of {channel}.");
        }
        #endregion

        #region 内部灰色接口(未公开业务)

        /// <summary>
        /// 内部模块调用, 清除业务文件.
        /// </summary>
        protected override void CleanCnrsFiles()
        {
            // A retention of zero or fewer days turns CNRS file cleaning off entirely.
            if (this.m_Settings.Cache.CnrsFileCacheDays <= 0)
            {
                return;
            }

            try
            {
                // DeleteFiles is inherited. Its return value is used as the count of removed
                // items, which is logged only when nonzero, so routine cycles with nothing to
                // delete stay quiet.
                int n = this.DeleteFiles(this.m_Settings.Cache.CnrsDictionary, this.m_Settings.Cache.CnrsFileCacheDays);
                if (n != 0)
                {
                    this.Logger.Info($"Clean {n} cnrs items from {this.m_Settings.Cache.CnrsDictionary}.");
                }
            }

            catch (Exception ex)
            {
                // Cleaning failures are logged as warnings and not rethrown, so a bad directory
                // does not interrupt the caller.
                this.Logger.Warn($"Clean cnrs from {this.m_Settings.Cache.CnrsDictionary} fail.", ex);
            }
        }

        /// <summary>
        /// Dumpsys.
        /// </summary>
        public override String Dumpsys()
        {
            try
            {
                // The ExpandoObject property names become the top-level JSON keys. The output
                // therefore has one section per module plus ThreadMonitor.
                dynamic item = new ExpandoObject();
                item.ACCS_QCMS = this.AccsClient_QCMS.Dumpsys();
                item.WMS_PRIMARY_TROLLEY = this.WmsClient_PT.Dumpsys();
                item.WMS_SECONDARY_TROLLEY = this.WmsClient_ST.Dumpsys();
                item.WMS_LASHING_PLATFORM = this.WmsClient_LP.Dumpsys();
                item.CNRS = this.CnrsClient.Dumpsys();
                item.CMS = this.CmsDatacenter.Dumpsys();
                // ThreadHeartBeat is an inherited value. It is included as-is, next to the module
                // dumps.
                item.ThreadMonitor = this.ThreadHeartBeat;
                return JsonConvert.SerializeObject(item, Formatting.Indented);
            }

            catch (Exception ex)
            {
                // If any module's Dumpsys or the serialization throws, the exception text is
                // returned in place of JSON. Callers always receive a string, but it may not be
                // parseable.
                return ex.ToString();
            }
        }
        #endregion
    }
}
