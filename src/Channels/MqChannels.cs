using System;
using System.Buffers;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Logging;
using MQTTnet;
using MQTTnet.Protocol;

namespace DRAVEVIA.CIU.Channels
{
    /// <summary>
    /// A link to a message broker. The topic of a message is its trans id.
    /// </summary>
    public interface IMqChannel
    {
        void Initialize();
        Task ConnectAsync();
        Task DisconnectAsync();
        void FrameMove();
        bool IsConnected();
        void Publish(string transId, string message);
        void Publish(string transId, byte[] message);
    }

    /// <summary>
    /// What a broker link reports to its owner.
    /// </summary>
    public interface IMqClientChannelHandler
    {
        void ChannelActive();
        void ChannelInactive();
        void ChannelReceive(string transId, byte[] message);
        void ChannelReceive(string transId, string message);

        /// <summary>
        /// Gets what the other members threw; returns false when the exception is left unhandled
        /// (the channel then logs it).
        /// </summary>
        bool ChannelException(Exception exception);
    }

    /// <summary>
    /// An MQTT client (MQTTnet). ConnectAsync tries once and logs a failure; after that FrameMove
    /// tries again every ReconnectInterval ms while disconnected, until DisconnectAsync. Messages on
    /// the subscribed topics reach the handler with the topic as trans id: as bytes when
    /// SubscribeBinaryMessage is set, as UTF-8 text when SubscribeStringMessage is set.
    /// </summary>
    public class MqttClientChannel : IMqChannel
    {
        private IMqttClient m_Client;
        private MqttClientOptions m_Options;
        private volatile bool m_Running;
        private int m_Connecting;
        private DateTime m_ConnectTime;

        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Empty for an id the library makes up.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// MQTT quality of service (0, 1 or 2) of published messages.
        /// </summary>
        public int PublishQosLevels { get; set; }

        /// <summary>
        /// MQTT quality of service (0, 1 or 2) of the subscriptions.
        /// </summary>
        public int SubscribeQosLevels { get; set; }

        /// <summary>
        /// Trans ids to subscribe to.
        /// </summary>
        public string[] SubscribeTopics { get; set; }

        /// <summary>
        /// Milliseconds between connect attempts.
        /// </summary>
        public int ReconnectInterval { get; set; } = 5000;

        /// <summary>
        /// Put before a trans id to make its topic, and taken off a received topic.
        /// </summary>
        public string TopicPrefix { get; set; } = string.Empty;

        public bool SubscribeStringMessage { get; set; }
        public bool SubscribeBinaryMessage { get; set; } = true;

        public IMqClientChannelHandler ChannelHandler { get; set; }
        public Xlogger Logger { get; set; }

        public virtual void Initialize()
        {
            var builder = new MqttClientOptionsBuilder().WithTcpServer(Host, Port);
            if (!string.IsNullOrEmpty(ClientId))
            {
                builder.WithClientId(ClientId);
            }
            if (!string.IsNullOrEmpty(UserName))
            {
                builder.WithCredentials(UserName, Password);
            }
            m_Options = builder.Build();
            m_Client = new MqttClientFactory().CreateMqttClient();
            m_Client.ApplicationMessageReceivedAsync += OnMessageReceived;
            m_Client.DisconnectedAsync += OnDisconnected;
        }

        public async Task ConnectAsync()
        {
            m_Running = true;
            await TryConnectAsync();
        }

        public async Task DisconnectAsync()
        {
            m_Running = false;
            if (IsConnected())
            {
                await m_Client.DisconnectAsync();
            }
        }

        public void FrameMove()
        {
            if (m_Running && !IsConnected() && (DateTime.Now - m_ConnectTime).TotalMilliseconds >= ReconnectInterval)
            {
                _ = TryConnectAsync();
            }
        }

        public bool IsConnected()
        {
            return m_Client != null && m_Client.IsConnected;
        }

        public void Publish(string transId, string message)
        {
            Publish(transId, Encoding.UTF8.GetBytes(message));
        }

        /// <summary>
        /// Returns once the broker has the message as the qos level asks; throws
        /// ChannelNotActiveException while disconnected.
        /// </summary>
        public void Publish(string transId, byte[] message)
        {
            if (!IsConnected())
            {
                throw new ChannelNotActiveException($"Mqtt client {Host}:{Port} is not connected.");
            }
            var msg = new MqttApplicationMessageBuilder()
                .WithTopic(TopicPrefix + transId)
                .WithPayload(message)
                .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)PublishQosLevels)
                .Build();
            m_Client.PublishAsync(msg).GetAwaiter().GetResult();
        }

        /// <summary>
        /// One connect attempt at a time: connects, subscribes and tells the handler.
        /// </summary>
        private async Task TryConnectAsync()
        {
            if (Interlocked.Exchange(ref m_Connecting, 1) == 1)
            {
                return;
            }
            m_ConnectTime = DateTime.Now;
            try
            {
                await m_Client.ConnectAsync(m_Options, CancellationToken.None);
                if (SubscribeTopics != null && SubscribeTopics.Length > 0)
                {
                    var subscribe = new MqttClientSubscribeOptionsBuilder();
                    foreach (var topic in SubscribeTopics)
                    {
                        subscribe.WithTopicFilter(TopicPrefix + topic, (MqttQualityOfServiceLevel)SubscribeQosLevels);
                    }
                    await m_Client.SubscribeAsync(subscribe.Build());
                }
                Logger.Info($"Mqtt client connected to {Host}:{Port}.");
                CallHandler(() => ChannelHandler.ChannelActive());
                if (!m_Running)
                {
                    await m_Client.DisconnectAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"Mqtt client connect to {Host}:{Port} fail: {ex.GetBaseException().Message}");
            }
            finally
            {
                m_Connecting = 0;
            }
        }

        private Task OnDisconnected(MqttClientDisconnectedEventArgs e)
        {
            if (e.ClientWasConnected)
            {
                Logger.Warn($"Mqtt client disconnected from {Host}:{Port}.");
                CallHandler(() => ChannelHandler.ChannelInactive());
            }
            return Task.CompletedTask;
        }

        private Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            var transId = e.ApplicationMessage.Topic;
            if (transId.StartsWith(TopicPrefix, StringComparison.Ordinal))
            {
                transId = transId.Substring(TopicPrefix.Length);
            }
            var payload = e.ApplicationMessage.Payload.ToArray();
            CallHandler(() =>
            {
                if (SubscribeBinaryMessage)
                {
                    ChannelHandler.ChannelReceive(transId, payload);
                }
                if (SubscribeStringMessage)
                {
                    ChannelHandler.ChannelReceive(transId, Encoding.UTF8.GetString(payload));
                }
            });
            return Task.CompletedTask;
        }

        private void CallHandler(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (!ChannelHandler.ChannelException(ex))
                {
                    Logger.Error("Mqtt channel handler fail.", ex);
                }
            }
        }
    }

    /// <summary>
    /// The bus client: an MQTT client whose broker, client id, credentials, topic prefix and
    /// subscribed trans ids come from the XML file named by ConfigFile, read by Initialize:
    /// <code>
    /// &lt;EsbClient&gt;
    ///   &lt;Host&gt;127.0.0.1&lt;/Host&gt; &lt;Port&gt;1883&lt;/Port&gt; &lt;ClientId&gt;...&lt;/ClientId&gt;
    ///   &lt;UserName/&gt; &lt;Password/&gt; &lt;TopicPrefix&gt;ESB/WMS_PT/&lt;/TopicPrefix&gt;
    ///   &lt;SubscribeTopics&gt;&lt;Topic&gt;WSJO&lt;/Topic&gt;...&lt;/SubscribeTopics&gt;
    /// &lt;/EsbClient&gt;
    /// </code>
    /// Trans id T is published on topic TopicPrefix + T; the subscriptions are TopicPrefix + each Topic.
    /// </summary>
    public class MqEsbClientChannel : MqttClientChannel
    {
        public string ConfigFile { get; set; }

        public override void Initialize()
        {
            var root = XDocument.Load(ConfigFile).Root;
            string Text(string name) => ((string)root.Element(name) ?? string.Empty).Trim();
            Host = Text("Host");
            Port = int.Parse(Text("Port"));
            ClientId = Text("ClientId");
            UserName = Text("UserName");
            Password = Text("Password");
            TopicPrefix = Text("TopicPrefix");
            SubscribeTopics = root.Element("SubscribeTopics")?.Elements("Topic").Select(e => e.Value.Trim()).ToArray();
            base.Initialize();
        }
    }
}
