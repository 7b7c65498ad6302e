using System.Diagnostics;
using System.Linq;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Message;
using DRAVEVIA.CIU.Message.Common;
using Xunit;

namespace Ciu.Tests
{
    /// <summary>
    /// The exchange hub (cms context) with stand-ins for the PLC links, neighbour cranes, VMS and TDSP.
    /// </summary>
    public class CmsHubTests
    {
        /// <summary>
        /// Every port, crane index and force index below comes from these settings, so the tests
        /// follow the configuration rather than fixed numbers.
        /// </summary>
        private static readonly DRAVEVIA.CIU.Configuration.CiuSettings S = Kit.Settings;

        /// <summary>
        /// Sends an ACCS input numbered heartbeat and returns the reply that echoes it.
        /// </summary>
        private static T Exchange<T>(TestPeer plc, AccsMsg input, byte heartbeat) where T : AccsMsg
        {
            // Setting HeartbeatSend and matching on HeartbeatReceive picks out the reply to this
            // input rather than an earlier one. The as cast yields null when that reply is of
            // another type.
            input.HeartbeatSend = heartbeat;
            plc.Send(input);
            return plc.WaitFor<AccsMsg>(m => m.HeartbeatReceive == heartbeat) as T;
        }

        /// <summary>
        /// A neighbour's status as the crane at the other end of a link with these numbers sends it.
        /// </summary>
        private static AnticollisionMsg Neighbour(byte sender, byte receiver, short speed)
        {
            // GantryPosition is speed times 100, so one number checks both fields: speed 11 is
            // expected back as position 1100.
            return new AnticollisionMsg { SenderCraneNumber = sender, ReceiveCraneNumber = receiver, PlcCmshInteracting = true, CraneSpeed = speed, GantryPosition = speed * 100 };
        }

        /// <summary>
        /// Publications are dropped until the data centres have connected to the broker.
        /// </summary>
        private static bool BrokerLinked(RunningContext cms) => Kit.WaitUntil(() => cms.Context.CmsDatacenter.IsConnected() && cms.Context.LcmsDatacenter.IsConnected());

        private static TestPeer Plc(int port) => TestPeer.Listen(port, TcpCodec.Accs);

        [Fact]
        public void Job1_CmshIsPublishedAndAnsweredWithBothNeighbours()
        {
            using var broker = new TestBroker();
            using var plc = Plc(S.AccsClient_CMSH.Port);
            using var cmsl = Plc(S.AccsClient_CMSL.Port);
            using var left = TestPeer.Listen(S.AntiClient.Port, TcpCodec.Anticollision, AnticollisionMsg.Length);
            using var right = TestPeer.Connect(S.AntiServer.Port, TcpCodec.Anticollision, AnticollisionMsg.Length);
            using var cms = new RunningContext("cms");
            // All four links and both broker connections must be up before any send, so that every
            // message below has a connection to travel on.
            Assert.True(plc.WaitConnected() && cmsl.WaitConnected() && left.WaitConnected() && right.WaitConnected() && BrokerLinked(cms));

            Assert.NotNull(Exchange<AccsMsg>(cmsl, new AccsMsg_Input_CMSL { EnableLcms = true }, 7));
            left.Send(Neighbour(S.AntiClient.AdjacentIndex, S.AntiClient.Index, 11));
            right.Send(Neighbour(S.AntiServer.AdjacentIndex, S.AntiServer.Index, 22));
            // Waits for a left status whose Heartbeat is 2 or more, skipping the first, and for
            // any right status.
            Assert.NotNull(left.WaitFor<AnticollisionMsg>(m => m.Heartbeat >= 2));
            Assert.NotNull(right.WaitFor<AnticollisionMsg>());

            // The reply must carry both neighbours as sent above: left 11 and 1100, right 22 and
            // 2200, each with the adjacent crane's number.
            var reply = Exchange<AccsMsg_Output_CMSH>(plc, new AccsMsg_Input_CMSH { CraneSpeed = 33 }, 5);
            Assert.True(reply.LeftCraneCommunication && reply.RightCraneCommunication);
            Assert.Equal((S.AntiClient.AdjacentIndex, (short)11, 1100), (reply.LeftCraneNumber, reply.LeftCraneSpeed, reply.LeftGantryPosition));
            Assert.Equal((S.AntiServer.AdjacentIndex, (short)22, 2200), (reply.RightCraneNumber, reply.RightCraneSpeed, reply.RightGantryPosition));

            // The broker payload is decoded as an ACCS frame, and only a CMSH input carrying speed
            // 33 counts, so other publications are skipped.
            bool Speed33(byte[] p) => AccsMsg.DecodeFrame(p, p.Length) is AccsMsg_Input_CMSH m && m.CraneSpeed == 33;
            // The same CMSH input must reach both data centres, each under the TransId of its own
            // CMSH publisher.
            Assert.NotNull(broker.WaitFor(S.CmsDatacenter.Publishers.First(p => p.Id == "CMSH").TransId, Speed33));
            Assert.NotNull(broker.WaitFor(S.LcmsDatacenter.Publishers.First(p => p.Id == "CMSH").TransId, Speed33));
        }

        [Fact]
        public void Job2_CmslRepliesHeartbeatOrOneForcePerReply()
        {
            using var plc = Plc(S.AccsClient_CMSL.Port);
            using var cms = new RunningContext("cms");
            Assert.True(plc.WaitConnected());
            Assert.IsType<AccsMsg_Output_CMSL_HEARTBEAT>(plc.WaitFor<AccsMsg>());

            // The first and last entries of the ACCS force index table.
            short a = S.Forcing.Index_ACCS[0], b = S.Forcing.Index_ACCS[^1];
            Assert.Equal($"Force {a} 100.", cms.Command($"force {a} 100"));
            cms.Command($"force {b} -7");
            // Forces come out one per reply, in the order given: the first reply carries a and
            // 100, the second b and -7, and the third, with none left, is a heartbeat again.
            var first = Exchange<AccsMsg_Output_CMSL_FORCE>(plc, new AccsMsg_Input_CMSL(), 1);
            var second = Exchange<AccsMsg_Output_CMSL_FORCE>(plc, new AccsMsg_Input_CMSL(), 2);
            Assert.Equal((a, 100, b, -7), (first.Index, first.Value, second.Index, second.Value));
            Assert.IsType<AccsMsg_Output_CMSL_HEARTBEAT>(Exchange<AccsMsg>(plc, new AccsMsg_Input_CMSL(), 3));
        }

        [Fact]
        public void Job3_WstuiSendsSnapshotsTakesForcesAndAppliesNewSensorCommands()
        {
            using var cms = new RunningContext("cms");
            Assert.Contains("not connected", cms.Command("force 20001 1"));
            using var plc = Plc(S.AccsClient_WSTUI.Port);
            // Once connected, the context sends a WSTUI snapshot without waiting for an input.
            Assert.NotNull(plc.WaitFor<AccsMsg_Output_WSTUI>());

            Assert.Equal("Force 20001 1.", cms.Command("force 20001 1"));
            Assert.Equal("Not support setting index of 20149 now.", cms.Command("force 20149 1"));
            // Command id 5 with bits 0b101 is expected back as sensors 1, 2 and 3 set to true,
            // false, true.
            var input = new AccsMsg_Input_WSTUI { LpLsTcdsSensorCmdId = 5, LpLsTcdsSensor = new TcdsSensor { Bits = 0b101 } };
            var reply = Exchange<AccsMsg_Output_WSTUI>(plc, input, 1);
            Assert.True(reply.PriSprdSimSendCmd1);
            Assert.Equal((true, false, true), (reply.Sim7_LpLsTcdsSensor1, reply.Sim7_LpLsTcdsSensor2, reply.Sim7_LpLsTcdsSensor3));

            // New bits under the same command id 5 leave the reply unchanged at true, false. Only
            // command id 6 brings in 0b010 as false, true.
            input.LpLsTcdsSensor.Bits = 0b010;
            reply = Exchange<AccsMsg_Output_WSTUI>(plc, input, 2);
            Assert.Equal((true, false), (reply.Sim7_LpLsTcdsSensor1, reply.Sim7_LpLsTcdsSensor2));
            input.LpLsTcdsSensorCmdId = 6;
            reply = Exchange<AccsMsg_Output_WSTUI>(plc, input, 3);
            Assert.Equal((false, true), (reply.Sim7_LpLsTcdsSensor1, reply.Sim7_LpLsTcdsSensor2));
        }

        [Fact]
        public void Job4_NeighboursGetThisCranesCmshAndAWrongCraneNumberClosesTheLink()
        {
            using var plc = Plc(S.AccsClient_CMSH.Port);
            using var left = TestPeer.Listen(S.AntiClient.Port, TcpCodec.Anticollision, AnticollisionMsg.Length);
            using var right = TestPeer.Connect(S.AntiServer.Port, TcpCodec.Anticollision, AnticollisionMsg.Length);
            using var cms = new RunningContext("cms");
            Assert.True(plc.WaitConnected() && left.WaitConnected() && right.WaitConnected());
            // These CMSH values (speed 44, position 4400, Anticollision1 4) are what the context
            // must pass on to both neighbours.
            Assert.NotNull(Exchange<AccsMsg_Output_CMSH>(plc, new AccsMsg_Input_CMSH { CraneSpeed = 44, GantryPosition = 4400, Anticollision1 = 4 }, 1));

            left.Send(Neighbour(S.AntiClient.AdjacentIndex, S.AntiClient.Index, 1));
            right.Send(Neighbour(S.AntiServer.AdjacentIndex, S.AntiServer.Index, 2));
            foreach (var (peer, config) in new[] { (left, S.AntiClient.Index), (right, S.AntiServer.Index) })
            {
                // Only a status with PlcCmshInteracting set is taken. It must name the configured
                // crane as sender and carry the CMSH values from above.
                var status = peer.WaitFor<AnticollisionMsg>(m => m.PlcCmshInteracting);
                Assert.Equal((config, (short)44, 4400, (ushort)4), (status.SenderCraneNumber, status.CraneSpeed, status.GantryPosition, status.Anticollision1));
            }

            left.Send(Neighbour((byte)(S.AntiClient.AdjacentIndex + 1), S.AntiClient.Index, 1));
            Assert.True(Kit.WaitUntil(() => left.Disconnects > 0));
        }

        [Fact]
        public void Job5_VmsClientsGetTheCraneStatusPacedAndASecondClientIsRefused()
        {
            using var plc = Plc(S.AccsClient_CMSH.Port);
            using var lors = TestPeer.Connect(S.VmsServer_LORS.Port, TcpCodec.Vms, VmsMsg.Length);
            using var cabin = TestPeer.Connect(S.VmsServer_CABIN.Port, TcpCodec.Vms, VmsMsg.Length);
            using var cms = new RunningContext("cms");
            Assert.True(plc.WaitConnected() && lors.WaitConnected() && cabin.WaitConnected());
            Assert.NotNull(Exchange<AccsMsg_Output_CMSH>(plc, new AccsMsg_Input_CMSH { CraneSpeed = 55, GantryStopDistance = 5 }, 1));

            cabin.Send(new VmsMsg_Input());
            // The cabin client's input is answered with a cabin output carrying the speed 55 from
            // the CMSH input.
            Assert.Equal(55, cabin.WaitFor<VmsMsg_Output_CABIN>().CraneStatus.CraneSpeed);
            var watch = Stopwatch.StartNew();
            // Three LORS inputs sent at once still get three answers. Because answers are paced,
            // the three cannot all arrive within PeriodicInterval milliseconds of the start.
            for (var i = 0; i < 3; i++)
            {
                lors.Send(new VmsMsg_Input());
            }
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal(5, lors.WaitFor<VmsMsg_Output_LORS>().CraneStatus.GantryStopDistance);
            }
            Assert.True(watch.ElapsedMilliseconds >= S.VmsServer_LORS.PeriodicInterval);

            // A second client on the LORS port is dropped, and the first client is still answered
            // afterwards.
            using var second = TestPeer.Connect(S.VmsServer_LORS.Port, TcpCodec.Vms, VmsMsg.Length);
            Assert.True(Kit.WaitUntil(() => second.Disconnects > 0));
            lors.Send(new VmsMsg_Input());
            Assert.NotNull(lors.WaitFor<VmsMsg_Output_LORS>());
        }

        [Fact]
        public void Job6_TdspInputIsPublishedAnsweredAndReachesTheCmshReply()
        {
            using var broker = new TestBroker();
            using var plc = Plc(S.AccsClient_CMSH.Port);
            using var tdsp = TestPeer.Connect(S.TdspServer.Port, TcpCodec.Tdsp, TdspMsg.Length);
            using var cms = new RunningContext("cms");
            Assert.True(plc.WaitConnected() && tdsp.WaitConnected() && BrokerLinked(cms));
            // The PLC's TdspState3 of 3 and hoist position 3000 are what the TDSP answer must
            // carry.
            Assert.NotNull(Exchange<AccsMsg_Output_CMSH>(plc, new AccsMsg_Input_CMSH { TdspState3 = 3, TdspHoistPosition = 3000 }, 1));

            tdsp.Send(new TdspMsg_Input { State1 = 61, State2 = 62, HeartbeatSend = 9 });
            var answer = tdsp.WaitFor<TdspMsg_Output>();
            // The answer's HeartbeatSend of 1 is the context's own count on this link, and
            // HeartbeatReceive echoes the 9 that was sent.
            Assert.Equal(((byte)1, (byte)9, (ushort)3, 3000), (answer.HeartbeatSend, answer.HeartbeatReceive, answer.State3, answer.HoistPosition));
            // The TDSP input is published under TDSPOS and the answer under TDSP_QCOS.
            Assert.NotNull(broker.WaitFor("TDSPOS", p => TdspMsg.DecodeFrame(p, p.Length) is TdspMsg_Input m && m.State1 == 61));
            Assert.NotNull(broker.WaitFor("TDSP_QCOS", p => TdspMsg.DecodeFrame(p, p.Length) is TdspMsg_Output m && m.HoistPosition == 3000));

            var reply = Exchange<AccsMsg_Output_CMSH>(plc, new AccsMsg_Input_CMSH(), 2);
            // The TDSP states 61 and 62 come back to the PLC as TdspStatus1 and TdspStatus2.
            Assert.Equal(((ushort)61, (ushort)62), (reply.TdspStatus1, reply.TdspStatus2));
        }

        [Fact]
        public void AccsHeartbeatCountsOneTo200ThenOneAgainAndEchoesThePeers()
        {
            using var plc = Plc(S.AccsClient_CMSH.Port);
            using var cms = new RunningContext("cms");
            Assert.True(plc.WaitConnected());
            Assert.Equal(1, plc.WaitFor<AccsMsg>().HeartbeatSend);
            for (var i = 2; i <= 202; i++)
            {
                // The echo values (i % 250 + 1, from 3 up to 203) all differ, so each reply is
                // matched to its own input, whatever count it carries.
                var echo = (byte)(i % 250 + 1);
                var reply = Exchange<AccsMsg>(plc, new AccsMsg_Input_CMSH(), echo);
                // The context's count runs from 1 to 200 and starts again at 1: i = 200 expects
                // 200, i = 201 expects 1 and i = 202 expects 2.
                Assert.Equal(i > 200 ? i - 200 : i, reply.HeartbeatSend);
            }
        }

        [Fact]
        public void WstIndexTableEdges()
        {
            using var plc = Plc(S.AccsClient_WSTUI.Port);
            using var cms = new RunningContext("cms");
            Assert.NotNull(plc.WaitFor<AccsMsg_Output_WSTUI>());

            cms.Command("force 20023 1");
            cms.Command("force 20024 -5");
            cms.Command("force 20083 7");
            cms.Command("force 20084 1");
            cms.Command("force 20159 100");
            // Index 20159 takes a signed byte, so 100 is accepted and 200, outside -128 to 127, is
            // refused.
            Assert.Contains("signed byte", cms.Command("force 20159 200"));
            Assert.Equal("Force 20169 1.", cms.Command("force 20169 1"));
            var reply = Exchange<AccsMsg_Output_WSTUI>(plc, new AccsMsg_Input_WSTUI(), 1);
            Assert.True(reply.SpssProfileSimSendCmd4 && reply.LpStatusSimSendCmd5);
            // Indexes 20024 and 20083 are expected as SpssProfile entries 0 and 59, and the 58
            // entries between them as zero.
            Assert.Equal((-5, 7, 0), (reply.SpssProfile[0], reply.SpssProfile[59], reply.SpssProfile.Skip(1).Take(58).Count(v => v != 0)));
            Assert.Equal(100, reply.Sim9_PriHoistRef);
        }

        [Fact]
        public void NeighbourMessagesMustNameTheAdjacentCraneAsSenderAndThisCraneAsReceiver()
        {
            using var left = TestPeer.Listen(S.AntiClient.Port, TcpCodec.Anticollision, AnticollisionMsg.Length);
            using var right = TestPeer.Connect(S.AntiServer.Port, TcpCodec.Anticollision, AnticollisionMsg.Length);
            using var cms = new RunningContext("cms");
            Assert.True(left.WaitConnected() && right.WaitConnected());
            // The context's first status on the left link names this crane as sender and the
            // adjacent crane as receiver.
            Assert.Equal((S.AntiClient.Index, S.AntiClient.AdjacentIndex), (left.WaitFor<AnticollisionMsg>() is { } m ? (m.SenderCraneNumber, m.ReceiveCraneNumber) : default));

            right.Send(Neighbour(S.AntiServer.AdjacentIndex, (byte)(S.AntiServer.Index + 1), 1));
            Assert.True(Kit.WaitUntil(() => right.Disconnects > 0));
            Assert.True(right.WaitConnected());
            right.Send(Neighbour((byte)(S.AntiServer.AdjacentIndex + 1), S.AntiServer.Index, 1));
            Assert.True(Kit.WaitUntil(() => right.Disconnects > 1));
            Assert.True(right.WaitConnected());
            right.Send(Neighbour(S.AntiServer.AdjacentIndex, S.AntiServer.Index, 1));
            Assert.Equal(S.AntiServer.AdjacentIndex, right.WaitFor<AnticollisionMsg>()?.ReceiveCraneNumber);
        }
    }
}
