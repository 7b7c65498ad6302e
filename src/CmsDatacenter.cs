/*
 * Connects the application to a message-queue broker and moves data both ways. Initialize picks an
 * ESB or MQTT channel from config and builds the enabled publishers, each of which sends back
 * through this class's own Publish methods. Each typed Publish overload wraps a payload in a DcMsg
 * and buffers it into the CmsPublisher whose Id matches a fixed string. Inbound, only binary
 * messages on the force topic are decoded and forwarded to the owner context. CmsPublisher sends
 * from a ring buffer and moves failed or overflowed payloads into a historian list that is written
 * on a background task.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Message;
using DRAVEVIA.CIU.Logging;

namespace DRAVEVIA.CIU.Contexts
{
    /// <summary>
    /// Serves both as the handler for inbound channel events and as the publish channel given to
    /// every publisher, so all outbound publisher traffic passes through IsConnected and m_Channel.
    /// </summary>
    class CmsDatacenter : BaseCmsDatacenter, IMqClientChannelHandler, IPublishChannel
    {
        // Xlogger.
        public DcCmsConfig Config { get; set; }
        /// <summary>
        /// Config and Logger must be set before Initialize, which reads Config without a null
        /// check.
        /// </summary>
        public Xlogger Logger { get; set; }

        // Channel.
        IMqChannel m_Channel;

        // Publisher.
        readonly List<CmsPublisher> m_Publishers;
        /// <summary>
        /// Periodic publishers are started, stopped and dumped with the others, but GetPublisher
        /// never returns them, so typed Publish calls never reach them.
        /// </summary>
        readonly List<CmsHisPublisher> m_HisPublishers;

        // For async proccess.
        readonly DcMsg_Input_FORCE m_ForeMessage;

        public CmsDatacenter()
        {
            m_Publishers = new List<CmsPublisher>();
            m_HisPublishers = new List<CmsHisPublisher>();
            // One decode target is reused for every inbound force message, so each ChannelReceive
            // overwrites its fields.
            m_ForeMessage = new DcMsg_Input_FORCE();
        }
        
        public override bool IsConnected()
        {
            // m_Channel stays null until Initialize runs, so reporting disconnected here lets
            // Publish fail with a channel exception rather than a null reference.
            if(m_Channel == null)
            {
                return false;
            }
            return m_Channel.IsConnected();
        }
        public override void Initialize()
        {
            // UsingEsbClient selects the transport. The ESB path needs its config file under the
            // application directory and throws before any channel or publisher is created if the
            // file is missing.
            if(Config.UsingEsbClient)
            {
                string esbConfigFile = Path.Combine(FileUtils.AppDirectory, Config.EsbClient.ConfigFile);
                if(!File.Exists(esbConfigFile))
                {
                    throw new Exception($"Esb config file {Config.EsbClient.ConfigFile} is no exist.");
                }

                m_Channel = new MqEsbClientChannel
                {
                    ConfigFile = esbConfigFile,
                    SubscribeStringMessage = Config.EsbClient.SubscribeStringMessage,
                    SubscribeBinaryMessage = Config.EsbClient.SubscribeBinaryMessage,
                    ReconnectInterval = Config.EsbClient.ReconnectInterval,
                    ChannelHandler = this,
                    Logger = Logger
                };
            }
            else
            {
                // The MQTT channel is built from host, port, credentials, QoS levels and the
                // subscribe topic list in config.
                m_Channel = new MqttClientChannel
                {
                    Host = Config.MqttClient.Host,
                    Port = Config.MqttClient.Port,
                    UserName = Config.MqttClient.UserName,
                    Password = Config.MqttClient.Password,
                    ClientId = Config.MqttClient.ClientID,
                    PublishQosLevels = Config.MqttClient.PublishQosLevels,
                    SubscribeQosLevels = Config.MqttClient.SubscribeQosLevels,
                    SubscribeTopics = Config.MqttClient.GetSubscriberTopics(),
                    ReconnectInterval = Config.MqttClient.ReconnectInterval,
                    ChannelHandler = this,
                    Logger = Logger
                };
            }

            // The channel is only initialized here; the connection itself is opened in StartAsync.
            m_Channel.Initialize();

            if (Config.Publishers != null)
            {
                foreach (PublisherConfig conf in Config.Publishers)
                {
                    // Disabled entries are skipped entirely, so GetPublisher cannot find their Id
                    // and the matching typed Publish calls drop their messages.
                    if (!conf.Enable)
                    {
                        continue;
                    }
                    CmsPublisher publisher = new CmsPublisher
                    {
                        Id = conf.Id,
                        BufferSize = conf.BufferSize,
                        TransId = conf.TransId,
                        SamplingFrequency = conf.SamplingFrequency,
                        HistorianActive = conf.HistorianActive,
                        HistorianBufferSize = conf.HistorianBufferSize,
                        HistorianInterval = conf.HistorianInterval,
                        PublisherChannel = this,
                        Logger = Logger,
                    };

                    // Initialize creates the publisher's ring buffer of BufferSize, which
                    // BufferMessage and WorkFunc use without a null check.
                    publisher.Initialize();

                    m_Publishers.Add(publisher);
                }
            }
            if (Config.HisPublishers != null)
            {
                foreach (var conf in Config.HisPublishers)
                {
                    if (!conf.Enable)
                    {
                        continue;
                    }
                    // ThreadInterval is clamped to at least 200. For example, a PeriodicInterval
                    // of 50 becomes 200, while 1000 stays 1000.
                    var publisher = new CmsHisPublisher
                    {
                        Id = conf.Id,
                        TransId = conf.TransId,
                        ThreadInterval = Math.Max(conf.PeriodicInterval, 200),
                        PublisherChannel = this,
                        Logger = Logger,
                    };

                    publisher.Initialize();
                    m_HisPublishers.Add(publisher);
                }
            }
        }

        /// <summary>
        /// Publishers start before the connection is opened. Until it is connected, their sends
        /// throw ChannelNotActiveException, which CmsPublisher.WorkFunc catches and either keeps
        /// for the historian or discards.
        /// </summary>
        public override async Task StartAsync()
        {
            foreach (var publisher in m_Publishers)
            {
                Logger.Info($"Start publisher {publisher.Id}...");
                publisher.Start();
            }
            foreach (var publisher in m_HisPublishers)
            {
                Logger.Info($"Start publisher {publisher.Id}...");
                publisher.Start();
            }
            Logger.Info($"Start mq client...");
            await m_Channel.ConnectAsync();
        }

        /// <summary>
        /// Shutdown follows the same order as StartAsync: every publisher is stopped before the
        /// client disconnects.
        /// </summary>
        public override async Task StopAsync()
        {
            foreach (var publisher in m_Publishers)
            {
                Logger.Info($"Stop publisher {publisher.Id}...");
                publisher.Stop();
            }
            foreach (var publisher in m_HisPublishers)
            {
                Logger.Info($"Stop publisher {publisher.Id}...");
                publisher.Stop();
            }
            Logger.Info($"Stop mq client...");
            await m_Channel.DisconnectAsync();
        }
        
        /// <summary>
        /// The per-tick pump is handed to the channel, so this throws if Initialize has not run.
        /// </summary>
        public override void FrameMove()
        {
            m_Channel.FrameMove();
        }

        #region IMqClientChannelHandler
        /// <summary>
        /// Connection state changes need no handling here, because IsConnected queries the channel
        /// directly.
        /// </summary>
        public void ChannelActive()
        {
        }
        public void ChannelInactive()
        {
        }
        public void ChannelReceive(string transId, byte[] message)
        {
            // Only the configured force topic is handled, compared case-insensitively; any other
            // topic is logged and ignored.
            if(!string.Equals(transId, Config.ForceTransId, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info($"Unknown or not support topic of {transId}.");
                return;
            }
            // Decode fills the shared m_ForeMessage, and its Index and Value are then passed to
            // the owner context.
            m_ForeMessage.Decode(message, message.Length);
            Logger.Info($"Force: {m_ForeMessage.Index}-{m_ForeMessage.Value}.");
            OwnerContext.Force(m_ForeMessage.Index, m_ForeMessage.Value);
        }
        /// <summary>
        /// String messages are accepted and ignored.
        /// </summary>
        public void ChannelReceive(string transId, string message)
        {
        }
        /// <summary>
        /// Returning true marks a ChannelHandlerException as handled; any other exception type
        /// returns false.
        /// </summary>
        public bool ChannelException(Exception exception)
        {
            if (exception is ChannelHandlerException)
            {
                Logger.Info("Ignor channel handler exception now.");
                return true;
            }
            return false;
        }
        #endregion IMqClientChannelHandler

        #region IPublishChannel
        /// <summary>
        /// Publishers call this method. When the channel is down it throws instead of queueing,
        /// which leaves the retry or historian decision to the caller.
        /// </summary>
        public void Publish(string transId, string message)
        {
            if (!IsConnected())
            {
                throw new ChannelNotActiveException("Channel is not connect.");
            }
            m_Channel.Publish(transId, message);
        }
        public void Publish(string transId, byte[] message)
        {
            if (!IsConnected())
            {
                throw new ChannelNotActiveException("Channel is not connect.");
            }
            m_Channel.Publish(transId, message);
        }
        #endregion

        #region BaseCmsDatacenter
        /// <summary>
        /// Each typed overload routes to a publisher by a fixed Id; if no enabled publisher has
        /// that Id, the message is dropped without logging. WMS messages are serialized into a
        /// body.
        /// </summary>
        public override void Publish(WmsMsg message)
        {
            var publicher = GetPublisher("WMS");
            if (publicher == null)
            {
                return;
            }
            // Body.
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Serialize()));
        }

        public override void Publish(AccsMsg_Input_CMSH message)
        {
            var publicher = GetPublisher("CMSH");
            if (publicher == null)
            {
                return;
            }
            // The CMSH and CMSL overloads pass the message's DateTime along with the payload,
            // unlike the body-only overloads.
            publicher.BufferMessage(DcMsg.CreateFromPayload(message.Payload, message.DateTime));
        }
        public override void Publish(AccsMsg_Input_CMSL message)
        {
            var publicher = GetPublisher("CMSL");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromPayload(message.Payload, message.DateTime));
        }

        public override void Publish(ConsoleMsg_Input_ROC_DQCR message)
        {
            var publicher = GetPublisher("ROC_CTRL_DQCR");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Payload));
        }
        public override void Publish(ConsoleMsg_Output_ROC_DQST message)
        {
            var publicher = GetPublisher("ROC_CTRL_DQST");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Payload));
        }
        public override void Publish(ConsoleMsg_Input_ACOC_DACR message)
        {
            var publicher = GetPublisher("ACOC_CTRL_DACR");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Payload));
        }
        public override void Publish(ConsoleMsg_Output_ACOC_DAST message)
        {
            var publicher = GetPublisher("ACOC_CTRL_DAST");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Payload));
        }

        public override void Publish(CnrsMsg_Input_CNRSOS message)
        {
            var publicher = GetPublisher("CNRSOS");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Payload));
        }
        public override void Publish(CnrsMsg_Input_CNRSRR message)
        {
            var publicher = GetPublisher("CNRSRR");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Payload));
        }
        public override void Publish(CnrsMsg_Output_QCOS message)
        {
            var publicher = GetPublisher("CNRS_QCOS");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Payload));
        }

        public override void Publish(TdspMsg_Input message)
        {
            var publicher = GetPublisher("TDSPOS");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Payload));
        }
        public override void Publish(TdspMsg_Output message)
        {
            var publicher = GetPublisher("TDSP_QCOS");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(message.Payload));
        }

        /// <summary>
        /// Status bytes go to the CIU_STATUS publisher when one is enabled, and are dropped
        /// otherwise.
        /// </summary>
        public override void PublishStatus(byte[] status)
        {
            var publicher = GetPublisher("CIU_STATUS");
            if (publicher == null)
            {
                return;
            }
            publicher.BufferMessage(DcMsg.CreateFromBody(status));
        }
        #endregion BaseCmsDatacenter

        #region Private.
        /// <summary>
        /// Performs a linear, case-sensitive search over enabled CmsPublishers only. The first
        /// match wins if Ids repeat, and the result is null when none match.
        /// </summary>
        private Publisher GetPublisher(string id)
        {
            foreach(var publisher in m_Publishers)
            {
                if (string.Equals(publisher.Id, id, StringComparison.Ordinal))
                {
                    return publisher;
                }
            }   
            return null;
        }
        #endregion Private.

        /// <summary>
        /// Reads m_Channel directly, so Initialize must have run. Ordinary publishers' dump info
        /// comes first, then the periodic ones.
        /// </summary>
        public override object Dumpsys()
        {
            dynamic result = new ExpandoObject();

            // Channel connected status.
            result.ChannelConnected = m_Channel.IsConnected();

            // Publisher status.
            var publishers = new List<object>();
            foreach (CmsPublisher publisher in m_Publishers)
            {
                publishers.Add(publisher.GetDumpInfo());
            }
            foreach (CmsHisPublisher publisher in m_HisPublishers)
            {
                publishers.Add(publisher.GetDumpInfo());
            }
            result.Publishers = publishers;

            return result;
        }
    }

    /// <summary>
    /// Buffers DcMsg items in a fixed-size ring and sends at most one per WorkFunc call. When
    /// HistorianActive is set, payloads that overflow the ring or fail to send are gathered into a
    /// list that is written to Historian in the background.
    /// </summary>
    class CmsPublisher : Publisher
    {
        RingBuffer<DcMsg> m_Buffer;
        readonly List<byte[]> m_HistorianBuffer;
        DateTime m_HistorianTime;
        DateTime m_PublishMessageTime;

        /// <summary>
        /// Guards m_HistorianBuffer, which WorkFunc, the overflow handler, HistorianFlush and
        /// GetDetailInfo all touch.
        /// </summary>
        readonly object m_SyncRoot = new object();

        public CmsPublisher()
        {
            m_HistorianBuffer = new List<byte[]>();
            // m_HistorianTime is local time and is compared with DateTime.Now.
            // m_PublishMessageTime is compared with DateTime.UtcNow in WorkFunc.
            m_HistorianTime = DateTime.Now;
            m_PublishMessageTime = DateTime.UtcNow;
        }

        public override void Initialize()
        {
            // Must run before BufferMessage, WorkFunc or ClearBuffer; only GetBufferdCount
            // tolerates a null buffer.
            m_Buffer = new RingBuffer<DcMsg>(BufferSize);
            m_Buffer.BufferOverflow += OnBufferOverflow;
        }

        public override int GetBufferdCount()
        {
            if (m_Buffer == null)
            {
                return 0;
            }
            return m_Buffer.BufferCount;
        }

        /// <summary>
        /// Drains every queued message without sending any of them to the historian.
        /// </summary>
        public override void ClearBuffer(bool onlyCanDiscard)
        {
            while (m_Buffer.TryDequeue(out _)) ;
        }

        public override void BufferMessage(MsgBase message)
        {
            // Only DcMsg instances are accepted; any other MsgBase throws.
            if (!(message is DcMsg msg))
            {
                throw new InvalidOperationException("Not a dc messge.");
            }
            m_Buffer.Enqueue(msg);
        }
        /// <summary>
        /// On overflow the whole ring is emptied. With HistorianActive each payload moves to the
        /// historian list; otherwise the payloads are dropped. The list is handed off only once it
        /// exceeds HistorianBufferSize: with a size of 100, a count of 101 triggers a write.
        /// </summary>
        private void OnBufferOverflow(object arg1, EventArgs arg2)
        {
            Logger.Warn($"Publisher {Id} buffer overflow.");

            byte[][] historianMessages = null;
            lock (m_SyncRoot)
            {
                while (m_Buffer.TryDequeue(out DcMsg msg))
                {
                    if (HistorianActive)
                    {
                        m_HistorianBuffer.Add(msg.GetPayload());
                    }
                }
                if (m_HistorianBuffer.Count > HistorianBufferSize)
                {
                    // The list is snapshotted and cleared under the lock, so the write itself runs
                    // outside the lock.
                    historianMessages = m_HistorianBuffer.ToArray();
                    m_HistorianBuffer.Clear();
                }
            }
            if(historianMessages != null)
            {
                HistorianFlushAsync(historianMessages);
            }
        }
        /// <summary>
        /// The write runs on the thread pool and is not awaited, and a failure only logs how many
        /// messages were discarded. m_HistorianTime is reset at once, before the write finishes.
        /// </summary>
        private void HistorianFlushAsync(byte[][] buffer)
        {
            _ = Task.Run(() =>
            {
                try
                {
                    Historian.Instance.MessageWrite(Id, buffer);
                }
                catch (Exception exp)
                {
                    Logger.Warn($"Historian messages fail, {buffer.Length} messages is discard.", exp);
                }
            });
            m_HistorianTime = DateTime.Now;
        }
        protected override void HistorianFlush()
        {
            byte[][] historianMessages = null;
            lock (m_SyncRoot)
            {
                // An empty list returns early without starting a write.
                if(m_HistorianBuffer.Count == 0)
                {
                    return;
                }
                historianMessages = m_HistorianBuffer.ToArray();
                m_HistorianBuffer.Clear();
            }
            if (historianMessages != null)
            {
                HistorianFlushAsync(historianMessages);
            }
        }
        /// <summary>
        /// The historian timer takes precedence: when HistorianInterval is positive and has
        /// elapsed, this call only flushes and returns, so no message is sent on that call.
        /// </summary>
        protected override void WorkFunc()
        {
            if (HistorianInterval > 0)
            {
                if ((DateTime.Now - m_HistorianTime).TotalMilliseconds > HistorianInterval)
                {
                    HistorianFlush();

                    m_HistorianTime = DateTime.Now;

                    return;
                }
            }
            if (m_Buffer.TryDequeue(out DcMsg message))
            {
                // A dequeued message is dropped, not requeued, when fewer than SamplingFrequency
                // ms have passed since the last sent message's timestamp. With 500, a gap of 300
                // ms drops the message, while a gap of 600 ms sends it.
                if (SamplingFrequency > 0)
                {
                    if ((DateTime.UtcNow - m_PublishMessageTime).TotalMilliseconds < SamplingFrequency)
                    {
                        Logger.Debug($"Ignor by sampling frequency.");
                        return;
                    }
                }
                // The timestamp is recorded before publishing, so a failed send still counts
                // toward sampling.
                m_PublishMessageTime = message.DateTime;

                var payloadBytes = message.GetPayload();

                try
                {
                    PublisherChannel.Publish(TransId, payloadBytes);
                }
                catch (Exception exp)
                {
                    // Failed payloads join the historian list under the lock, but are written only
                    // by the next timed or overflow flush.
                    if (HistorianActive)
                    {
                        lock(m_SyncRoot)
                        {
                            m_HistorianBuffer.Add(payloadBytes);
                        }
                        Logger.Warn($"Publish message {message.GetTransId()} fail. Message add to historian.", exp);
                    }
                    else
                    {
                        Logger.Warn($"Publish message {message.GetTransId()} fail. Message is discard.", exp);
                    }
                }
            }
        }

        private int GetHistorianBufferCount()
        {
            lock (m_SyncRoot)
            {
                return m_HistorianBuffer.Count;
            }
        }
        /// <summary>
        /// The dump detail reports the historian list size, read under the lock.
        /// </summary>
        protected override string GetDetailInfo()
        {
            return string.Format("HistorianBuffer:{0}", GetHistorianBufferCount());
        }
    }
}
