/*
 * Runs contexts against TestPeer ends on loopback and checks that their TCP links reconnect,
 * follow the stop and start commands, show up correctly in dumpsys and keep or drop a connection
 * after a bad frame. Each test starts a RunningContext, opens peers on ports read from
 * Kit.Settings, then polls link flags or the dumpsys JSON with Kit.WaitUntil, since connection
 * changes arrive asynchronously. Assertions compare the peers' Connections and Disconnects
 * counters against exact numbers, so every test builds fresh peers.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Message;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ciu.Tests
{
    /// <summary>
    /// The TCP links of the contexts on the DotNetty channels, each with a peer at its other end on loopback.
    /// </summary>
    public class TcpLinkTests
    {
        [Fact]
        public void AccsClientConnectsAgainWhenThePlcComesBack()
        {
            using var cms = new RunningContext("cms");
            var link = cms.Context.AccsClient_CMSH;
            // Leaving this block disposes the PLC listener, which drops the link; the next wait
            // checks that the client noticed.
            using (var plc = TestPeer.Listen(Kit.Settings.AccsClient_CMSH.Port, TcpCodec.Accs))
            {
                Assert.True(Kit.WaitUntil(() => link.Connected));
            }
            Assert.True(Kit.WaitUntil(() => !link.Connected));

            // A new listener on the same port, and nothing in the test restarts the link: the
            // client has to reconnect by itself.
            using var again = TestPeer.Listen(Kit.Settings.AccsClient_CMSH.Port, TcpCodec.Accs);
            Assert.True(again.WaitConnected() && Kit.WaitUntil(() => link.Connected));
            // Null here means no decoded AccsMsg_Output_CMSH reached the peer within the default
            // 8000 ms.
            Assert.NotNull(again.WaitFor<AccsMsg_Output_CMSH>());
        }

        [Fact]
        public void ClosingAConsoleServerStopsListeningAndDropsItsClient()
        {
            using var console = new RunningContext("console");
            var link = console.Context.ConsoleServer_RocControl;
            console.Command("start " + link.Name);
            Assert.True(Kit.WaitUntil(() => link.ServerStarted));
            using var roc = TestPeer.Connect(Kit.Settings.ConsoleServer_RocControl.Port, TcpCodec.Console);
            Assert.True(Kit.WaitUntil(() => link.ClientConnected));

            console.Command("stop " + link.Name);
            // Exactly one disconnect shows that stopping the server also closed its connected
            // client.
            Assert.True(Kit.WaitUntil(() => !link.ServerStarted && roc.Disconnects == 1));
            // The peer retries every 200 ms, so this second allows several attempts; Connections
            // staying 0 shows the port is no longer listening.
            Thread.Sleep(1000);
            Assert.Equal(0, roc.Connections);
            // dumpsys prints JSON keyed by link name, and ROC_CONTROL must report the same stopped
            // state as link.ServerStarted.
            Assert.False((bool)JObject.Parse(console.Command("dumpsys"))["ROC_CONTROL"]["ChannelServerStarted"]);
        }

        [Fact]
        public void DumpsysShowsTheLinksAndStopStartTakesThemDownAndUp()
        {
            using var cms = new RunningContext("cms");
            using var plc = TestPeer.Listen(Kit.Settings.AccsClient_CMSH.Port, TcpCodec.Accs);
            // The VMS and anticollision peers pass their message length as the frame length.
            using var vms = TestPeer.Connect(Kit.Settings.VmsServer_CABIN.Port, TcpCodec.Vms, VmsMsg.Length);
            using var anti = TestPeer.Connect(Kit.Settings.AntiServer.Port, TcpCodec.Anticollision, AnticollisionMsg.Length);
            // Each call runs dumpsys again, so the polled conditions see current state.
            JObject Dump() => JObject.Parse(cms.Command("dumpsys"));
            Assert.True(Kit.WaitUntil(() => (bool)Dump()["ACCS_CMSH"]["ChannelConnected"] && (bool)Dump()["VMS_CABIN"]["ClientConnected"]));
            Assert.StartsWith("127.0.0.1:", (string)((JProperty)Dump()["VMS_CABIN"]["ChannelClients"].First).Value);

            cms.Command("stop ACCS_CMSH");
            cms.Command("stop VMS_CABIN");
            // The commands name ANTI_SERVER, while dumpsys reports this link under
            // ANTICOLLISION_SERVER.
            cms.Command("stop ANTI_SERVER");
            // Every peer loses exactly one connection: the ACCS client closes its own link, and
            // each server drops its client.
            Assert.True(Kit.WaitUntil(() => plc.Disconnects == 1 && vms.Disconnects == 1 && anti.Disconnects == 1));
            var dump = Dump();
            Assert.False((bool)dump["ACCS_CMSH"]["ChannelConnected"]);
            Assert.False((bool)dump["VMS_CABIN"]["ChannelServerStarted"]);
            Assert.False((bool)dump["ANTICOLLISION_SERVER"]["ChannelServerStarted"]);

            cms.Command("start ACCS_CMSH");
            cms.Command("start VMS_CABIN");
            cms.Command("start ANTI_SERVER");
            // Exactly one connection each after the restart: the client peers reconnect within
            // their 200 ms interval, and the PLC listener accepts the ACCS client again.
            Assert.True(Kit.WaitUntil(() => plc.Connections == 1 && vms.Connections == 1 && anti.Connections == 1));
            Assert.True(Kit.WaitUntil(() => (bool)Dump()["ACCS_CMSH"]["ChannelConnected"] && (bool)Dump()["VMS_CABIN"]["ClientConnected"]));
        }

        [Fact]
        public void ExceptionHandlerDecidesWhetherAConnectionStays()
        {
            using (var cms = new RunningContext("cms"))
            {
                // VmsServer returns false: a frame of no VMS class closes the connection.
                using var vms = TestPeer.Connect(Kit.Settings.VmsServer_LORS.Port, TcpCodec.Vms, VmsMsg.Length);
                Assert.True(Kit.WaitUntil(() => cms.Context.VmsServer_LORS.ClientConnected));
                // The frame is exactly VmsMsg.Length bytes, so the fixed-length framing delivers
                // it whole.
                vms.Send(new RawFrame(new byte[VmsMsg.Length]));
                Assert.True(Kit.WaitUntil(() => vms.Disconnects > 0));
            }
            using (var console = new RunningContext("console"))
            {
                // ConsoleServer answers a bad frame with error 21 and returns true: the connection stays.
                var link = console.Context.ConsoleServer_RocControl;
                console.Command("start " + link.Name);
                using var roc = TestPeer.Connect(Kit.Settings.ConsoleServer_RocControl.Port, TcpCodec.Console);
                Assert.True(Kit.WaitUntil(() => link.ClientConnected));
                // A header-only frame: byte 1 holds the frame's own length, and bytes 2 to 5 hold
                // the ASCII text NONE.
                var frame = new byte[ConsoleMsg.HeaderLength];
                frame[1] = (byte)frame.Length;
                Encoding.ASCII.GetBytes("NONE").CopyTo(frame, 2);
                roc.Send(new RawFrame(frame));
                Assert.Equal(21, roc.WaitFor<ConsoleMsg_Output_ROC_EQER>().Error_c);
                // No disconnect and a still-connected client together show that ChannelException
                // kept the channel open.
                Assert.Equal(0, roc.Disconnects);
                Assert.True(link.ClientConnected);
            }
        }

        /// <summary>
        /// Bytes sent as they are, to put a frame on the wire that no message class makes.
        /// </summary>
        private class RawFrame : BinaryMsg
        {
            private byte[] m_Bytes;

            public RawFrame(byte[] bytes)
            {
                m_Bytes = bytes;
            }

            public override string GetTransId() => "RAW";

            /// <summary>
            /// The single field is as long as the array, so the encoder writes the bytes unchanged
            /// and adds nothing.
            /// </summary>
            protected override void Map(FieldMap map) => map.Field(ref m_Bytes, m_Bytes.Length);
        }
    }
}
