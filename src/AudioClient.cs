/*
 * Drives two amplifiers through separate AudioController instances. Both controllers share the
 * same four station bridges, interval and logger, but each gets its own amplifier bridge. Config
 * and Logger must be assigned before Initialize, and Initialize must run before any grouping call,
 * because the controllers read these properties only when a group is attempted. Start, stop and
 * per-frame calls do nothing; all work happens in grouping requests and state reads.
 */
using System.Dynamic;
using System.Threading.Tasks;
using DRAVEVIA.CIU.Base;
using DRAVEVIA.CIU.Configuration;
using DRAVEVIA.CIU.Logging;

namespace DRAVEVIA.CIU.Contexts
{
    internal class AudioClient : BaseAudioClient
    {
        private readonly AudioController m_Controller1;
        private readonly AudioController m_Controller2;

        public AudioClient()
        {
            // The names C1 and C2 prefix every log line from each controller, which is how the two
            // amplifiers are told apart in the logs.
            m_Controller1 = new AudioController() { Name = "C1" };
            m_Controller2 = new AudioController() { Name = "C2" };
        }

        public AudioClientConfig Config { get; set; }
        public Xlogger Logger { get; set; }

        public override void Initialize()
        {
            m_Controller1.Bridge_Amplifier = Config.Birdge_Amplifier1;
            m_Controller1.Bridge_ACOC = Config.Birdge_ACOC;
            m_Controller1.Bridge_ROC = Config.Birdge_ROC;
            m_Controller1.Bridge_CABIN = Config.Birdge_CABIN;
            m_Controller1.Bridge_LROS = Config.Birdge_LROS;
            m_Controller1.SetInterval = Config.SetInterval;
            m_Controller1.Logger = Logger;

            m_Controller2.Bridge_Amplifier = Config.Birdge_Amplifier2;
            m_Controller2.Bridge_ACOC = Config.Birdge_ACOC;
            m_Controller2.Bridge_ROC = Config.Birdge_ROC;
            m_Controller2.Bridge_CABIN = Config.Birdge_CABIN;
            m_Controller2.Bridge_LROS = Config.Birdge_LROS;
            m_Controller2.SetInterval = Config.SetInterval;
            m_Controller2.Logger = Logger;
        }

        public override Task StartAsync()
        {
            return Task.CompletedTask;
        }

        public override Task StopAsync()
        {
            return Task.CompletedTask;
        }

        public override void FrameMove()
        {
        }

        /// <summary>
        /// Returns the byte cached by the last grouping attempt rather than querying the stations
        /// again; it stays 0 until a group call has run.
        /// </summary>
        public override byte GetState_Amplifier1()
        {
            return m_Controller1.Status;
        }

        public override byte GetState_Amplifier2()
        {
            return m_Controller2.Status;
        }

        /// <summary>
        /// Returns at once because the controller method is async void, so the outcome shows only
        /// in the logs and in a later state read.
        /// </summary>
        public override void GroupAsync_Amplifier1(byte command)
        {
            m_Controller1.GroupAsync(command);
        }

        public override void GroupAsync_Amplifier2(byte command)
        {
            m_Controller2.GroupAsync(command);
        }

        public override object Dumpsys()
        {
            dynamic res = new ExpandoObject();
            res.Controller1 = m_Controller1.Dumpsys();
            res.Controller2 = m_Controller2.Dumpsys();
            return res;
        }
    }
}
