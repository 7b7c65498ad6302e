/*
 * Tests the cms context's data-centre side against a test MQTT broker and TCP peers. It checks the
 * CIU_STATUS payload and the dumpsys listing, and that a force published on the broker reaches the
 * CMSL PLC. It checks that CMSH messages are kept in .his files while no broker runs and are
 * replayed once one does. The CmsPublisher and WmsPublisher buffers are also driven directly, with
 * the in-memory Handler standing in for their channel. Tests that count .his files clear the CMSH
 * cache directory first and delete what they create, because every test shares that directory.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Contexts;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;
using Xunit;

namespace Ciu.Tests
{
    /// <summary>
    /// The data centre: status and force over MQTT, history files while the broker is away.
    /// </summary>
    public class DatacenterTests
    {
        /// <summary>
        /// Single throws when the settings hold no publisher, or more than one, with this id, so a
        /// bad configuration fails the test instead of waiting on a wrong topic.
        /// </summary>
        private static string TransIdOf(string publisher) =>
            Kit.Settings.CmsDatacenter.Publishers.Single(p => p.Id == publisher).TransId;

        /// <summary>
        /// Reads the directory afresh on each call, so WaitUntil loops see files appear and vanish.
        /// </summary>
        private static string[] HisFiles() => FileUtils.BrowserFiles(FileUtils.CacheDirectory_CMSH, "*.his").Select(f => f.FullName).ToArray();

        /// <summary>
        /// Later tests count or replay .his files, so files left in the CMSH directory by an
        /// earlier test would break those counts.
        /// </summary>
        private static void ClearHisFiles()
        {
            foreach (var file in HisFiles())
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Only the CMSH PLC and a VMS_LORS client are started, so CMSL has no peer. The predicate
        /// waits for bytes 40, 43 and 46 together because the links come up at different times.
        /// </summary>
        [Fact]
        public void StatusCarriesTheLinkStatesAndDumpsysListsThePublishers()
        {
            using var broker = new TestBroker();
            using var plc = TestPeer.Listen(Kit.Settings.AccsClient_CMSH.Port, TcpCodec.Accs);
            using var context = new RunningContext("cms");
            // Connect rather than Listen: the context serves this port, so the peer is created
            // after the context.
            using var vms = TestPeer.Connect(Kit.Settings.VmsServer_LORS.Port, TcpCodec.Vms, VmsMsg.Length);

            // 40 CMSH, 41 CMSL, 43 VMS_LORS, 44 VMS_CABIN, 46 LCMS: 1 up, 0xFF down, clients counted for servers.
            var status = broker.WaitFor(TransIdOf("CIU_STATUS"), s => s[40] == 1 && s[43] == 1 && s[46] == 1, 15000);
            Assert.NotNull(status);
            Assert.Equal(60, status.Length);
            // CMSL reports 0xFF because nothing listens on its PLC port in this test.
            Assert.Equal(0xFF, status[41]);
            Assert.Equal(0, status[44]);

            // dumpsys must list the publisher ids in quotes, so a publisher dropped from the
            // configuration fails here.
            var dump = context.Command("dumpsys");
            Assert.Contains("\"CIU_STATUS\"", dump);
            Assert.Contains("\"CMSH_HIS\"", dump);
        }

        [Fact]
        public void ForceOnTheBrokerIsSentToTheCmslPlc()
        {
            using var broker = new TestBroker();
            using var plc = TestPeer.Listen(Kit.Settings.AccsClient_CMSL.Port, TcpCodec.Accs);
            using var context = new RunningContext("cms");
            Assert.True(plc.WaitConnected());

            // Taking the index from Index_ACCS keeps the force within the configured ACCS forcing
            // range.
            short index = Kit.Settings.Forcing.Index_ACCS.Last();
            // Encoded once and resent as the same bytes each round. 0x01020304 has four distinct
            // bytes, so a reordered value fails the Value check.
            var force = new DcMsg_Input_FORCE { Index = index, Value = 0x01020304 }.Encode();
            AccsMsg_Output_CMSL_FORCE sent = null;
            // Sent again until the data centre has subscribed; each input is answered with one queued force.
            Assert.True(Kit.WaitUntil(() =>
            {
                broker.Publish(Kit.Settings.CmsDatacenter.ForceTransId, force);
                plc.Send(new AccsMsg_Input_CMSL());
                // Each round waits 500 ms; null means no force came back yet, and WaitUntil tries
                // again until 15 s have passed.
                sent = plc.WaitFor<AccsMsg_Output_CMSL_FORCE>(null, 500);
                return sent != null;
            }, 15000));
            Assert.Equal(index, sent.Index);
            Assert.Equal(0x01020304, sent.Value);
        }

        [Fact]
        public void CmshGoesToHisFilesWhileTheBrokerIsDownAndIsReplayedWhenBack()
        {
            // No broker exists yet, so the CMSH publisher cannot send and has to fall back to
            // history files.
            ClearHisFiles();
            using var plc = TestPeer.Listen(Kit.Settings.AccsClient_CMSH.Port, TcpCodec.Accs);
            using var context = new RunningContext("cms");
            Assert.True(plc.WaitConnected());
            for (var i = 1; i <= 3; i++)
            {
                // GantryPositions 7001, 7002 and 7003 tag the three messages, so each replay can
                // be matched.
                plc.Send(new AccsMsg_Input_CMSH { GantryPosition = 7000 + i });
            }

            // Written once HistorianInterval has passed since the start.
            var interval = Kit.Settings.CmsDatacenter.Publishers.Single(p => p.Id == "CMSH").HistorianInterval;
            // The extra 8000 ms covers the time from the interval ending to the file appearing on
            // disk.
            Assert.True(Kit.WaitUntil(() => HisFiles().Length > 0, interval + 8000));

            // The broker is only started once a .his file exists, so the replay below must come
            // from that file.
            using var broker = new TestBroker();
            var transId = TransIdOf("CMSH");
            for (var i = 1; i <= 3; i++)
            {
                // The payload is a whole CMSH frame; DecodeFrame with its full length gives back
                // the position that was sent.
                var replayed = broker.WaitFor(transId, p => ((AccsMsg_Input_CMSH)AccsMsg.DecodeFrame(p, p.Length)).GantryPosition == 7000 + i, 15000);
                Assert.NotNull(replayed);
                // Every CMSH frame here is 1240 bytes, the same size the overflow test multiplies
                // by 4 for its file length.
                Assert.Equal(1240, replayed.Length);
            }
            // After the replay the .his file is removed, which empties the directory again.
            Assert.True(Kit.WaitUntil(() => HisFiles().Length == 0));
        }

        [Fact]
        public void PublisherSkipsMessagesWithinSamplingFrequencyOfTheLastSent()
        {
            var channel = new Handler();
            // A SamplingFrequency of 200 sets the window, and the in-memory Handler records every
            // payload the publisher sends.
            var publisher = new CmsPublisher { Id = "CIU_STATUS", TransId = "S", BufferSize = 10, SamplingFrequency = 200, PublisherChannel = channel, Logger = XlogManager.Logger_CMS };
            publisher.Initialize();
            // The 300 ms pause, longer than the 200 ms window, separates buffering from
            // Initialize.
            Thread.Sleep(300);
            // The last sent message's time starts the window: one from the past opens it, one from the future closes it.
            publisher.BufferMessage(DcMsg.CreateFromPayload(new AccsMsg_Input_CMSH { GantryPosition = 1 }.Encode(), DateTime.UtcNow.AddHours(-1)));
            publisher.BufferMessage(DcMsg.CreateFromPayload(new AccsMsg_Input_CMSH { GantryPosition = 2 }.Encode(), DateTime.UtcNow.AddHours(1)));
            publisher.BufferMessage(DcMsg.CreateFromPayload(new AccsMsg_Input_CMSH { GantryPosition = 3 }.Encode(), DateTime.UtcNow));
            publisher.Start();
            try
            {
                // An empty buffer only means all three were taken; the 100 ms pause lets the last
                // publish reach the channel before the check.
                Assert.True(Kit.WaitUntil(() => publisher.GetBufferdCount() == 0));
                Thread.Sleep(100);
                Assert.Equal(new[] { 1, 2 }, channel.Published.Select(p => ((AccsMsg_Input_CMSH)AccsMsg.DecodeFrame(p, p.Length)).GantryPosition));
            }
            finally
            {
                // Stopped in finally, so a failing assertion does not leave the publisher's worker
                // running into later tests.
                publisher.Stop();
            }
        }

        [Fact]
        public void OverflowMakesThePublisherStoreItsBufferAsHistory()
        {
            ClearHisFiles();
            // The publisher is never started, so messages can only leave the buffer through its
            // overflow path. HistorianBufferSize 2 is the count the drained messages must exceed
            // before they are written.
            var publisher = new CmsPublisher { Id = "CMSH", TransId = "CMSH", BufferSize = 2, HistorianActive = true, HistorianBufferSize = 2, PublisherChannel = new Handler(), Logger = XlogManager.Logger_CMS };
            publisher.Initialize();
            // Five messages into a buffer of two: messages 1 to 4 end in one file and message 5
            // stays buffered, as the assertions below check.
            for (var i = 1; i <= 5; i++)
            {
                publisher.BufferMessage(DcMsg.CreateFromPayload(new AccsMsg_Input_CMSH { GantryPosition = i }.Encode(), DateTime.UtcNow));
            }
            // The second overflow finds 4 drained messages, more than HistorianBufferSize: they go to one file.
            Assert.True(Kit.WaitUntil(() => HisFiles().Length == 1 && new FileInfo(HisFiles()[0]).Length == 4 * 1240));
            // MessageRead gives the stored payloads and the file it read. The file is deleted so
            // later tests start with no .his files.
            var stored = Historian.Instance.MessageRead(Publisher.PUBLISHER_CMSH_HIS, out var file);
            Assert.Equal(new[] { 1, 2, 3, 4 }, stored.Select(p => ((AccsMsg_Input_CMSH)AccsMsg.DecodeFrame(p, p.Length)).GantryPosition));
            Assert.Equal(1, publisher.GetBufferdCount());
            File.Delete(file);
        }

        [Fact]
        public void WmsPublisherRemovesASentMessageWhenAHandlerThrows()
        {
            var channel = new Handler();
            var publisher = new WmsPublisher { Id = "WMS", BufferSize = 10, PublisherChannel = channel, Logger = XlogManager.Logger_CMS };
            // The handler throws on every publish, so the test checks that this does not leave the
            // message buffered to be sent again.
            publisher.WmsMsgPublished += (m, e) => throw new InvalidOperationException("handler");
            publisher.BufferMessage(new WmsMsg { Gtosplus_ops_header = new WmsMsgHeader { Trans_id = "QCSU" }, Gtosplus_ops_body = new WmsMsgBody_Output_QCSU() });
            publisher.Start();
            try
            {
                Assert.True(Kit.WaitUntil(() => publisher.GetBufferdCount() == 0, 2000));
                // The 200 ms pause lets a second publish show up, if there is one, before
                // Assert.Single counts them.
                Thread.Sleep(200);
                Assert.Single(channel.Published);
            }
            finally
            {
                publisher.Stop();
            }
        }

        /// <summary>
        /// Stands for a publisher's channel (always connected).
        /// </summary>
        private sealed class Handler : IPublishChannel
        {
            /// <summary>
            /// Keeps payloads in arrival order. String messages are stored as UTF-8 bytes, so tests
            /// decode both overloads the same way.
            /// </summary>
            public ConcurrentQueue<byte[]> Published { get; } = new ConcurrentQueue<byte[]>();

            public bool IsConnected() => true;

            public void Publish(string transId, string message) => Published.Enqueue(Encoding.UTF8.GetBytes(message));

            public void Publish(string transId, byte[] message) => Published.Enqueue(message);
        }
    }
}
