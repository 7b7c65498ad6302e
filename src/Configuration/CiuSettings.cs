/*
 * Holds appsettings.config as a tree of plain settings classes that XmlSerializer fills from the
 * root element Settings. Each public property matches a child element of the same name.
 * XmlSerializer builds every object with its parameterless constructor, so an initializer value,
 * such as Monitor.Interval at 1000, stays when its element is absent. Load is the only code that
 * reads the file. The one method with logic is GetSubscriberTopics, which splits the topic string.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using DRAVEVIA.CIU.Common;

namespace DRAVEVIA.CIU.Configuration
{
    /// <summary>
    /// The whole of appsettings.config. A context reads the sections of its own links; a section
    /// left out of the file stays null.
    /// </summary>
    [XmlRoot("Settings")]
    public class CiuSettings
    {
        /// <summary>
        /// These crane identity fields are read from the child elements CraneClass, CraneIndex,
        /// CraneId, CraneName and CraneAlias.
        /// </summary>
        public string CraneClass { get; set; }
        public int CraneIndex { get; set; }
        public string CraneId { get; set; }
        public string CraneName { get; set; }
        public string CraneAlias { get; set; }
        public bool EnableInternalLogger { get; set; }
        public bool EnableWstChannel { get; set; }

        public MonitorConfig Monitor { get; set; }
        public CacheConfig Cache { get; set; }
        public ForcingConfig Forcing { get; set; }
        /// <summary>
        /// Each entry is an element with Code and Message attributes, because of the XmlAttribute
        /// markers on LinkupError; GlobalSettings.GetLinkupError returns the first entry that
        /// matches a code.
        /// </summary>
        public List<LinkupError> LinkupErrors { get; set; }

        /// <summary>
        /// Several sections share one config type, but each is read from its own element name, such
        /// as AccsClient_CMSH or AccsClient_CMSL.
        /// </summary>
        public AccsClientConfig AccsClient_CMSH { get; set; }
        public AccsClientConfig AccsClient_CMSL { get; set; }
        public AccsClientConfig AccsClient_WSTUI { get; set; }
        public AccsClientConfig AccsClient_Console { get; set; }
        public AccsClientConfig AccsClient_QCMS { get; set; }
        public AnticollisionClientConfig AntiClient { get; set; }
        public AnticollisionServerConfig AntiServer { get; set; }
        public VmsServerConfig VmsServer_LORS { get; set; }
        public VmsServerConfig VmsServer_CABIN { get; set; }
        public TdspServerConfig TdspServer { get; set; }
        public ConsoleServerConfig ConsoleServer_RocControl { get; set; }
        public ConsoleServerConfig ConsoleServer_RocView { get; set; }
        public ConsoleServerConfig ConsoleServer_AcocControl { get; set; }
        public ConsoleServerConfig ConsoleServer_AcocView { get; set; }
        public AudioClientConfig AudioClient { get; set; }
        public WmsClientConfig WmsClient_PT { get; set; }
        public WmsClientConfig WmsClient_ST { get; set; }
        public WmsClientConfig WmsClient_LP { get; set; }
        public CnrsClientConfig CnrsClient { get; set; }
        public DcCmsConfig CmsDatacenter { get; set; }
        public DcCmsConfig LcmsDatacenter { get; set; }

        /// <summary>
        /// The file is opened read-only. A missing file raises FileNotFoundException, and XML that
        /// does not fit raises InvalidOperationException from Deserialize.
        /// </summary>
        public static CiuSettings Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (CiuSettings)new XmlSerializer(typeof(CiuSettings)).Deserialize(stream);
            }
        }
    }

    public class MonitorConfig
    {
        /// <summary>
        /// Milliseconds between two CIU status publications.
        /// </summary>
        public int Interval { get; set; } = 1000;
    }

    /// <summary>
    /// The CleanInterval doc gives milliseconds; the units of the day counts are fixed by whatever
    /// code reads them.
    /// </summary>
    public class CacheConfig
    {
        public int LogFileCacheDays { get; set; }
        public int HisFileCacheDays { get; set; }
        public int CnrsFileCacheDays { get; set; }
        public string CnrsDictionary { get; set; }
        /// <summary>
        /// Milliseconds between two file cleanings.
        /// </summary>
        public int CleanInterval { get; set; }
    }

    public class ForcingConfig
    {
        /// <summary>
        /// Each list is read as an element whose children are short elements, one per index.
        /// </summary>
        public List<short> Index_ACCS { get; set; }
        public List<short> Index_WST { get; set; }
        public short Index_Startup { get; set; }
    }

    public class LinkupError
    {
        [XmlAttribute]
        public int Code { get; set; }
        [XmlAttribute]
        public string Message { get; set; }
    }

    /// <summary>
    /// HexDumpInput and HexDumpOutput must hold a HexDumpType member name (None, Hex or String);
    /// any other text makes deserialization fail.
    /// </summary>
    public class TcpClientConfig
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public int ReaderIdleTime { get; set; }
        public int WriterIdleTime { get; set; }
        public int AllIdleTime { get; set; }
        public int ReconnectInterval { get; set; }
        public HexDumpType HexDumpInput { get; set; }
        public HexDumpType HexDumpOutput { get; set; }
    }

    /// <summary>
    /// This subclass adds no members; it only gives these sections their own type.
    /// </summary>
    public class AccsClientConfig : TcpClientConfig
    {
    }

    public class CnrsClientConfig : TcpClientConfig
    {
    }

    public class AnticollisionClientConfig : TcpClientConfig
    {
        public byte Index { get; set; }
        public byte AdjacentIndex { get; set; }
        public byte SoftwareVersion { get; set; }
        public int PeriodicInterval { get; set; }
    }

    /// <summary>
    /// The server-side counterpart of TcpClientConfig, with RelistenInterval where the client has
    /// ReconnectInterval.
    /// </summary>
    public class TcpServerConfig
    {
        public int Port { get; set; }
        public bool UseLibuv { get; set; }
        public int ReaderIdleTime { get; set; }
        public int WriterIdleTime { get; set; }
        public int AllIdleTime { get; set; }
        public int RelistenInterval { get; set; }
        public HexDumpType HexDumpInput { get; set; }
        public HexDumpType HexDumpOutput { get; set; }
    }

    public class AnticollisionServerConfig : TcpServerConfig
    {
        public byte Index { get; set; }
        public byte AdjacentIndex { get; set; }
        public byte SoftwareVersion { get; set; }
    }

    public class VmsServerConfig : TcpServerConfig
    {
        public int PeriodicInterval { get; set; }
    }

    public class TdspServerConfig : TcpServerConfig
    {
        public int PeriodicInterval { get; set; }
    }

    public class ConsoleServerConfig : TcpServerConfig
    {
        public int MaxMessageLength { get; set; }
        public int ControlDataTimeout { get; set; }
    }

    /// <summary>
    /// Enable defaults to true, so a publisher is enabled unless its element says false;
    /// HistorianBufferSize defaults to 2048 when absent.
    /// </summary>
    public class PublisherConfig
    {
        public bool Enable { get; set; } = true;
        public string Id { get; set; }
        public string TransId { get; set; }
        public int BufferSize { get; set; }
        public int SamplingFrequency { get; set; }
        public bool HistorianActive { get; set; }
        public int HistorianBufferSize { get; set; } = 2048;
        public int HistorianInterval { get; set; }
        /// <summary>
        /// Milliseconds between two replayed messages of a his publisher.
        /// </summary>
        public int PeriodicInterval { get; set; }
    }

    public class EsbClientConfig
    {
        public string ConfigFile { get; set; }
        public bool SubscribeStringMessage { get; set; }
        public bool SubscribeBinaryMessage { get; set; }
        public int ReconnectInterval { get; set; }
    }

    public class MqttClientConfig
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ClientID { get; set; }
        public int PublishQosLevels { get; set; }
        public int SubscribeQosLevels { get; set; }
        public int ReconnectInterval { get; set; }
        /// <summary>
        /// Topics to subscribe, separated by commas.
        /// </summary>
        public string SubscribeTopics { get; set; }

        public string[] GetSubscriberTopics()
        {
            // The string is split on both commas and semicolons, trimmed, with empty parts
            // dropped: "a, b;;c" gives a, b and c, and a null value gives an empty array.
            return (SubscribeTopics ?? string.Empty).Split(new[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        }
    }

    /// <summary>
    /// Both an EsbClient and an MqttClient section can be present next to the UsingEsbClient
    /// switch.
    /// </summary>
    public class DcCmsConfig
    {
        public bool UsingEsbClient { get; set; }
        public EsbClientConfig EsbClient { get; set; }
        public MqttClientConfig MqttClient { get; set; }
        public string ForceTransId { get; set; }
        public List<PublisherConfig> Publishers { get; set; }
        public List<PublisherConfig> HisPublishers { get; set; }
    }

    /// <summary>
    /// WmsClientConfig has the same UsingEsbClient and EsbClient pair as DcCmsConfig, with a
    /// TcpClient section in place of MqttClient, plus the WMS timing values.
    /// </summary>
    public class WmsClientConfig
    {
        public bool UsingEsbClient { get; set; }
        public EsbClientConfig EsbClient { get; set; }
        public TcpClientConfig TcpClient { get; set; }
        public PublisherConfig Publisher { get; set; }
        public int JobActiveTimeInterval { get; set; }
        public int HeartbeatInterval { get; set; }
        public int GantryMovementInterval { get; set; }
        public int TrolleyInterval { get; set; }
        public int HgtInterval { get; set; }
        public int IdlePeriod { get; set; }
        public int IdleInterval { get; set; }
        public int LpcrrTimeout { get; set; }
        public int LpcrrIgnorTimeout { get; set; }
        public string LpcrrDummyImageFolder { get; set; }
    }
}
