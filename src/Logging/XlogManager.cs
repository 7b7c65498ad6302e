/*
 * Sets up NLog once, in the static constructor, and keeps one named Xlogger per link as a static
 * property. Every logger writes Debug and above to logs/NAME.log and Info and above to the
 * console. LoggerTest finds a logger by name through reflection and writes a test line at each
 * level. EnableInternalLogger makes DotNetty log through an adapter that sends every category to
 * the NETTY logger. Syslogger adds start and close lines on the CIU logger.
 */
using System;
using System.Reflection;
using DotNetty.Common.Internal.Logging;
using DRAVEVIA.CIU.Common;
using Microsoft.Extensions.Logging;

namespace DRAVEVIA.CIU.Logging
{
    /// <summary>
    /// The loggers of every link. Each writes logs/NAME.log beside the program and the console.
    /// </summary>
    public static class XlogManager
    {
        static XlogManager()
        {
            var config = new NLog.Config.LoggingConfiguration();
            var layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}";
            // The ${logger} placeholder in FileName gives one file per logger name; the logger
            // CNRS writes logs/CNRS.log.
            var file = new NLog.Targets.FileTarget("file")
            {
                FileName = System.IO.Path.Combine(FileUtils.LogDirectory, "${logger}.log"),
                Layout = layout
            };
            var console = new NLog.Targets.ConsoleTarget("console") { Layout = layout };
            // Trace is below the file rule's range and is dropped.
            config.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, file);
            config.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, console);
            // Assigning this replaces NLog's configuration for the whole process.
            NLog.LogManager.Configuration = config;
        }

        public static Xlogger Logger_CIU { get; } = new Xlogger("CIU");
        public static Xlogger Logger_CMS { get; } = new Xlogger("CMS");
        public static Xlogger Logger_LCMS { get; } = new Xlogger("LCMS");
        public static Xlogger Logger_ACCS_CMSH { get; } = new Xlogger("ACCS_CMSH");
        public static Xlogger Logger_ACCS_CMSL { get; } = new Xlogger("ACCS_CMSL");
        public static Xlogger Logger_ACCS_WSTUI { get; } = new Xlogger("ACCS_WSTUI");
        public static Xlogger Logger_ACCS_CONSOLE { get; } = new Xlogger("ACCS_CONSOLE");
        public static Xlogger Logger_ACCS_QCMS { get; } = new Xlogger("ACCS_QCMS");
        public static Xlogger Logger_ANTI_CLIENT { get; } = new Xlogger("ANTI_CLIENT");
        public static Xlogger Logger_ANTI_SERVER { get; } = new Xlogger("ANTI_SERVER");
        public static Xlogger Logger_VMS_LORS { get; } = new Xlogger("VMS_LORS");
        public static Xlogger Logger_VMS_CABIN { get; } = new Xlogger("VMS_CABIN");
        public static Xlogger Logger_TDSP { get; } = new Xlogger("TDSP");
        public static Xlogger Logger_ROC_CONTROL { get; } = new Xlogger("ROC_CONTROL");
        public static Xlogger Logger_ROC_VIEW { get; } = new Xlogger("ROC_VIEW");
        public static Xlogger Logger_ACOC_CONTROL { get; } = new Xlogger("ACOC_CONTROL");
        public static Xlogger Logger_ACOC_VIEW { get; } = new Xlogger("ACOC_VIEW");
        public static Xlogger Logger_AUDIO { get; } = new Xlogger("AUDIO");
        public static Xlogger Logger_CNRS { get; } = new Xlogger("CNRS");
        public static Xlogger Logger_WMS_PRIMARY { get; } = new Xlogger("WMS_PRIMARY");
        public static Xlogger Logger_WMS_SECONDARY { get; } = new Xlogger("WMS_SECONDARY");
        public static Xlogger Logger_WMS_PLATFORM { get; } = new Xlogger("WMS_PLATFORM");
        public static Xlogger Logger_NETTY { get; } = new Xlogger("NETTY");

        /// <summary>
        /// Writes one line at each level to the logger of that name (as in Logger_NAME, any case) and
        /// returns its class name; null for a name no logger has.
        /// </summary>
        public static string LoggerTest(string name)
        {
            // IgnoreCase lets LoggerTest("cnrs") find Logger_CNRS.
            var property = typeof(XlogManager).GetProperty("Logger_" + name,
                BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            // This returns null both when no property has that name and when its value is not an
            // Xlogger.
            if (!(property?.GetValue(null) is Xlogger logger))
            {
                return null;
            }
            logger.Debug("Logger test of debug.");
            logger.Info("Logger test of info.");
            logger.Warn("Logger test of warn.");
            logger.Error("Logger test of error.");
            // The result is the runtime type name, a colon, and the logger's Name.
            return logger.GetType().Name + ":" + logger.Name;
        }

        /// <summary>
        /// Routes DotNetty's own internal log into the NETTY logger of the CIU.
        /// </summary>
        public static void EnableInternalLogger()
        {
            var factory = new LoggerFactory();
            factory.AddProvider(new NettyLoggerProvider());
            // DotNetty uses this factory for the internal loggers it creates from now on.
            InternalLoggerFactory.DefaultFactory = factory;
        }

        /// <summary>
        /// One object serves as both provider and logger, so every category gets the same instance
        /// and its category name is dropped.
        /// </summary>
        private sealed class NettyLoggerProvider : ILoggerProvider, ILogger
        {
            public ILogger CreateLogger(string categoryName) => this;

            public IDisposable BeginScope<TState>(TState state) => null;

            /// <summary>
            /// Every level is reported as enabled here, so only the NLog rules filter.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                var text = formatter(state, exception);
                // Critical and Error go to Error, Warning to Warn, Information to Info, and Debug
                // and Trace to Debug.
                if (logLevel >= LogLevel.Error)
                {
                    Logger_NETTY.Error(text, exception);
                }
                else if (logLevel >= LogLevel.Warning)
                {
                    Logger_NETTY.Warn(text, exception);
                }
                else if (logLevel >= LogLevel.Information)
                {
                    Logger_NETTY.Info(text, exception);
                }
                else
                {
                    Logger_NETTY.Debug(text, exception);
                }
            }

            /// <summary>
            /// The provider holds nothing, so there is nothing to release.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// Logs the application's start and stop.
    /// </summary>
    public static class Syslogger
    {
        public static void AppStart(AppKind kind)
        {
            // With AppKind.CIU this writes "Application CIU started." on the CIU logger.
            XlogManager.Logger_CIU.Info($"Application {kind} started.");
        }

        public static void AppClose(AppKind kind)
        {
            XlogManager.Logger_CIU.Info($"Application {kind} closed.");
        }
    }
}
