/*
 * Tests the qcms context's two WMS trolley links, PT and ST, against a PLC peer and a broker, with
 * Rig owning every peer and the context. Each PLC status gets one reply: either the oldest queued
 * instruction, turned into a task, or a heartbeat. Reports to each trolley follow the status
 * fields that changed. Valid instructions are also published to the broker's WMS topic, while
 * invalid ones are answered with QCIM and a reject instead of a task. Job5 rewrites the settings
 * file so both links run over the bus, and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Contexts;
using DRAVEVIA.CIU.Message;
using Xunit;

namespace Ciu.Tests
{
    /// <summary>
    /// The QCMS context: the PLC's status going out to the WMS trolley links and the WMS's
    /// instructions coming back as the PLC's tasks, over TCP and over the bus.
    /// </summary>
    public class QcmsTests
    {
        private static string CraneId => Kit.Settings.CraneId;

        /// <summary>
        /// A broker, the PLC, the WMS server of each trolley (unless wms is false) and the qcms context.
        /// </summary>
        private sealed class Rig : IDisposable
        {
            /// <summary>
            /// Field initialisers run before the constructor body, so the broker and the PLC peer
            /// listen before the WMS peers and the context start.
            /// </summary>
            public readonly TestBroker Broker = new TestBroker();
            public readonly TestPeer Plc = TestPeer.Listen(Kit.Settings.AccsClient_QCMS.Port, TcpCodec.Accs);
            public TestPeer Pt, St;
            public readonly RunningContext Qcms;

            /// <summary>
            /// With wms false, no TCP WMS peers are made and Pt and St stay null, which Job5 needs
            /// when the links use the bus.
            /// </summary>
            public Rig(bool wms = true)
            {
                if (wms)
                {
                    StartWms();
                }
                // The context starts after every listener exists, so its clients find their peers.
                Qcms = new RunningContext("qcms");
                Assert.True(Plc.WaitConnected());
                // The first heartbeat shows the PLC exchange runs before any test sends a status.
                Assert.NotNull(Plc.WaitFor<AccsMsg_Output_QCMS_HEARTBEAT>());
                if (wms)
                {
                    Assert.True(Pt.WaitConnected() && St.WaitConnected());
                }
            }

            public void StartWms()
            {
                Pt = TestPeer.Listen(Kit.Settings.WmsClient_PT.TcpClient.Port, TcpCodec.Wms);
                St = TestPeer.Listen(Kit.Settings.WmsClient_ST.TcpClient.Port, TcpCodec.Wms);
            }

            /// <summary>
            /// Sends a status and returns the PLC's reply to it.
            /// </summary>
            public AccsMsg Status(Action<AccsMsg_Input_QCMS> set = null)
            {
                var status = new AccsMsg_Input_QCMS();
                set?.Invoke(status);
                Plc.Send(status);
                return Plc.WaitFor<AccsMsg>();
            }

            /// <summary>
            /// Sends the same status every 200 ms for the given time; what the WMS got meanwhile.
            /// </summary>
            public List<WmsMsg> Pump(int milliseconds, Action<AccsMsg_Input_QCMS> set)
            {
                // Only Pt is cleared and read, so Pump returns what the PT trolley received during
                // the run.
                Pt.Clear();
                var end = DateTime.Now.AddMilliseconds(milliseconds);
                while (DateTime.Now < end)
                {
                    Status(set);
                    Thread.Sleep(200);
                }
                // The extra 500 ms lets reports caused by the last status arrive.
                Thread.Sleep(500);
                // ToArray takes a snapshot of Received, which the peer may still be adding to.
                return Pt.Received.ToArray().OfType<WmsMsg>().ToList();
            }

            public void Dispose()
            {
                // The context is disposed first, so its links close before their peers go away.
                Qcms.Dispose();
                Plc.Dispose();
                Pt?.Dispose();
                St?.Dispose();
                Broker.Dispose();
            }
        }

        /// <summary>
        /// The defaults build a valid PT message for the configured crane; tests pass another
        /// trolley or eqptId to make an invalid one.
        /// </summary>
        private static WmsMsg Wms(string transId, WmsMsgBody body, string trolley = "P", string eqptId = null)
        {
            body.Eqpt_id = eqptId ?? CraneId;
            body.Eqpt_m = Kit.Settings.CraneName;
            body.Trolley_type_c = trolley;
            return new WmsMsg { Gtosplus_ops_header = new WmsMsgHeader { Source_m = "WMS", Trans_id = transId }, Gtosplus_ops_body = body };
        }

        private static WmsMsgBody_Input_WSJO Job(string id) => new WmsMsgBody_Input_WSJO
        {
            Job_instruction_id = id, Job_type_c = "01", Target_location_type_c = "02", Target_location = "V0102", Lift_type_c = "01", Cntr_weight = "20000",
        };

        /// <summary>
        /// The gantry, trolley and height intervals are fixed at 100; the other four are chosen by
        /// each test.
        /// </summary>
        private static WmsMsgBody_Input_WSUP Intervals(int jobActive, int idlePeriod, int idleInterval, int heartbeat) => new WmsMsgBody_Input_WSUP
        {
            Plc_job_active_time_interval = jobActive, Plc_gantry_movement_interval = 100, Plc_trolley_interval = 100, Plc_hgt_interval = 100,
            Plc_idle_period = idlePeriod, Plc_idle_interval = idleInterval, Plc_heartbeat_interval = heartbeat,
        };

        /// <summary>
        /// Messages with other trans ids are skipped, so a test can wait for one report while
        /// others arrive before it.
        /// </summary>
        private static WmsMsg Next(TestPeer wms, string transId, Func<WmsMsg, bool> accept = null) =>
            wms.WaitFor<WmsMsg>(m => m.GetTransId() == transId && (accept == null || accept(m)));

        private static string OpsStatus(WmsMsg qcos) => ((WmsMsgBody_Output_QCOS)qcos.Gtosplus_ops_body).Ops_status_c;

        [Fact]
        public void Job1_StatusesReportedToEachTrolley()
        {
            using var rig = new Rig();
            rig.Status();
            foreach (var wms in new[] { rig.Pt, rig.St })
            {
                Assert.NotNull(Next(wms, "QCHB"));
                Assert.NotNull(Next(wms, "QCSU"));
                Assert.Equal("00000", OpsStatus(Next(wms, "QCOS")));
            }

            rig.Status(s =>
            {
                // Job and park ids, exe stage 1, update ids of 1 and positions of 5000 on both
                // trolleys each give their own report.
                s.STR_PT_WSJOR_VALID_job_instruction_id = s.STR_PT_WSJOR_job_instruction_id = "J1";
                s.PT_WSJOR_VALID_job_exe_stage = s.PT_WSJOR_job_exe_stage = 1;
                s.STR_PT_WSPKR_VALID_job_instruction_id = "K1";
                s.PT_WSLRR_update_id = s.PT_WSCOR_index = s.PT_QCMI_UpdateID = s.QCIS_UpdateId = 1;
                s.PT_WSJOR_WSPKR_QCOS_QCMI_curr_gantry_position = 5000;
                s.STR_ST_WSJOR_VALID_job_instruction_id = s.STR_ST_WSJOR_job_instruction_id = "J2";
                s.ST_WSJOR_VALID_job_exe_stage = s.ST_WSJOR_job_exe_stage = 1;
                s.STR_ST_WSPKR_VALID_job_instruction_id = "K2";
                s.ST_WSLRR_update_id = s.ST_WSCOR_index = s.ST_QCMI_UpdateID = 1;
                s.ST_QCOS_QCMI_WSJOR_WSPKR_curr_trolley_position = 5000;
            });
            // Collects trans ids up to and including QCOS, the last report of a status, with QCOS
            // suffixed by its ops status. The count limit stops the loop if QCOS never comes.
            List<string> Reports(TestPeer wms)
            {
                var ids = new List<string>();
                WmsMsg m;
                while ((m = wms.WaitFor<WmsMsg>()) != null && ids.Count < 10)
                {
                    ids.Add(m.GetTransId() + (m.GetTransId() == "QCOS" ? OpsStatus(m) : ""));
                    if (m.GetTransId() == "QCOS")
                    {
                        break;
                    }
                }
                return ids;
            }
            Assert.Equal(new[] { "WSJOR", "WSJOR", "WSPKR", "WSLRR", "WSCOR", "QCMI", "QCIS", "QCOS00001" }, Reports(rig.Pt));
            Assert.Equal(new[] { "WSJOR", "WSJOR", "WSPKR", "WSLRR", "WSCOR", "QCMI", "QCOS00002" }, Reports(rig.St));
        }

        [Fact]
        public void Job2_InstructionsBecomeTasksOnePerReply()
        {
            using var rig = new Rig();
            rig.Pt.Send(Wms("WSJO", Job("J7")));
            rig.Pt.Send(Wms("WSPK", new WmsMsgBody_Input_WSPK { Job_instruction_id = "K7", Target_location_type_c = "01", Gantry_position = "1200" }));
            rig.Pt.Send(Wms("WSSM", new WmsMsgBody_Input_WSSM { Ops_mode = "02" }));
            rig.Pt.Send(Wms("WSLR", new WmsMsgBody_Input_WSLR { Linkup_type_c = "01", Console_id = "ROC1", Requester_id = "U1" }));
            // Waiting for the broker copy of WSLR before sending on ST puts the ST WSCO behind the
            // four PT instructions in the task queue.
            Assert.NotNull(rig.Broker.WaitFor("WMS", p => Encoding.UTF8.GetString(p).Contains("\"WSLR\"")));
            rig.St.Send(Wms("WSCO", new WmsMsgBody_Input_WSCO { Job_instruction_id = "J8", Cancel_c = "01" }, "S"));
            Assert.NotNull(rig.Broker.WaitFor("WMS", p => Encoding.UTF8.GetString(p).Contains("\"WSCO\"")));

            // Six statuses take the five queued tasks in arrival order; the sixth finds none and
            // gets a heartbeat.
            var tasks = Enumerable.Range(0, 6).Select(_ => rig.Status()).ToList();
            Assert.Equal(new[] { typeof(AccsMsg_Output_QCMS_WSJO), typeof(AccsMsg_Output_QCMS_WSPK), typeof(AccsMsg_Output_QCMS_WSSM),
                typeof(AccsMsg_Output_QCMS_WSLR), typeof(AccsMsg_Output_QCMS_WSCO), typeof(AccsMsg_Output_QCMS_HEARTBEAT) }, tasks.Select(t => t.GetType()));
            var job = (AccsMsg_Output_QCMS_WSJO)tasks[0];
            // Text fields become numbers in the task: "02" becomes 2 and "20000" becomes 20000.
            Assert.Equal(("P", "J7", 2, "V0102", 20000), (job.Trolley_type_c, job.Job_instruction_id, (int)job.Target_location_type_c, job.Target_location, job.Cntr_weight));
            Assert.Equal(1200, ((AccsMsg_Output_QCMS_WSPK)tasks[1]).Gantry_position);
            Assert.Equal("S", ((AccsMsg_Output_QCMS_WSCO)tasks[4]).Trolley_type_c);
            foreach (var id in new[] { "WSJO", "WSPK", "WSSM", "WSLR" })
            {
                Assert.Contains(rig.Broker.Published, p => p.Topic == "WMS" && Encoding.UTF8.GetString(p.Payload).Contains($"\"{id}\""));
            }
        }

        [Fact]
        public void Job3_InvalidInstructionsAnsweredNotForwarded()
        {
            using var rig = new Rig();
            // QC99 is not the configured crane id, so the job fails on eqpt_id and is rejected
            // with "02".
            rig.Pt.Send(Wms("WSJO", Job("J1"), eqptId: "QC99"));
            Assert.Contains("error_field:eqpt_id", ((WmsMsgBody_Output_QCIM)Next(rig.Pt, "QCIM").Gtosplus_ops_body).Msg_x);
            Assert.Equal("02", ((WmsMsgBody_Output_WSJOR)Next(rig.Pt, "WSJOR").Gtosplus_ops_body).Job_reject_c);

            // A PT link message marked trolley S fails on trolley_type_c, and the park is rejected
            // with "02".
            rig.Pt.Send(Wms("WSPK", new WmsMsgBody_Input_WSPK { Job_instruction_id = "K1", Target_location_type_c = "01", Gantry_position = "1" }, "S"));
            Assert.Contains("error_field:trolley_type_c", ((WmsMsgBody_Output_QCIM)Next(rig.Pt, "QCIM").Gtosplus_ops_body).Msg_x);
            Assert.Equal("02", ((WmsMsgBody_Output_WSPKR)Next(rig.Pt, "WSPKR").Gtosplus_ops_body).Park_reject_c);

            // WSLR without a console id fails on console_id; only the QCIM is checked here.
            rig.St.Send(Wms("WSLR", new WmsMsgBody_Input_WSLR { Linkup_type_c = "01", Requester_id = "U1" }, "S"));
            Assert.Contains("error_field:console_id", ((WmsMsgBody_Output_QCIM)Next(rig.St, "QCIM").Gtosplus_ops_body).Msg_x);

            // Once a status puts PT in auto active mode, the WSSM below is answered with an
            // ops_mode error.
            rig.Status(s => s.PT_QCOS_curr_auto_active_mode = 1);
            Assert.NotNull(Next(rig.Pt, "QCOS"));
            rig.Pt.Send(Wms("WSSM", new WmsMsgBody_Input_WSSM { Ops_mode = "02" }));
            Assert.Contains("error_field:ops_mode", ((WmsMsgBody_Output_QCIM)Next(rig.Pt, "QCIM").Gtosplus_ops_body).Msg_x);

            // WSUP is accepted with "00" but makes no task, so the next reply is still a
            // heartbeat.
            rig.Pt.Send(Wms("WSUP", Intervals(1, 1, 1, 1)));
            Assert.Equal("00", ((WmsMsgBody_Output_WSUPR)Next(rig.Pt, "WSUPR").Gtosplus_ops_body).Update_param_st_c);
            Assert.IsType<AccsMsg_Output_QCMS_HEARTBEAT>(rig.Status(s => s.PT_QCOS_curr_auto_active_mode = 1));
        }

        [Fact]
        public void Job4_ForceStartupSendsQcsuAgain()
        {
            using var rig = new Rig();
            rig.Status();
            Assert.NotNull(Next(rig.Pt, "QCSU"));
            Assert.NotNull(Next(rig.St, "QCSU"));
            // Forcing the startup index makes both links send QCSU again without any new status.
            rig.Qcms.Command($"force {Kit.Settings.Forcing.Index_Startup} 0");
            Assert.NotNull(Next(rig.Pt, "QCSU"));
            Assert.NotNull(Next(rig.St, "QCSU"));
        }

        [Fact]
        public void StopAndQuickStartKeepOneWmsWorker()
        {
            using var rig = new Rig();
            // The cast exposes ThreadHeartBeat and ThreadInterval, which the bound below uses.
            var pt = (WmsTcpClient)rig.Qcms.Context.WmsClient_PT;
            // Each cycle waits for the connection state to change before the next command, three
            // times in a row.
            for (var i = 0; i < 3; i++)
            {
                rig.Qcms.Command("stop WMS_PT");
                Assert.True(Kit.WaitUntil(() => !pt.IsConnected()));
                rig.Qcms.Command("start WMS_PT");
                Assert.True(Kit.WaitUntil(() => pt.IsConnected()));
            }
            // One worker passes about once a ThreadInterval; a worker left over from a stop doubles that.
            var before = pt.ThreadHeartBeat;
            Thread.Sleep(2000);
            // The range is 1 to 2000 / ThreadInterval + 1 passes; for a ThreadInterval of 100,
            // that is 1 to 21 over the two seconds.
            Assert.InRange(pt.ThreadHeartBeat - before, 1, 2000 / pt.ThreadInterval + 1);
        }

        [Fact]
        public void Job5_SameJobsOverTheBus()
        {
            var file = Path.Combine(FileUtils.AppDirectory, "appsettings.config");
            var shipped = File.ReadAllText(file);
            try
            {
                // Sets UsingEsbClient to true only where it directly follows the WmsClient_PT or
                // WmsClient_ST opening tag; ${1} keeps the matched prefix.
                File.WriteAllText(file, Regex.Replace(shipped, @"(<WmsClient_(PT|ST)>\s*<UsingEsbClient>)false", "${1}true"));
                // No TCP WMS peers, since both links now talk over the bus.
                using var rig = new Rig(wms: false);
                string Prefix(string config) => XDocument.Load(Path.Combine(FileUtils.AppDirectory, config)).Root.Element("TopicPrefix").Value;
                var pt = Prefix(Kit.Settings.WmsClient_PT.EsbClient.ConfigFile);
                var st = Prefix(Kit.Settings.WmsClient_ST.EsbClient.ConfigFile);
                Assert.True(Kit.WaitUntil(() => rig.Qcms.Context.WmsClient_PT.IsConnected() && rig.Qcms.Context.WmsClient_ST.IsConnected()));

                rig.Status();
                foreach (var id in new[] { "QCHB", "QCSU", "QCOS" })
                {
                    // Each startup report goes to the trolley's own topic, made from its
                    // TopicPrefix plus the trans id.
                    Assert.NotNull(rig.Broker.WaitFor(pt + id));
                    Assert.NotNull(rig.Broker.WaitFor(st + id));
                }
                rig.Status(s => s.PT_WSLRR_update_id = 3);
                Assert.NotNull(rig.Broker.WaitFor(pt + "WSLRR"));

                // Instructions published on the link topics are forwarded to WMS and become PLC
                // tasks in order, as they do over TCP.
                rig.Broker.Publish(pt + "WSJO", Encoding.UTF8.GetBytes(Wms("WSJO", Job("J9")).Serialize()));
                Assert.NotNull(rig.Broker.WaitFor("WMS", p => Encoding.UTF8.GetString(p).Contains("\"WSJO\"")));
                rig.Broker.Publish(st + "WSCO", Encoding.UTF8.GetBytes(Wms("WSCO", new WmsMsgBody_Input_WSCO { Job_instruction_id = "J9", Cancel_c = "01" }, "S").Serialize()));
                Assert.NotNull(rig.Broker.WaitFor("WMS", p => Encoding.UTF8.GetString(p).Contains("\"WSCO\"")));
                Assert.IsType<AccsMsg_Output_QCMS_WSJO>(rig.Status());
                Assert.IsType<AccsMsg_Output_QCMS_WSCO>(rig.Status());

                // A WSJO on the PT topic marked trolley S is rejected with "02" and a QCIM on the
                // PT topic.
                rig.Broker.Publish(pt + "WSJO", Encoding.UTF8.GetBytes(Wms("WSJO", Job("J9"), "S").Serialize()));
                Assert.NotNull(rig.Broker.WaitFor(pt + "QCIM"));
                Assert.NotNull(rig.Broker.WaitFor(pt + "WSJOR", p => Encoding.UTF8.GetString(p).Contains("\"Job_reject_c\":\"02\"")));
                // A valid WSUP on ST is answered with WSUPR and makes no task, so the next reply
                // is a heartbeat.
                rig.Broker.Publish(st + "WSUP", Encoding.UTF8.GetBytes(Wms("WSUP", Intervals(60, 60, 60, 60), "S").Serialize()));
                Assert.NotNull(rig.Broker.WaitFor(st + "WSUPR"));
                Assert.IsType<AccsMsg_Output_QCMS_HEARTBEAT>(rig.Status());

                rig.Qcms.Command($"force {Kit.Settings.Forcing.Index_Startup} 0");
                // Two QCSU per topic: one from startup and one from the force.
                Assert.True(Kit.WaitUntil(() => rig.Broker.Published.Count(p => p.Topic == pt + "QCSU") == 2
                    && rig.Broker.Published.Count(p => p.Topic == st + "QCSU") == 2));
            }
            finally
            {
                // Restored in finally, so a failure does not leave later tests running over the
                // bus.
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void ReportCadenceFollowsActiveModeIdlePeriodAndHeartbeat()
        {
            using var rig = new Rig();
            rig.Status();
            // Job active interval 1, idle period 1, idle interval 600 and heartbeat 1; the large
            // idle interval keeps idle reports rare.
            rig.Pt.Send(Wms("WSUP", Intervals(1, 1, 600, 1)));
            Assert.NotNull(Next(rig.Pt, "WSUPR"));

            // Four seconds in auto active mode: PT must get at least two QCOS "00000" and at least
            // two QCHB.
            var active = rig.Pump(4000, s => s.PT_QCOS_curr_auto_active_mode = 1);
            Assert.True(active.Count(m => m.GetTransId() == "QCOS" && OpsStatus(m) == "00000") >= 2);
            Assert.True(active.Count(m => m.GetTransId() == "QCHB") >= 2);

            var idle = rig.Pump(4000, s => { });
            // Out of active mode, the four seconds give exactly one QCOS "00011" and then one
            // "00000"; the 600 idle interval keeps any further QCOS out of the run.
            Assert.Equal(new[] { "00011", "00000" }, idle.Where(m => m.GetTransId() == "QCOS").Select(OpsStatus));
        }
    }
}
