using System;
using System.IO;
using System.Linq;
using System.Threading;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ciu.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ShippedSettingsLoadEveryLinkOnThisMachine()
        {
            var settings = CiuSettings.Load(Path.Combine(FileUtils.AppDirectory, "appsettings.config"));

            var clients = new TcpClientConfig[] { settings.AccsClient_CMSH, settings.AccsClient_CMSL, settings.AccsClient_WSTUI,
                settings.AccsClient_Console, settings.AccsClient_QCMS, settings.AntiClient, settings.CnrsClient,
                settings.WmsClient_PT.TcpClient, settings.WmsClient_ST.TcpClient, settings.WmsClient_LP.TcpClient };
            var servers = new TcpServerConfig[] { settings.AntiServer, settings.VmsServer_LORS, settings.VmsServer_CABIN, settings.TdspServer,
                settings.ConsoleServer_RocControl, settings.ConsoleServer_RocView, settings.ConsoleServer_AcocControl, settings.ConsoleServer_AcocView };
            Assert.All(clients, c => Assert.Equal("127.0.0.1", c.Host));
            var ports = clients.Select(c => c.Port).Concat(servers.Select(s => s.Port)).ToList();
            Assert.Equal(ports.Count, ports.Distinct().Count());
            Assert.Equal("127.0.0.1", settings.CmsDatacenter.MqttClient.Host);

            var ids = settings.CmsDatacenter.Publishers.Select(p => p.Id).ToList();
            foreach (var id in new[] { "CMSH", "CMSL", "WMS", "ROC_CTRL_DQCR", "ROC_CTRL_DQST", "ACOC_CTRL_DACR", "ACOC_CTRL_DAST",
                "CNRSOS", "CNRSRR", "CNRS_QCOS", "TDSPOS", "TDSP_QCOS", "CIU_STATUS" })
            {
                Assert.Contains(id, ids);
            }
            Assert.Equal(new[] { "CMSH_HIS", "CMSL_HIS" }, settings.CmsDatacenter.HisPublishers.Select(p => p.Id));
            Assert.Contains(settings.Forcing.Index_ACCS, i => i > 0);
            Assert.Contains((short)20200, settings.Forcing.Index_WST);
        }

        [Fact]
        public void MonitoringThreadCountsCyclesAndSurvivesAFault()
        {
            var context = new StepContext { Logger = DRAVEVIA.CIU.Logging.XlogManager.Logger_CIU, FailAt = 3 };
            context.Begin();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => context.Cycles > 10, 5000));
                Assert.InRange(context.ThreadHeartBeat, 1, context.Cycles - 3);
            }
            finally
            {
                context.End();
            }
            var cycles = context.Cycles;
            Thread.Sleep(100);
            Assert.Equal(cycles, context.Cycles);
        }

        [Fact]
        public void FileCleaningDeletesOnlyWhatIsOlderThanItsLimit()
        {
            FileUtils.InitDirectories();
            var old = DateTime.Now.AddDays(-10);
            string Make(string directory, string name, DateTime time)
            {
                var file = Path.Combine(directory, name);
                File.WriteAllText(file, "x");
                File.SetLastWriteTime(file, time);
                return file;
            }
            var oldLog = Make(FileUtils.LogDirectory, "cleantest-old.log", old);
            var newLog = Make(FileUtils.LogDirectory, "cleantest-new.log", DateTime.Now.AddDays(-2));
            var oldHis = Make(FileUtils.CacheDirectory_CMSH, "cleantest-old.his", old);
            var newHis = Make(FileUtils.CacheDirectory_CMSL, "cleantest-new.his", DateTime.Now.AddDays(-2));
            var oldOther = Make(FileUtils.CacheDirectory_CMSH, "cleantest-old.txt", old);

            var context = new StepContext { Logger = DRAVEVIA.CIU.Logging.XlogManager.Logger_CIU,
                LogFileCleanDays = 5, HisFileCleanDays = 3, FileCleanInterval = 60000 };
            context.Begin();
            Assert.True(SpinWait.SpinUntil(() => context.CnrsCleaned > 0, 5000));
            context.End();

            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(newLog));
            Assert.False(File.Exists(oldHis));
            Assert.True(File.Exists(newHis));
            Assert.True(File.Exists(oldOther));
            Assert.Equal(1, context.CnrsCleaned);
            File.Delete(newLog);
            File.Delete(oldOther);
            File.Delete(newHis);
        }

        private class StepContext : BaseContext
        {
            public int Cycles;
            public int FailAt = -1;
            public int CnrsCleaned;

            public void Begin() => StartThread();
            public void End() => StopThread();

            protected override void ContextWorkFun()
            {
                if (++Cycles == FailAt)
                {
                    throw new InvalidOperationException("Fault of a cycle.");
                }
            }

            protected override void CleanCnrsFiles() => CnrsCleaned++;

            public override void Initialize() { }
            public override void Start() { }
            public override void Stop() { }
            public override void Force(short index, int value) { }
            public override string LoggerTest(string name) => null;
            public override void StartChannel(string channel) { }
            public override void StopChannel(string channel) { }
            public override string Dumpsys() => null;
        }
    }
}
