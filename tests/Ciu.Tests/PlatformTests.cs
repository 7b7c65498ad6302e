/*
 * Runs the qcms context with TestPeer peers on the PLC, WMS and CNRS ports and checks what the
 * lashing platform client sends. It covers startup and per-change reports to WMS, CNRS check
 * states folded into LPOS and the PLC heartbeat, LPCRR results or dummies over the bus, and WSUPP
 * changing the heartbeat. Step is the shared lockstep: it clears the PLC peer, sends one status
 * and returns its reply, so reads that follow see that status's effects. Ready must run after the
 * context starts, and Next fails when fewer messages than asked arrive. The last tests call
 * MsgUtils and PlatformContainer directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Contexts;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;
using Xunit;

namespace Ciu.Tests
{
    /// <summary>
    /// The lashing platform's WMS client and the CNRS link (issue 8), run in the qcms context with
    /// peers playing the PLC, the CNRS server and the WMS server.
    /// </summary>
    public class PlatformTests
    {
        [Fact]
        public void PlcStatusSendsStartupThenPlatformChanges()
        {
            using var plc = TestPeer.Listen(Kit.Settings.AccsClient_QCMS.Port, TcpCodec.Accs);
            using var wms = TestPeer.Listen(Kit.Settings.WmsClient_LP.TcpClient.Port, TcpCodec.Wms);
            using var ctx = new RunningContext("qcms");
            Ready(ctx, plc, wms);

            // The first status sends the startup batch: LPHB, LPSU and LPOS, in that order.
            Step(plc, Status());
            Assert.Equal(new[] { "LPHB", "LPSU", "LPOS" }, Next(wms, 3).Select(m => m.GetTransId()));

            Action<AccsMsg_Input_QCMS> changes = s =>
            {
                s.WSUPPR_UpdateId = 1;
                s.LPOS_LPUSS_landing_pad_info_ls_suspend_i = 1;
                s.LPOS_landing_pad_info_ls_cntr_on_landing_pad_c = 4;
                s.LPOS_LPUCCS_landing_pad_info_ls_deconing_status = 2;
                s.LPOS_LPUCCS_landing_pad_info_ss_coning_status = 2;
            };
            // Five field changes give five messages. The update id gives WSUPPR, suspend with
            // container code 4 gives LPUSS, landside deconing and seaside coning give one LPUCCS
            // each, and LPOS closes the batch.
            Step(plc, Status(changes));
            var sent = Next(wms, 5);
            Assert.Equal(new[] { "WSUPPR", "LPUSS", "LPUCCS", "LPUCCS", "LPOS" }, sent.Select(m => m.GetTransId()));
            var lpuss = (WmsMsgBody_Output_LPUSS)sent[1].Gtosplus_ops_body;
            // The suspend was set on landside fields and is reported for pad "2". Code 4 lists one
            // 40-foot container, as in LpussListsContainersByPadCode.
            Assert.Equal("2", lpuss.Landing_pad_id);
            Assert.Equal("40", Assert.Single(lpuss.Cntr_info).Cntr_size_q);
            // Each LPUCCS is read as pad id plus action: "2D" is the landside (pad 2) deconing and
            // "1C" the seaside (pad 1) coning.
            Assert.Equal(new[] { "2D", "1C" }, sent.Skip(2).Take(2).Select(m => m.Gtosplus_ops_body)
                .Cast<WmsMsgBody_Output_LPUCCS>().Select(b => b.Landing_pad_id + b.Action_performed_c));

            // The same status again sends nothing, so the next message is the next change's LPOS.
            Step(plc, Status(changes));
            Step(plc, Status(s => { changes(s); s.LPOS_man_in_shelter_seaside_i = 1; }));
            var lpos = Assert.IsType<WmsMsgBody_Output_LPOS>(Next(wms, 1)[0].Gtosplus_ops_body);
            // The flag set to 1 in the status reaches WMS as "Y".
            Assert.Equal("Y", lpos.Man_in_shelter_seaside_i);
        }

        [Fact]
        public void CnrsStatusReachesPlatformAndHeartbeatAndClearsOnDrop()
        {
            using var broker = new TestBroker();
            using var plc = TestPeer.Listen(Kit.Settings.AccsClient_QCMS.Port, TcpCodec.Accs);
            using var wms = TestPeer.Listen(Kit.Settings.WmsClient_LP.TcpClient.Port, TcpCodec.Wms);
            using var cnrs = TestPeer.Listen(Kit.Settings.CnrsClient.Port, TcpCodec.Cnrs);
            using var ctx = new RunningContext("qcms");
            Ready(ctx, plc, wms);
            // The CNRS link sends QCOS once connected, so this shows the link is up before
            // statuses are sent.
            Assert.NotNull(cnrs.WaitFor<CnrsMsg_Output_QCOS>());
            // AtPad and PrimaryMCycle get recognisable values so they can be found again in the
            // QCOS sent to CNRS.
            var crane = Status(s => { s.AtPad = 2; s.PrimaryMCycle = 7; });
            Step(plc, crane);
            // Consuming the three startup messages means the next Next reads the LPOS caused by
            // the CNRS change.
            Next(wms, 3);

            cnrs.Send(new CnrsMsg_Input_CNRSOS { Cnrs_check_status_ls = 1, Cnrs_check_status_ws = 2, HeartbeatSend = 9 });
            var qcos = cnrs.WaitFor<CnrsMsg_Output_QCOS>();
            // QCOS repeats the crane's AtPad 2 and PrimaryMCycle 7, and returns the CNRS
            // HeartbeatSend 9 as HeartbeatReceive.
            Assert.Equal((2, 7, 9), (qcos.AtPad, qcos.PrimaryMCycle, qcos.HeartbeatReceive));
            var pads = Assert.IsType<WmsMsgBody_Output_LPOS>(Next(wms, 1)[0].Gtosplus_ops_body).Landing_pad_info;
            // Landside status 1 is reported on pad 2 and seaside status 2 on pad 1, each written
            // as two digits.
            Assert.Equal(new[] { "1:02", "2:01" }, pads.Select(p => p.Landing_pad_id + ":" + p.Cnrs_check_status));
            // The reply to the next status is a heartbeat carrying both check statuses, 1 and 2.
            var beat = Assert.IsType<AccsMsg_Output_QCMS_HEARTBEAT>(Step(plc, crane));
            Assert.Equal((1, 2), (beat.Cnrs_check_status_ls, beat.Cnrs_check_status_ws));
            // Both the CNRS input and the QCOS output are also published to the broker under their
            // own topics.
            Assert.NotNull(broker.WaitFor("CNRSOS"));
            Assert.NotNull(broker.WaitFor("CNRS_QCOS"));

            // A door flag alone reaches the heartbeat but not the platform: the next LPOS is the next check change.
            cnrs.Send(new CnrsMsg_Input_CNRSOS { Cnrs_check_status_ls = 1, Cnrs_check_status_ws = 2, DoorOpenDetectedP = 1 });
            cnrs.WaitFor<CnrsMsg_Output_QCOS>();
            Assert.Equal(1, Assert.IsType<AccsMsg_Output_QCMS_HEARTBEAT>(Step(plc, crane)).DoorOpenDetectedP);
            cnrs.Send(new CnrsMsg_Input_CNRSOS { Cnrs_check_status_ls = 3, Cnrs_check_status_ws = 2, DoorOpenDetectedP = 1 });
            // Only the landside check changed (1 to 3), so this LPOS shows "03" on its second pad
            // entry, pad 2.
            pads = Assert.IsType<WmsMsgBody_Output_LPOS>(Next(wms, 1)[0].Gtosplus_ops_body).Landing_pad_info;
            Assert.Equal("03", pads[1].Cnrs_check_status);

            // Disposing the peer drops the CNRS link. The drop is noticed asynchronously, so
            // heartbeats are polled until check status and door flag both read 0.
            cnrs.Dispose();
            Assert.True(Kit.WaitUntil(() => Step(plc, crane) is AccsMsg_Output_QCMS_HEARTBEAT b && b.Cnrs_check_status_ls == 0 && b.DoorOpenDetectedP == 0));
        }

        [Fact]
        public void LandedContainerGetsRecognitionResultOrDummyOverTheBus()
        {
            // Short millisecond timeouts keep the test quick; the ignore window is three times the
            // result timeout.
            const int timeout = 1000, ignore = 3000;
            // The settings file is rewritten before the context starts, so this run uses the bus
            // and these two timeouts.
            using var bus = new PlatformOverBus(timeout, ignore);
            using var broker = new TestBroker();
            using var plc = TestPeer.Listen(Kit.Settings.AccsClient_QCMS.Port, TcpCodec.Accs);
            using var cnrs = TestPeer.Listen(Kit.Settings.CnrsClient.Port, TcpCodec.Cnrs);
            using var ctx = new RunningContext("qcms");
            // No WMS TCP peer is passed because the platform client talks over the bus; Ready then
            // only waits for IsConnected.
            Ready(ctx, plc, null);
            Assert.NotNull(cnrs.WaitFor<CnrsMsg_Output_QCOS>());
            // The main trolley at the landside pad (AtPad bit 1), twistlocks locked, spreader up (2) or landed (1).
            Func<byte, AccsMsg_Input_QCMS> at = land => Status(s =>
            {
                s.AtPad = 2;
                s.PT_QCOS_WSJOR_WSCOR_QCSU_landside_spr_twistlock_i = 1;
                s.PT_QCOS_landside_spr_spr_land = land;
                s.PT_QCOS_QCMI_WSJOR_landside_spr_spreader_size = 2;
                s.LPOS_LPUCCS_landing_pad_info_ls_cntr_height = 260;
            });
            // The LPCRR topic is the bus config's TopicPrefix followed by LPCRR.
            var topic = bus.Topic("LPCRR");

            // Spreader up (2) then landed (1) makes one landing, and the CNRS result sent next
            // becomes an LPCRR.
            Step(plc, at(2));
            Step(plc, at(1));
            cnrs.Send(Result("MSCU1234565"));
            var lpcrr = Lpcrr(broker, topic, "MSCU1234565");
            // The pad id comes from the result (2), one container, and the height from the
            // status's landside container height, 260.
            Assert.Equal(("2", "1", "260"), (lpcrr.Landing_pad_id, lpcrr.Num_of_cntr, lpcrr.Cntr_info_list[0].Cntr_height));

            // No result within LpcrrTimeout: a dummy from LpcrrDummyImageFolder.
            Step(plc, at(2));
            Step(plc, at(1));
            // Statuses keep flowing while waiting; the zero-wait Lpcrr call only looks for the
            // dummy's container number.
            Assert.True(Kit.WaitUntil(() => Step(plc, at(1)) != null && Lpcrr(broker, topic, "ABCD 1234567", 0) != null));
            var dummy = Assert.Single(Lpcrr(broker, topic, "ABCD 1234567").Cntr_info_list);
            Assert.Equal((Def_cntr_position_c.Center, "40", "260"), (dummy.Cntr_position_on_pad_c, dummy.Cntr_size_q, dummy.Cntr_height));
            // The dummy's folder path is the configured dummy folder with CNRS.zip appended.
            Assert.Equal(Kit.Settings.WmsClient_LP.LpcrrDummyImageFolder + "CNRS.zip", dummy.Cnrs_folder_path);

            // A result within LpcrrIgnorTimeout of the dummy is dropped; a later one goes out.
            cnrs.Send(Result("EARLY000001"));
            Assert.True(Kit.WaitUntil(() =>
            {
                // LATE is resent each round, because sends that still fall inside the ignore
                // window are dropped like EARLY.
                cnrs.Send(Result("LATE0000001"));
                return Lpcrr(broker, topic, "LATE0000001", 200) != null;
            }, ignore * 3));
            Assert.Null(Lpcrr(broker, topic, "EARLY000001", 0));
        }

        [Fact]
        public void WsuppSetsHeartbeatIntervalAndGoesToPlc()
        {
            using var broker = new TestBroker();
            using var plc = TestPeer.Listen(Kit.Settings.AccsClient_QCMS.Port, TcpCodec.Accs);
            using var wms = TestPeer.Listen(Kit.Settings.WmsClient_LP.TcpClient.Port, TcpCodec.Wms);
            using var ctx = new RunningContext("qcms");
            Ready(ctx, plc, wms);
            Step(plc, Status());
            Next(wms, 3);

            wms.Send(Wms("LPHBR", new WmsMsgBody_Input_LPHBR()));
            wms.Send(Wms("WSUPP", new WmsMsgBody_Input_WSUPP { Plc_heartbeat_interval = 1 }));
            // LPHBR makes no task, so the first reply that is not a heartbeat is the WSUPP task.
            AccsMsg reply = null;
            // Each poll sends a fresh status; the loop stops at the first reply that is not a
            // heartbeat and keeps it in reply.
            Assert.True(Kit.WaitUntil(() => (reply = Step(plc, Status())) is not AccsMsg_Output_QCMS_HEARTBEAT));
            Assert.Equal(1, Assert.IsType<AccsMsg_Output_QCMS_WSUPP>(reply).Plc_heartbeat_interval);
            // The LPHBR from WMS still reaches the broker's WMS topic even though it makes no PLC
            // task.
            Assert.NotNull(broker.WaitFor("WMS", p => Encoding.UTF8.GetString(p).Contains("\"LPHBR\"")));

            // The heartbeat is now due every second (it was 5000 s).
            Assert.True(Kit.WaitUntil(() => Step(plc, Status()) != null && wms.WaitFor<WmsMsg>(m => m.GetTransId() == "LPHB", 100) != null));
        }

        [Fact]
        public void LpussListsContainersByPadCode()
        {
            var cnrs = new CnrsStatus { Cdrs_folder_path_ls_left = "L", Cdrs_folder_path_ls_right = "R" };
            // Codes 2, 4 and 5 list one container at position 3 in the left folder, sized 20, 40
            // and 45. Code 3 lists two 20-foot containers at positions 1 and 2 with the left and
            // right folders. Codes 0, 1 and 6 give no list.
            var expected = new Dictionary<byte, string>
            {
                [0] = null, [1] = null, [2] = "3/20/L", [3] = "1/20/L 2/20/R", [4] = "3/40/L", [5] = "3/45/L", [6] = null,
            };
            foreach (var (code, list) in expected)
            {
                // Each status sets the code only in its own side's field, so each builder is
                // checked against one pad.
                var ls = MsgUtils.CreateWmsMessage_LPUSS_ls(Status(s => s.LPOS_landing_pad_info_ls_cntr_on_landing_pad_c = code), cnrs);
                var ss = MsgUtils.CreateWmsMessage_LPUSS_ss(Status(s => s.LPOS_landing_pad_info_ss_cntr_on_landing_pad_c = code), cnrs);
                Assert.Equal(list, Containers(ls));
                // The seaside reads its own paths, here empty: the default folder stands in.
                Assert.Equal(list?.Replace("L", "C:\\Null").Replace("R", "C:\\Null"), Containers(ss));
            }
        }

        [Fact]
        public void LpcrrFollowsLandingAndResult()
        {
            // A landing waits for the result; a lift type of 2 (twin) is two 20-foot containers.
            var pad = new WmsClient_Platform.PlatformContainer { Landing_pad_id = "1" };
            // A landing with the arguments 2, 2 and 250 sets index 1, the WaitCnrs state, two
            // containers and movement type "01".
            pad.MainTrolleyGround(2, 2, 250, XlogManager.Logger_WMS_PLATFORM);
            Assert.Equal((1, WmsClient_Platform.PlatformContainer.LpcrrResponseState.WaitCnrs, 2, "01"),
                (pad.Index, pad.ResponseState, pad.ContainerNumber, pad.MovementType));
            // With no result yet, the dummy splits the twin lift into positions 1 and 2, 20 feet
            // each, at height 250, with the given folder plus CDRS.zip.
            var dummy = (WmsMsgBody_Output_LPCRR)MsgUtils.CreateWmsMessage_dummy_lpcrr(pad, "d/").Gtosplus_ops_body;
            Assert.Equal(new[] { "1/20/250/d/CDRS.zip", "2/20/250/d/CDRS.zip" },
                dummy.Cntr_info_list.Select(c => $"{c.Cntr_position_on_pad_c}/{c.Cntr_size_q}/{c.Cntr_height}/{c.Cdrs_folder_path}"));
            // A portal trolley grounding moves the pad to index 2 with one container and movement
            // type "04".
            pad.PortalTrolleyGround(1, 2, 250, XlogManager.Logger_WMS_PLATFORM);
            Assert.Equal((2, 1, "04"), (pad.Index, pad.ContainerNumber, pad.MovementType));

            // A result: none recognised sends nothing; one container leaves the right side out; the height is the pad's.
            var status = new CnrsStatus();
            // The second of the two heights, 130, is the one a pad 1 result reads.
            status.SetCntrHeight(260, 130);
            var result = Result("MSCU1234565");
            // Num_of_cntr stays 1, so the right container number is set but not listed: the
            // single-entry check below depends on this.
            result.Cntr_n_right = "TGHU0000001";
            result.Landing_pad_id = 1;
            var lpcrr = (WmsMsgBody_Output_LPCRR)MsgUtils.CreateWmsMessage_LPCRR(result, status).Gtosplus_ops_body;
            Assert.Equal(("1", "130"), (lpcrr.Landing_pad_id, Assert.Single(lpcrr.Cntr_info_list).Cntr_height));
            // Zero recognised containers gives a null message, so nothing is sent.
            result.Num_of_cntr = 0;
            Assert.Null(MsgUtils.CreateWmsMessage_LPCRR(result, status));
        }

        /// <summary>
        /// A QCMS status with two landing pads, changed by set.
        /// </summary>
        private static AccsMsg_Input_QCMS Status(Action<AccsMsg_Input_QCMS> set = null)
        {
            // set runs after LPOS_num_of_landing_pad is set to 2, so a test can still change the
            // pad count.
            var status = new AccsMsg_Input_QCMS { LPOS_num_of_landing_pad = 2 };
            set?.Invoke(status);
            return status;
        }

        /// <summary>
        /// The PLC sends a status and takes the answer, sent once every client has had the status.
        /// </summary>
        private static AccsMsg Step(TestPeer plc, AccsMsg_Input_QCMS status)
        {
            // Clearing first drops replies to earlier statuses, so WaitFor returns this status's
            // reply.
            plc.Clear();
            plc.Send(status);
            return plc.WaitFor<AccsMsg>();
        }

        /// <summary>
        /// Waits for the PLC link's first answer and, when a WMS peer is given, the platform's connection.
        /// </summary>
        private static void Ready(RunningContext ctx, TestPeer plc, TestPeer wms)
        {
            // The first heartbeat shows the PLC exchange runs. The platform client may connect
            // later than that, so IsConnected is polled.
            Assert.NotNull(plc.WaitFor<AccsMsg_Output_QCMS_HEARTBEAT>());
            Assert.True(wms == null || wms.WaitConnected());
            Assert.True(Kit.WaitUntil(() => ctx.Context.WmsClient_LP.IsConnected()));
        }

        private static List<WmsMsg> Next(TestPeer wms, int count)
        {
            // WaitFor returns null on timeout, so a short count shows up as a null in the list and
            // fails the assertion.
            var messages = Enumerable.Range(0, count).Select(_ => wms.WaitFor<WmsMsg>()).ToList();
            Assert.DoesNotContain(null, messages);
            return messages;
        }

        private static CnrsMsg_Input_CNRSRR Result(string container)
        {
            // Pad 2, one container on the left at position 3 with size code 2: the values the
            // LPCRR assertions above expect.
            return new CnrsMsg_Input_CNRSRR
            {
                Landing_pad_id = 2, Movement_type_c = 1, Num_of_cntr = 1, Cntr_n_left = container,
                Cntr_position_on_pad_c_left = 3, Cntr_size_q_left = 2,
            };
        }

        private static WmsMsgBody_Output_LPCRR Lpcrr(TestBroker broker, string topic, string container, int milliseconds = 8000)
        {
            // Matching on the container number picks this LPCRR among others on the topic; callers
            // pass short or zero waits when polling inside WaitUntil.
            var payload = broker.WaitFor(topic, p => Encoding.UTF8.GetString(p).Contains(container), milliseconds);
            return payload == null ? null : (WmsMsgBody_Output_LPCRR)WmsMsg.TryDeserialize(Encoding.UTF8.GetString(payload)).Gtosplus_ops_body;
        }

        private static WmsMsg Wms(string transId, WmsMsgBody body)
        {
            // The configured crane's id and name, so the message is addressed to the crane under
            // test.
            body.Eqpt_id = Kit.Settings.CraneId;
            body.Eqpt_m = Kit.Settings.CraneName;
            return new WmsMsg { Gtosplus_ops_header = new WmsMsgHeader { Source_m = "WMS", Trans_id = transId }, Gtosplus_ops_body = body };
        }

        private static string Containers(WmsMsg lpuss)
        {
            var list = ((WmsMsgBody_Output_LPUSS)lpuss.Gtosplus_ops_body).Cntr_info;
            // Each container as position/size/folder, space-separated; null when there is no list,
            // matching the null entries of the expected table.
            return list == null ? null : string.Join(" ", list.Select(c => $"{c.Cntr_position_on_pad_c}/{c.Cntr_size_q}/{c.Cdrs_folder_path_x}"));
        }

        /// <summary>
        /// Runs the platform client over the bus with the given LPCRR timeouts: the settings beside
        /// the tests are rewritten until disposed.
        /// </summary>
        private sealed class PlatformOverBus : IDisposable
        {
            private readonly string m_File = Path.Combine(FileUtils.AppDirectory, "appsettings.config");
            private readonly string m_Text;

            public PlatformOverBus(int lpcrrTimeout, int lpcrrIgnorTimeout)
            {
                // The settings are loaded before the file is rewritten, so the patterns below use
                // the values read from the unmodified file.
                _ = Kit.Settings;
                // The original text is kept so Dispose can write it back unchanged.
                m_Text = File.ReadAllText(m_File);
                // Singleline lets .*? span lines, and the replacements apply only inside the
                // WmsClient_LP element. A value not written exactly as the pattern expects is left
                // as it was.
                var text = Regex.Replace(m_Text, "<WmsClient_LP>.*?</WmsClient_LP>", m => m.Value
                    .Replace("<UsingEsbClient>false<", "<UsingEsbClient>true<")
                    .Replace($"<LpcrrTimeout>{Kit.Settings.WmsClient_LP.LpcrrTimeout}<", $"<LpcrrTimeout>{lpcrrTimeout}<")
                    .Replace($"<LpcrrIgnorTimeout>{Kit.Settings.WmsClient_LP.LpcrrIgnorTimeout}<", $"<LpcrrIgnorTimeout>{lpcrrIgnorTimeout}<"),
                    RegexOptions.Singleline);
                File.WriteAllText(m_File, text);
            }

            /// <summary>
            /// The bus topic of a trans id: the bus client file's TopicPrefix before it.
            /// </summary>
            public string Topic(string transId)
            {
                // The bus config's file name comes from the loaded settings, and the prefix from
                // that XML's root TopicPrefix element.
                var file = Path.Combine(FileUtils.AppDirectory, Kit.Settings.WmsClient_LP.EsbClient.ConfigFile);
                return XDocument.Load(file).Root.Element("TopicPrefix").Value + transId;
            }

            public void Dispose()
            {
                // Writing the saved text back undoes the rewrite for later tests and contexts.
                File.WriteAllText(m_File, m_Text);
            }
        }
    }
}
