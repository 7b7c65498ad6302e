/*
 * Declares the abstract link kinds that BaseContext holds in its properties. Every kind shares a
 * name, a back-reference to its context, four status flags and the lifecycle of Initialize,
 * StartAsync, StopAsync, FrameMove and Dumpsys. Each kind then adds the accessors its data goes
 * through, typed with messages from the Message namespace. The base holds the flags only as
 * auto-properties and never sets them itself.
 */
using System.Threading.Tasks;
using DRAVEVIA.CIU.Message;

namespace DRAVEVIA.CIU.Base
{
    /// <summary>
    /// One link of a context: a client, a server or a data centre, stepped by the context's thread.
    /// </summary>
    public abstract class BaseLink
    {
        public string Name { get; set; }

        /// <summary>
        /// An auto-property, so it stays null until a caller assigns it.
        /// </summary>
        public BaseContext OwnerContext { get; set; }

        /// <summary>
        /// A client link is connected to its peer.
        /// </summary>
        public bool Connected { get; set; }

        /// <summary>
        /// Valid messages are flowing on the connection.
        /// </summary>
        public bool Interacting { get; set; }

        /// <summary>
        /// A server link is listening.
        /// </summary>
        public bool ServerStarted { get; set; }

        /// <summary>
        /// A server link has its client.
        /// </summary>
        public bool ClientConnected { get; set; }

        public abstract void Initialize();
        public abstract Task StartAsync();
        public abstract Task StopAsync();
        /// <summary>
        /// When called from ContextWorkFun, its time adds to each 20 ms cycle of the monitoring
        /// thread, and an exception it throws resets ThreadHeartBeat to 0.
        /// </summary>
        public abstract void FrameMove();
        /// <summary>
        /// Returns object, where BaseContext.Dumpsys returns string.
        /// </summary>
        public abstract object Dumpsys();
    }

    public abstract class BaseAccsClient : BaseLink
    {
        /// <summary>
        /// The PLC asks for the low-speed data centre (LCMS) to be fed.
        /// </summary>
        public bool EnableLcms { get; set; }

        public abstract AccsMsg GetCraneStatus();
        public abstract void SetCnrsStatus(CnrsMsg_Input_CNRSOS status);
        public abstract void SetTask(string trans_id, AccsMsg task);
    }

    public abstract class BaseAnticollisionClient : BaseLink
    {
        public abstract AnticollisionMsg GetAnticollisionData();
    }

    public abstract class BaseAnticollisionServer : BaseLink
    {
        public abstract AnticollisionMsg GetAnticollisionData();
    }

    public abstract class BaseVmsServer : BaseLink
    {
    }

    public abstract class BaseTdspServer : BaseLink
    {
        public abstract TdspMsg GetTdspData();
    }

    public abstract class BaseConsoleServer : BaseLink
    {
        /// <summary>
        /// Despite the Async suffix, these two return void, so a caller cannot await them as it can
        /// StartAsync and StopAsync.
        /// </summary>
        public abstract void StartListeningAsync();
        public abstract void StopListeningAsync();
        public abstract string GetConsoleId();
        public abstract byte GetConsolePortState();
        public abstract ConsoleMsg GetConsoleControlData(bool reset);
    }

    public abstract class BaseAudioClient : BaseLink
    {
        public abstract byte GetState_Amplifier1();
        public abstract byte GetState_Amplifier2();
        public abstract void GroupAsync_Amplifier1(byte command);
        public abstract void GroupAsync_Amplifier2(byte command);
    }

    public abstract class BaseWmsClient : BaseLink
    {
        /// <summary>
        /// A method separate from the inherited Connected property; nothing in the base ties the
        /// two together.
        /// </summary>
        public abstract bool IsConnected();
        /// <summary>
        /// Takes the specific AccsMsg_Input_QCMS, whereas BaseAccsClient.GetCraneStatus returns the
        /// general AccsMsg.
        /// </summary>
        public abstract void SetCraneStatus(AccsMsg_Input_QCMS status);
        public abstract void SetCnrsStatus(CnrsMsg_Input_CNRSOS status);
        public abstract void SetCnrsResult(CnrsMsg_Input_CNRSRR result);
        public abstract void ForceSendStartupMessage();
    }

    public abstract class BaseCnrsClient : BaseLink
    {
    }

    /// <summary>
    /// The overload is chosen from the argument's static type, so a message typed only as MsgBase
    /// matches none of the Publish overloads.
    /// </summary>
    public abstract class BaseCmsDatacenter : BaseLink
    {
        public abstract bool IsConnected();
        public abstract void Publish(WmsMsg message);
        public abstract void Publish(AccsMsg_Input_CMSH message);
        public abstract void Publish(AccsMsg_Input_CMSL message);
        public abstract void Publish(ConsoleMsg_Input_ROC_DQCR message);
        public abstract void Publish(ConsoleMsg_Output_ROC_DQST message);
        public abstract void Publish(ConsoleMsg_Input_ACOC_DACR message);
        public abstract void Publish(ConsoleMsg_Output_ACOC_DAST message);
        public abstract void Publish(CnrsMsg_Input_CNRSOS message);
        public abstract void Publish(CnrsMsg_Input_CNRSRR message);
        public abstract void Publish(CnrsMsg_Output_QCOS message);
        public abstract void Publish(TdspMsg_Input message);
        public abstract void Publish(TdspMsg_Output message);
        /// <summary>
        /// Takes raw bytes instead of a message type, unlike the Publish overloads above.
        /// </summary>
        public abstract void PublishStatus(byte[] status);
    }
}
