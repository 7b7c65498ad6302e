namespace DRAVEVIA.CIU.Configuration
{
    /// <summary>
    /// The audio client: the two amplifier bridges, the bridges of the four stations an amplifier
    /// can be grouped with, the least time between two groupings, and the audio decoders the ROC and
    /// ACOC consoles are told about.
    /// </summary>
    public class AudioClientConfig
    {
        public AudioBridge Birdge_Amplifier1 { get; set; }
        public AudioBridge Birdge_Amplifier2 { get; set; }
        public AudioBridge Birdge_ACOC { get; set; }
        public AudioBridge Birdge_ROC { get; set; }
        public AudioBridge Birdge_CABIN { get; set; }
        public AudioBridge Birdge_LROS { get; set; }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int SetInterval { get; set; } = 3000;

        public AudioDecoder Decoder_ROC { get; set; }
        public AudioDecoder Decoder_ACOC { get; set; }
    }

    /// <summary>
    /// An audio bridge reached over HTTP. Host is "address:port" as it goes into the URL, and is
    /// also the address a leader lists the bridge under when it is its peer.
    /// </summary>
    public class AudioBridge
    {
        public string Name { get; set; }
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// An audio decoder a console connects to itself; passed on to the console in the status reply.
    /// </summary>
    public class AudioDecoder
    {
        public string IPAddress1 { get; set; } = "";
        public string IPAddress2 { get; set; } = "";
        public string IPAddress3 { get; set; } = "";
        public string IPAddress4 { get; set; } = "";
        public int Port { get; set; }
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
    }
}
