/*
 * Base class for a WMS client that owns one ESB channel and one WmsPublisher and wires them
 * together. Initialize copies the intervals from Config, then creates the channel (with this
 * object as its handler) and the publisher (with this object as its outgoing channel), so both
 * fields stay null until it has run. StartAsync starts the publisher before connecting, and
 * StopAsync stops it before disconnecting. Incoming text is deserialized, checked by the
 * subclass's ValidateReceiveMessage and passed to HandleReceiveMessage. Outgoing text goes from
 * the publisher back through Publish, and each message the publisher reports as published is
 * forwarded to the owner's CmsDatacenter.
 */
using System;
using System.Threading.Tasks;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Common;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;
using DRAVEVIA.CIU.Message;
using DotNetty.Codecs;

namespace DRAVEVIA.CIU.Contexts
{
    internal abstract class WmsClient : BaseWmsClient, IMqClientChannelHandler, IPublishChannel
    {
        /// <summary>
        /// Stays null until Initialize creates it; IsConnected tolerates null, but FrameMove,
        /// StopAsync and Dumpsys dereference it directly.
        /// </summary>
        private MqEsbClientChannel m_Channel;
        /// <summary>
        /// Buffers outgoing messages; because its PublisherChannel is this object, sending goes out
        /// through Publish below.
        /// </summary>
        protected WmsPublisher m_Publisher;

        /// <summary>
        /// Last crane status received; subclasses treat null as meaning no status has arrived yet.
        /// </summary>
        protected AccsMsg_Input_QCMS m_CraneStatus;

        public int JobActiveTimeInterval { get; set; }

        public int HeartbeatInterval { get; set; }

        public int GantryMovementInterval { get; set; }

        public int TrolleyInterval { get; set; }

        public int HgtInterval { get; set; }

        public int IdlePeriod { get; set; }

        public int IdleInterval { get; set; }

        public WmsClientConfig Config { get; set; }

        public Xlogger Logger { get; set; }

        public override bool IsConnected()
        {
            if (this.m_Channel == null)
            {
                return false;
            }

            return this.m_Channel.IsConnected();
        }

        public override void Initialize()
        {
            // Only these two intervals get a floor of 50; for example, a configured 10 becomes 50
            // and 200 stays 200, while the five intervals below are copied unchanged.
            this.JobActiveTimeInterval = Math.Max(50, this.Config.JobActiveTimeInterval);
            this.HeartbeatInterval = Math.Max(50, this.Config.HeartbeatInterval);

            this.GantryMovementInterval = this.Config.GantryMovementInterval;
            this.TrolleyInterval = this.Config.TrolleyInterval;
            this.HgtInterval = this.Config.HgtInterval;
            this.IdlePeriod = this.Config.IdlePeriod;
            this.IdleInterval = this.Config.IdleInterval;

            //init mq esb client
            var configFile = System.IO.Path.Combine(FileUtils.AppDirectory, this.Config.EsbClient.ConfigFile);
            // The file name is resolved against the application directory; if it is missing, this
            // throws before the channel or publisher exists.
            if (!System.IO.File.Exists(configFile))
            {
                throw new Exception("Esb config file " + this.Config.EsbClient.ConfigFile + " is no exist.");
            }
            this.m_Channel = new MqEsbClientChannel()
            {
                ConfigFile = configFile,
                SubscribeStringMessage = this.Config.EsbClient.SubscribeStringMessage,
                SubscribeBinaryMessage = this.Config.EsbClient.SubscribeBinaryMessage,
                ReconnectInterval = this.Config.EsbClient.ReconnectInterval,
                ChannelHandler = this,
                Logger = this.Logger,
            };
            this.m_Channel.Initialize();

            //init wms publisher
            this.m_Publisher = new WmsPublisher
            {
                Id = this.Config.Publisher.Id,
                BufferSize = this.Config.Publisher.BufferSize,
                TransId = this.Config.Publisher.TransId,
                SamplingFrequency = this.Config.Publisher.SamplingFrequency,

                HistorianActive = this.Config.Publisher.HistorianActive,
                HistorianBufferSize = this.Config.Publisher.HistorianBufferSize,
                HistorianInterval = this.Config.Publisher.HistorianInterval,

                PublisherChannel = this,
                Logger = this.Logger,
            };
            this.m_Publisher.Initialize();
            // After this, every message the publisher raises as published is also handed to the
            // datacenter.
            this.m_Publisher.WmsMsgPublished += this.OnWmsMsgPublished;
        }

        public override async Task StartAsync()
        {
            this.Logger.Info("Start publisher " + this.m_Publisher.Id + "...");
            this.m_Publisher.Start();

            this.Logger.Info("Start esb client...");
            await this.m_Channel.ConnectAsync();
        }

        public override async Task StopAsync()
        {
            this.Logger.Info("Stop publisher " + this.m_Publisher.Id + "...");
            this.m_Publisher.Stop();

            this.Logger.Info("Stop esb client...");
            await this.m_Channel.DisconnectAsync();
        }

        public override void FrameMove()
        {
            this.m_Channel.FrameMove();
        }

        public void ChannelActive()
        {
        }

        public void ChannelInactive()
        {
            // A lost connection clears the publisher's buffer through ClearBuffer(true).
            this.m_Publisher.ClearBuffer(true);
        }

        public void ChannelReceive(string transId, byte[] message)
        {
        }

        public void ChannelReceive(string transId, string message)
        {
            // TryDeserialize yields null for unparsable text; a QCIM reply with "P" is then
            // buffered and nothing else happens.
            var msg = WmsMsg.TryDeserialize(message);
            if (msg == null)
            {
                this.m_Publisher.BufferMessage(MsgUtils.CreateWmsMessage_QCIM("P", "Can not deserialize."));
                return;
            }

            // On a failed check the subclass decides what reply, if any, to buffer; the message is
            // not handled.
            if (!this.ValidateReceiveMessage(msg))
            {
                return;
            }

            try
            {
                this.HandleReceiveMessage(msg);
            }
            catch (MessageInvalidException)
            {
                // MessageInvalidException passes through unchanged, and any other failure is
                // wrapped with an invalid-message reply built from msg; the platform subclass's
                // ChannelException accepts both types.
                throw;
            }
            catch (Exception e)
            {
                throw new ChannelHandlerException(MsgUtils.CreateInvalidMessage(msg, e.Message), e);
            }
        }

        protected abstract bool ValidateReceiveMessage(WmsMsg receive);
        protected abstract void HandleReceiveMessage(WmsMsg message);

        protected bool SetParameter(WmsMsgBody_Input_WSUP message)
        {
            // Overwrites all seven intervals without the floor of 50 that Initialize applies, and
            // always reports success.
            this.JobActiveTimeInterval = message.Plc_job_active_time_interval;
            this.GantryMovementInterval = message.Plc_gantry_movement_interval;
            this.TrolleyInterval = message.Plc_trolley_interval;
            this.HgtInterval = message.Plc_hgt_interval;
            this.IdlePeriod = message.Plc_idle_period;
            this.IdleInterval = message.Plc_idle_interval;
            this.HeartbeatInterval = message.Plc_heartbeat_interval;
            return true;
        }

        protected bool SetParameter(WmsMsgBody_Input_WSUPP message)
        {
            // Only the heartbeat changes, with no floor; for example, 0 makes the platform
            // subclass's heartbeat check true on every connected status update.
            this.HeartbeatInterval = message.Plc_heartbeat_interval;
            return true;
        }

        public abstract bool ChannelException(Exception exception);

        public void Publish(string transId, string message)
        {
            // Throws while disconnected, and also before Initialize, when the channel is null.
            if (!this.IsConnected())
            {
                throw new ChannelNotActiveException("Channel is not connect.");
            }

            this.m_Channel.Publish(transId, message);
        }

        public void Publish(string transId, byte[] message)
        {
            if (!this.IsConnected())
            {
                throw new ChannelNotActiveException("Channel is not connect.");
            }

            this.m_Channel.Publish(transId, message);
        }

        private void OnWmsMsgPublished(WmsMsg arg1, EventArgs arg2)
        {
            this.OwnerContext.CmsDatacenter.Publish(arg1);
        }

        public override dynamic Dumpsys()
        {
            dynamic result = new System.Dynamic.ExpandoObject();

            // Reads the channel directly, so calling this before Initialize throws.
            result.ChannelConnected = this.m_Channel.IsConnected();

            result.Publishers = this.m_Publisher.GetDumpInfo();

            return result;
        }
    }
}
