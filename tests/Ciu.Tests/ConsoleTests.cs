/*
 * Integration tests that run the "console" context against a simulated PLC, TCP console clients, a
 * test broker and HTTP audio bridges, and check what reaches each side. The Plc helper listens on
 * the console link's port and resends its input every 100 ms. Tests change that input with listen,
 * audio or crane-data values and then wait for an output whose port states, console ids or relayed
 * control data match. Connect, Server and State map the index constants onto settings, context
 * servers and output fields in one fixed order. Detached drives a bare server over an embedded
 * channel.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Embedded;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Contexts;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;
using Xunit;

namespace Ciu.Tests
{
    /// <summary>
    /// The console context: the PLC's console link, the ROC and ACOC console servers, audio grouping.
    /// </summary>
    public class ConsoleTests
    {
        // Console servers in the order the ACCS console messages list them.
        private const int RocControl = 0, RocView = 1, AcocControl = 2, AcocView = 3;

        /// <summary>
        /// Read once from settings; requests carrying it pass the crane check, while "XX99" in
        /// ConsoleJob is the mismatch that draws code 16.
        /// </summary>
        private static readonly string Alias = Kit.Settings.CraneAlias;

        [Fact]
        public void PlcListenCommandStartsAndStopsAConsoleServerAndTheOutputReportsIt()
        {
            using var plc = new Plc();
            using var context = new RunningContext("console");
            // Before any listen command the port reports CIU_COMM_EXCEPTION, which the state table
            // below gives for a server that has not started.
            plc.Wait(o => State(o, RocControl) == (byte)ConsolePortStatus.CIU_COMM_EXCEPTION);
            plc.Listen(RocControl, E_CONSOLE.ConsoleListening.ListenNow);
            // RocView must still report CIU_COMM_EXCEPTION, which shows the command reached only
            // the server whose index it named.
            plc.Wait(o => State(o, RocControl) == (byte)ConsolePortStatus.MANUAL && State(o, RocView) == (byte)ConsolePortStatus.CIU_COMM_EXCEPTION);

            using var console = Connect(context, RocControl);
            console.Send(new ConsoleMsg_Input_ROC_INQC { ConsoleId = "ROC7", CraneAlias = Alias });
            Assert.NotNull(console.WaitFor<ConsoleMsg_Output_ROC_DQST>());
            // The console id from the init request is carried into the PLC output.
            plc.Wait(o => o.RocControlConsoleId == "ROC7");

            plc.Listen(RocControl, E_CONSOLE.ConsoleListening.ListenClose);
            // ListenClose stops the server, so the port falls back to its not-started state and
            // the console id clears to an empty string.
            plc.Wait(o => State(o, RocControl) == (byte)ConsolePortStatus.CIU_COMM_EXCEPTION && o.RocControlConsoleId == "");
            Assert.True(Kit.WaitUntil(() => console.Disconnects > 0));
        }

        [Fact]
        public void RocConsoleIsAnsweredPublishedRelayedAndRefusedWithCodes()
        {
            // Arguments are the control index, the prefix for broker topics and the start command,
            // the decoder that replies must advertise, and the part of the PLC output where the
            // relayed request appears.
            ConsoleJob<ConsoleMsg_Input_ROC_INQC, ConsoleMsg_Input_ROC_DQCR, ConsoleMsg_Input_ROC_RCQC, ConsoleMsg_Output_ROC_DQST, ConsoleMsg_Output_ROC_EQER>(
                RocControl, "ROC", Kit.Settings.AudioClient.Decoder_ROC, o => o.RocControlData);
        }

        [Fact]
        public void AcocConsoleIsAnsweredPublishedRelayedAndRefusedWithCodes()
        {
            ConsoleJob<ConsoleMsg_Input_ACOC_INRQ, ConsoleMsg_Input_ACOC_DACR, ConsoleMsg_Input_ACOC_RCRQ, ConsoleMsg_Output_ACOC_DAST, ConsoleMsg_Output_ACOC_EXER>(
                AcocControl, "ACOC", Kit.Settings.AudioClient.Decoder_ACOC, o => o.AcocControlData);
        }

        [Fact]
        public void PlcAudioCommandMovesTheAmplifierToTheStationBridge()
        {
            var audio = Kit.Settings.AudioClient;
            var bridgesUsed = new[] { audio.Birdge_Amplifier1, audio.Birdge_Amplifier2, audio.Birdge_ACOC, audio.Birdge_ROC, audio.Birdge_CABIN, audio.Birdge_LROS };
            // One HTTP bridge is opened per port, taken from the text after ':' in each host, so
            // every host here needs a "host:port" form.
            using var bridges = new AudioBridges(bridgesUsed.Select(b => int.Parse(b.Host.Split(':')[1])));
            // Seeds the amplifier as a peer of the ACOC bridge, so the move below starts with it
            // held at two stations.
            AudioInterface.Http_AddPeer(audio.Birdge_ACOC, audio.Birdge_Amplifier1, XlogManager.Logger_AUDIO).GetAwaiter().GetResult();
            // Also at the cabin, under a name and password that a query string must escape.
            var amplifier = new AudioBridge { Name = "AMP #1 & spare", Host = audio.Birdge_Amplifier1.Host, UserName = "root", Password = "p+ss#1" };
            AudioInterface.Http_AddPeer(audio.Birdge_CABIN, amplifier, XlogManager.Logger_AUDIO).GetAwaiter().GetResult();
            using var plc = new Plc();
            using var context = new RunningContext("console");

            // 0x02 is the ROC bit of the nibble described below, so it asks for the amplifier at
            // the ROC bridge.
            plc.Update(i => i.AudioBridgeCommand1 = 0x02);
            // Low nibble: the stations holding the amplifier (ACOC 0x01, ROC 0x02, CABIN 0x04); high nibble: online.
            plc.Wait(o => o.AudioBridgeStatus1 == 0x55, 15000);
            // The first wait expects 0x55, where 0x05 is ACOC plus CABIN holding it and 0x50 marks
            // them online; the command must then end at 0x22, where only ROC holds it and is
            // online. Both waits allow 15 s instead of the default 8 s because they go through
            // HTTP bridges.
            plc.Wait(o => o.AudioBridgeStatus1 == 0x22 && o.AudioBridgeStatus2 == 0, 15000);
            // The peer lists confirm the move: the amplifier is gone from both earlier bridges,
            // including the cabin entry with the escaped name and password, and is present at ROC.
            Assert.Null(Peers(audio.Birdge_ACOC).GetPeerByAddress(audio.Birdge_Amplifier1.Host));
            Assert.Null(Peers(audio.Birdge_CABIN).GetPeerByAddress(audio.Birdge_Amplifier1.Host));
            Assert.NotNull(Peers(audio.Birdge_ROC).GetPeerByAddress(audio.Birdge_Amplifier1.Host));
        }

        [Fact]
        public void SequenceNumbersWrapAfter99999()
        {
            var (server, context) = Detached(new ConsoleServer_ROC());
            // The next error reply is numbered 99999.
            server.SequenceNumberSend = 99999;
            // Each refusal uses the current number and then advances it, so the second one wraps
            // to 0 rather than reaching 100000.
            foreach (var expected in new[] { 99999, 0 })
            {
                // An exception with an error code makes the server answer its client with an EQER,
                // which lands in the embedded channel's outbound queue.
                server.ChannelException(context, new ChannelHandlerException("refused") { ErrorCode = 13 });
                Assert.Equal(expected, ((EmbeddedChannel)context.Channel).ReadOutbound<ConsoleMsg_Output_ROC_EQER>().SequenceNumber);
            }

            using var plc = new Plc();
            using var running = new RunningContext("console");
            plc.Listen(RocControl, E_CONSOLE.ConsoleListening.ListenNow);
            plc.Wait(o => State(o, RocControl) == (byte)ConsolePortStatus.MANUAL);
            using var console = Connect(running, RocControl);
            // Over a real connection an init numbered 99999 is followed by a control request
            // numbered 0; it is accepted as the wrapped successor instead of refused as out of
            // order, and it is answered with 1.
            console.Send(new ConsoleMsg_Input_ROC_INQC { SequenceNumber = 99999, ConsoleId = "C1", CraneAlias = Alias });
            Assert.NotNull(console.WaitFor<ConsoleMsg_Output_ROC_DQST>());
            console.Send(new ConsoleMsg_Input_ROC_DQCR { SequenceNumber = 0, CraneAlias = Alias });
            Assert.Equal(1, console.WaitFor<ConsoleMsg_Output_ROC_DQST>()?.SequenceNumber);
        }

        [Fact]
        public void PortStateFollowsListeningConnectionAndInteractionAlikeForRocAndAcoc()
        {
            var N = ConsoleInteractionStatus.Null;
            var I = ConsoleInteractionStatus.Initialized;
            var W = ConsoleInteractionStatus.Working;
            // Rows read: not started gives CIU_COMM_EXCEPTION whatever the rest; started without a
            // client gives MANUAL for Null and CRANE_FROZEN for Released, but
            // CONSOLE_COMM_EXCEPTION for Working; an Exception status gives
            // CONSOLE_COMM_EXCEPTION; with a client, a controller is MANUAL when Initialized and
            // REMOTE when Working, and a non-controller is REMOTE either way.
            var rows = new (bool Started, bool Connected, ConsoleInteractionStatus Status, bool Controller, ConsolePortStatus Expected)[]
            {
                (false, true, W, true, ConsolePortStatus.CIU_COMM_EXCEPTION),
                (true, false, N, true, ConsolePortStatus.MANUAL),
                (true, false, ConsoleInteractionStatus.Released, true, ConsolePortStatus.CRANE_FROZEN),
                (true, true, ConsoleInteractionStatus.Exception, false, ConsolePortStatus.CONSOLE_COMM_EXCEPTION),
                (true, false, W, true, ConsolePortStatus.CONSOLE_COMM_EXCEPTION),
                (true, true, I, true, ConsolePortStatus.MANUAL),
                (true, true, W, true, ConsolePortStatus.REMOTE),
                (true, true, I, false, ConsolePortStatus.REMOTE),
                (true, true, W, false, ConsolePortStatus.REMOTE),
            };
            foreach (var row in rows)
            {
                // Both subclasses are checked against the same row, so ROC and ACOC must map
                // states identically.
                foreach (ConsoleServer server in new ConsoleServer[] { new ConsoleServer_ROC(), new ConsoleServer_ACOC() })
                {
                    server.ServerStarted = row.Started;
                    server.ClientConnected = row.Connected;
                    server.InteractionStatus = row.Status;
                    server.Controller = row.Controller;
                    Assert.Equal((byte)row.Expected, server.GetConsolePortState());
                }
            }
        }

        [Fact]
        public void ExceptionAndReleasedKeepTheirStatusAgainstEachOther()
        {
            var (server, context) = Detached(new ConsoleServer_ACOC());
            server.InteractionStatus = ConsoleInteractionStatus.Working;
            // A channel failure while Working sets Exception.
            server.ChannelException(context, new Exception("lost"));
            Assert.Equal(ConsoleInteractionStatus.Exception, server.InteractionStatus);
            // A release request received after the failure does not replace Exception.
            server.ChannelReceive(context, new ConsoleMsg_Input_ACOC_RCRQ());
            Assert.Equal(ConsoleInteractionStatus.Exception, server.InteractionStatus);

            server.InteractionStatus = ConsoleInteractionStatus.Working;
            // A release from Working sets Released.
            server.ChannelReceive(context, new ConsoleMsg_Input_ACOC_RCRQ());
            Assert.Equal(ConsoleInteractionStatus.Released, server.InteractionStatus);
            // A later failure does not replace Released, so whichever of the two comes first is
            // kept.
            server.ChannelException(context, new Exception("lost"));
            Assert.Equal(ConsoleInteractionStatus.Released, server.InteractionStatus);
        }

        [Fact]
        public void AudioPeerReplyIsParsedIntoPeersWithTheLeadersCredentials()
        {
            var leader = Kit.Settings.AudioClient.Birdge_CABIN;
            // Key=value lines per peer: peer 1 has no name and an explicit leader flag, peer 2 has
            // a name and no leader line, and peer 3 has only a lowercase status and no address.
            const string reply = "root.AudioRelay.Enabled=yes\n" +
                                 "Peer_1_Configuration_Id=\"A1\"\nPeer_1_Configuration_Address_IPAddress=\"10.0.0.5\"\n" +
                                 "Peer_1_Configuration_Leader=true\nPeer_1_ConnectionStatus=\"Online\"\n" +
                                 "Peer_2_Configuration_Id=\"A2\"\nPeer_2_Configuration_Name=\"AMP2\"\n" +
                                 "Peer_2_Configuration_Address_IPAddress=\"10.0.0.6\"\nPeer_2_ConnectionStatus=\"Offline\"\n" +
                                 "Peer_3_ConnectionStatus=\"online\"\n";
            // The HTTP Basic header the bridge accepts: base64 of "user:password" from the
            // leader's settings.
            var expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes($"{leader.UserName}:{leader.Password}"));
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://{leader.Host}/");
            listener.Start();
            // The background loop answers every request. A wrong or missing header gets 401 with
            // an empty body, and the right one gets 200 with the reply above.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var http = await listener.GetContextAsync();
                    var authorized = http.Request.Headers["Authorization"] == expected;
                    http.Response.StatusCode = authorized ? 200 : 401;
                    // A challenge is sent on every response, so a client that sends credentials
                    // only after a challenge still gets one.
                    http.Response.AddHeader("WWW-Authenticate", "Basic realm=\"bridge\"");
                    http.Response.OutputStream.Write(Encoding.ASCII.GetBytes(authorized ? reply : ""));
                    http.Response.Close();
                }
            });

            var peers = Peers(leader);
            Assert.Equal("A1", peers.GetPeerId("10.0.0.5"));
            Assert.True(peers.GetPeerByAddress("10.0.0.5").Leader);
            Assert.True(peers.GetPeerByAddress("10.0.0.5").IsConnected());
            Assert.Equal("A2", peers.GetPeerId("10.0.0.6"));
            // A peer with no leader line is not a leader.
            Assert.False(peers.GetPeerByAddress("10.0.0.6").Leader);
            Assert.False(peers.GetPeerByAddress("10.0.0.6").IsConnected());
            // Peer 3 counts as connected with a lowercase "online", and it can be found by index
            // even though it has no address.
            Assert.True(peers.GetPeerByIndex("3").IsConnected());
            // An unknown address yields an empty id rather than null.
            Assert.Equal("", peers.GetPeerId("10.0.0.9"));

            var stranger = new AudioBridge { Host = leader.Host, UserName = leader.UserName, Password = "wrong" };
            // A wrong password gets 401 from the loop above, and fetching the peers then throws.
            Assert.ThrowsAny<Exception>(() => Peers(stranger));
        }

        /// <summary>
        /// Job 2 or 3 on one station: the view server answers without publishing (and reports an
        /// emergency stop), the control server refuses with its codes, answers, publishes, relays
        /// the request to the PLC, and closes on release.
        /// </summary>
        private static void ConsoleJob<TInit, TRequest, TRelease, TReply, TError>(int control, string name, AudioDecoder decoder,
            Func<AccsMsg_Output_CONSOLE, ConsoleMsg_ControlRequest> relayed)
            where TInit : ConsoleMsg_InitRequest, new()
            where TRequest : ConsoleMsg_ControlRequest, new()
            where TRelease : ConsoleMsg_ReleaseRequest, new()
            where TReply : ConsoleMsg_StatusReply
            where TError : ConsoleMsg_ErrorReply
        {
            // Works only because each view constant is its control constant plus one.
            var view = control + 1;
            var requestTopic = $"{name}_CTRL_{new TRequest().TransId}";
            // The reply topic takes the last segment of the type name, for example
            // ConsoleMsg_Output_ROC_DQST gives "ROC_CTRL_DQST".
            var replyTopic = $"{name}_CTRL_{typeof(TReply).Name.Split('_').Last()}";
            using var broker = new TestBroker();
            using var context = new RunningContext("console");

            TestPeer console = null;
            try
            {
                // Started by hand before the PLC link is up: no crane status to answer with.
                context.Command($"start {name}_CONTROL");
                console = Connect(context, control);
                console.Send(new TInit { ConsoleId = "C1", CraneAlias = Alias });
                // Without a PLC link there is no crane status yet, so the init is refused with 22.
                Assert.Equal((short?)22, console.WaitFor<TError>()?.Error_c);

                using var plc = new Plc();
                // A known crane byte that must come back unchanged in every control-server reply.
                plc.Update(i => i.CraneData[0] = 0x5A);
                using (var viewer = Session(context, plc, view, null))
                {
                    viewer.Send(new TInit { ConsoleId = "V1", CraneAlias = Alias });
                    Assert.NotNull(viewer.WaitFor<TReply>());
                    // The view request carries an emergency stop and the marker 0x77; the check
                    // after the loop shows it is never published.
                    var request = new TRequest { SequenceNumber = 1, CraneAlias = Alias, Remote_E_Stop = true };
                    request.ControlData[0] = 0x77;
                    viewer.Send(request);
                    Assert.NotNull(viewer.WaitFor<TReply>());
                    // The view's emergency stop shows in its own port state even though its
                    // request is not relayed as control.
                    plc.Wait(o => State(o, view) == (byte)ConsolePortStatus.EMERGENCY);
                }

                console = Session(context, plc, control, console);
                console.Send(new TRequest { SequenceNumber = 1, CraneAlias = Alias });
                // A control request before any init is refused with 18.
                Assert.Equal((short?)18, console.WaitFor<TError>()?.Error_c);
                console = Session(context, plc, control, console);
                console.Send(new TInit { ConsoleId = "C1", CraneAlias = "XX99" });
                Assert.Equal((short?)16, console.WaitFor<TError>()?.Error_c);
                console = Session(context, plc, control, console);
                // The init is numbered 5, so the request numbered 7 skips a number and is refused
                // with 13.
                console.Send(new TInit { SequenceNumber = 5, ConsoleId = "C1", CraneAlias = Alias });
                Assert.NotNull(console.WaitFor<TReply>());
                console.Send(new TRequest { SequenceNumber = 7, CraneAlias = Alias });
                Assert.Equal((short?)13, console.WaitFor<TError>()?.Error_c);

                console = Session(context, plc, control, console);
                console.Send(new TInit { ConsoleId = "C1", CraneAlias = Alias, Operator_id = "OP1" });
                Assert.NotNull(console.WaitFor<TReply>());
                // Requests 1 and 2 follow the init in order. Each reply echoes its sequence, the
                // crane byte from the PLC and the decoder settings.
                for (var sequence = 1; sequence <= 2; sequence++)
                {
                    var request = new TRequest { SequenceNumber = sequence, CraneAlias = Alias };
                    request.ControlData[0] = (byte)sequence;
                    console.Send(request);
                    var reply = console.WaitFor<TReply>();
                    Assert.Equal(sequence, reply?.SequenceNumber);
                    Assert.Equal(0x5A, reply.CraneStatus.CraneData[0]);
                    Assert.Equal((decoder.IPAddress1, decoder.Port, decoder.UserName), (reply.AudioDecoderAddress1, reply.AudioDecoderPort, reply.AudioDecoderUserName));
                }
                // The PLC sees the latest control data, 2, and the control port is REMOTE.
                plc.Wait(o => relayed(o)?.ControlData[0] == 2 && State(o, control) == (byte)ConsolePortStatus.REMOTE);
                // The published request frame is decoded back to check that it carries the same
                // control byte.
                Assert.NotNull(broker.WaitFor(requestTopic, p => ((ConsoleMsg_ControlRequest)ConsoleMsg.DecodeFrame(p, p.Length)).ControlData[0] == 2));
                Assert.NotNull(broker.WaitFor(replyTopic));
                // No published request has the view's 0x77 at payload offset 45.
                Assert.DoesNotContain(broker.Published, p => p.Topic == requestTopic && p.Payload.Length > 45 && p.Payload[45] == 0x77);

                console.Send(new TRelease());
                // A release makes the server close the connection, after which the port shows
                // CRANE_FROZEN, as in the Released row of the table test.
                Assert.True(Kit.WaitUntil(() => console.Disconnects > 0));
                plc.Wait(o => State(o, control) == (byte)ConsolePortStatus.CRANE_FROZEN);
            }
            finally
            {
                // Session replaces the console several times, so only the current one is left here
                // to dispose.
                console?.Dispose();
            }
        }

        /// <summary>
        /// Opens a new console session on a server: the last console leaves, the PLC's listen
        /// command brings the server back to MANUAL, and a new console connects.
        /// </summary>
        private static TestPeer Session(RunningContext context, Plc plc, int index, TestPeer last)
        {
            // The server is looked up before the old client leaves, so the wait below watches the
            // same instance.
            var server = Server(context, index);
            last?.Dispose();
            // Waiting for the server to drop the old client means the new listen command and
            // connection don't overlap it.
            Assert.True(Kit.WaitUntil(() => !server.ClientConnected));
            // A fresh command id makes the server restart listening even when the listening value
            // is unchanged.
            plc.Listen(index, E_CONSOLE.ConsoleListening.ListenNow);
            plc.Wait(o => State(o, index) == (byte)ConsolePortStatus.MANUAL);
            return Connect(context, index);
        }

        private static TestPeer Connect(RunningContext context, int index)
        {
            // This order must match the index constants at the top of the class.
            var settings = new[] { Kit.Settings.ConsoleServer_RocControl, Kit.Settings.ConsoleServer_RocView, Kit.Settings.ConsoleServer_AcocControl, Kit.Settings.ConsoleServer_AcocView };
            var console = TestPeer.Connect(settings[index].Port, TcpCodec.Console);
            // Returns only once the server counts the client, so callers can send at once.
            Assert.True(Kit.WaitUntil(() => Server(context, index).ClientConnected));
            return console;
        }

        private static BaseConsoleServer Server(RunningContext context, int index)
        {
            var c = context.Context;
            // Same index order as the settings in Connect.
            return new[] { c.ConsoleServer_RocControl, c.ConsoleServer_RocView, c.ConsoleServer_AcocControl, c.ConsoleServer_AcocView }[index];
        }

        private static byte State(AccsMsg_Output_CONSOLE output, int index)
        {
            // Same index order again, reading the port-state byte for one server.
            return new[] { output.RocControlPortState, output.RocViewPortState, output.AcocControlPortState, output.AcocViewPortState }[index];
        }

        private static AudioPeers Peers(AudioBridge leader)
        {
            // Blocks on the async call; GetResult rethrows its exception directly, which the 401
            // check relies on.
            return AudioInterface.GetAudioPeers(leader, XlogManager.Logger_AUDIO).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A console server outside any context, listening with a client on an embedded channel;
        /// what it sends stays in that channel's outbound queue.
        /// </summary>
        private static (ConsoleServer, IChannelHandlerContext) Detached(ConsoleServer server)
        {
            // A plain adapter gives the pipeline a first context to hand to the server.
            var channel = new EmbeddedChannel(new ChannelHandlerAdapter());
            server.Logger = XlogManager.Logger_ROC_CONTROL;
            // These flags make the server treat the embedded channel as its connected client.
            server.ServerStarted = true;
            server.ClientConnected = true;
            server.ClientChannelId = channel.Id.AsShortText();
            return (server, channel.Pipeline.FirstContext());
        }

        /// <summary>
        /// The PLC: listens on the console link's port and sends its input every 100 ms, as the
        /// console link answers each input with one output.
        /// </summary>
        private sealed class Plc : IDisposable
        {
            /// <summary>
            /// The context's console link connects to this listener as its client.
            /// </summary>
            private readonly TestPeer m_Peer = TestPeer.Listen(Kit.Settings.AccsClient_Console.Port, TcpCodec.Accs);
            private readonly AccsMsg_Input_CONSOLE m_Input = new AccsMsg_Input_CONSOLE();
            private readonly Timer m_Timer;

            public Plc()
            {
                // Resends the unchanged input every 100 ms, so outputs keep arriving while a Wait
                // is pending.
                m_Timer = new Timer(_ => Update(i => { }), null, 100, 100);
            }

            public void Update(Action<AccsMsg_Input_CONSOLE> change)
            {
                // The lock keeps timer resends from interleaving with a test's change; each change
                // is also sent at once.
                lock (m_Input)
                {
                    change(m_Input);
                    m_Peer.Send(m_Input);
                }
            }

            /// <summary>
            /// A new command id with the listening command for one console server.
            /// </summary>
            public void Listen(int index, E_CONSOLE.ConsoleListening listening)
            {
                var value = (byte)listening;
                Update(i =>
                {
                    switch (index)
                    {
                        // Each command bumps that server's command id with the new value, so
                        // repeating the same command still counts as new; any index other than the
                        // first three goes to the ACOC view server.
                        case RocControl: i.RocControlCmdId++; i.RocControlListening = value; break;
                        case RocView: i.RocViewCmdId++; i.RocViewListening = value; break;
                        case AcocControl: i.AcocControlCmdId++; i.AcocControlListening = value; break;
                        default: i.AcocViewCmdId++; i.AcocViewListening = value; break;
                    }
                });
            }

            public AccsMsg_Output_CONSOLE Wait(Func<AccsMsg_Output_CONSOLE, bool> accept, int milliseconds = 8000)
            {
                // Returns the first output that matches, or null after the timeout, which the
                // assertion turns into a failure.
                var output = m_Peer.WaitFor(accept, milliseconds);
                Assert.NotNull(output);
                return output;
            }

            public void Dispose()
            {
                // The timer stops first, and the lock lets a send already in progress finish
                // before the peer is disposed.
                m_Timer.Dispose();
                lock (m_Input)
                {
                    m_Peer.Dispose();
                }
            }
        }
    }
}
