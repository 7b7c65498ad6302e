// Stand-in for the other end of every TCP link of the CIU: listening, it plays the crane PLC
// (ACCS server), the CNRS server, the WMS server over TCP or a neighbour crane's anticollision
// server; connecting, it plays a VMS, TDSP or console (ROC/ACOC) client or a neighbour crane's
// anticollision client. It frames messages with the project's own message classes and codecs.
// Usage: dotnet run --project stubs/Peer -- listen PORT PROTOCOL
//        dotnet run --project stubs/Peer -- connect HOST PORT PROTOCOL
// PROTOCOL: accs, cnrs, console, vms, tdsp, anti, wms. Standard input: `send CLASS Field=Value ...`
// builds the message class by name and sends it to every connection; for wms a line starting
// with '{' is sent as JSON. `quit` or end of input ends. Each message received is printed as its
// class name and public fields on one line. No canned answers.
using System.Globalization;
using System.Reflection;
using DotNetty.Transport.Channels;
using DRAVEVIA.CIU.Channels;
using DRAVEVIA.CIU.Message;

var listen = args.Length == 3 && args[0] == "listen";
if (!listen && !(args.Length == 4 && args[0] == "connect"))
{
    Console.Error.WriteLine("Usage: listen PORT PROTOCOL | connect HOST PORT PROTOCOL");
    return 1;
}
var protocol = args[^1];
var (codec, size) = protocol switch
{
    "accs" => (TcpCodec.Accs, 0),
    "cnrs" => (TcpCodec.Cnrs, 0),
    "console" => (TcpCodec.Console, 0),
    "vms" => (TcpCodec.Vms, VmsMsg.Length),
    "tdsp" => (TcpCodec.Tdsp, TdspMsg.Length),
    "anti" => (TcpCodec.Anticollision, AnticollisionMsg.Length),
    "wms" => (TcpCodec.Wms, 0),
    _ => (null, 0)
};
if (codec == null)
{
    Console.Error.WriteLine($"Unknown protocol {protocol}.");
    return 1;
}
var peer = new Peer();
TcpServerChannel server = null;
TcpClientChannel client = null;
if (listen)
{
    server = new TcpServerChannel { Port = int.Parse(args[1]), RelistenInterval = 1000, Codec = codec, BufferSize = size, ChannelHandler = peer };
    server.Initialize();
    await server.StartAsync();
}
else
{
    client = new TcpClientChannel { Host = args[1], Port = int.Parse(args[2]), ReconnectInterval = 1000, Codec = codec, BufferSize = size, ChannelHandler = peer };
    client.Initialize();
    await client.StartAsync();
}
using var timer = new Timer(state =>
{
    server?.FrameMove();
    client?.FrameMove();
}, null, 200, 200);

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try
    {
        line = line.Trim();
        if (line.StartsWith('{'))
        {
            peer.Send(WmsMsg.TryDeserialize(line) ?? throw new FormatException("Not a wms message."));
        }
        else if (line.StartsWith("send "))
        {
            peer.Send(Peer.Build(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        }
        else if (line.Length > 0)
        {
            Console.WriteLine("Commands: send CLASS Field=Value ..., a JSON line (wms), quit.");
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine($"error {ex.GetBaseException().Message}");
    }
}
if (server != null)
{
    await server.StopAsync();
}
if (client != null)
{
    await client.StopAsync();
}
return 0;

/// <summary>
/// Keeps the open connections, prints what they carry and sends typed messages to all of them.
/// </summary>
class Peer : ITcpClientChannelHandler, ITcpServerChannelHandler
{
    private readonly List<IChannel> m_Channels = new List<IChannel>();

    public void ServerStart() => Console.WriteLine("listening");

    public void ServerStop() => Console.WriteLine("stopped");

    public void ChannelActive(IChannelHandlerContext context)
    {
        lock (m_Channels)
        {
            m_Channels.Add(context.Channel);
        }
        Console.WriteLine($"connected {context.Channel.Id.AsShortText()} {context.Channel.RemoteAddress}");
    }

    public void ChannelInactive(IChannelHandlerContext context)
    {
        lock (m_Channels)
        {
            m_Channels.Remove(context.Channel);
        }
        Console.WriteLine($"disconnected {context.Channel.Id.AsShortText()}");
    }

    public void ChannelReceive(IChannelHandlerContext context, object message)
    {
        Console.WriteLine(message is WmsMsg wms ? "WmsMsg " + wms.Serialize() : Format(message));
    }

    public bool ChannelException(IChannelHandlerContext context, Exception exception)
    {
        Console.WriteLine($"error {exception.GetBaseException().Message}");
        return true;
    }

    public void Send(MsgBase message)
    {
        List<IChannel> channels;
        lock (m_Channels)
        {
            channels = m_Channels.ToList();
        }
        if (channels.Count == 0)
        {
            Console.WriteLine("error not connected");
        }
        foreach (var channel in channels)
        {
            channel.WriteAndFlushAsync(message).Wait();
            Console.WriteLine($"sent {message.GetType().Name} to {channel.Id.AsShortText()}");
        }
    }

    /// <summary>
    /// Builds the message named by words[1] from the Ciu assembly and sets the Field=Value pairs
    /// that follow (byte[] as hex, enums by name, the rest by Convert).
    /// </summary>
    public static MsgBase Build(string[] words)
    {
        var type = typeof(MsgBase).Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(MsgBase).IsAssignableFrom(t) &&
            string.Equals(t.Name, words[1], StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException($"Unknown message class {words[1]}.");
        var message = (MsgBase)Activator.CreateInstance(type);
        foreach (var pair in words.Skip(2))
        {
            var parts = pair.Split('=', 2);
            var member = type.GetMember(parts[0], MemberTypes.Field | MemberTypes.Property,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).FirstOrDefault()
                ?? throw new ArgumentException($"{type.Name} has no field {parts[0]}.");
            if (member is FieldInfo field)
            {
                field.SetValue(message, Convert(parts.Length > 1 ? parts[1] : "", field.FieldType));
            }
            else
            {
                var property = (PropertyInfo)member;
                property.SetValue(message, Convert(parts.Length > 1 ? parts[1] : "", property.PropertyType));
            }
        }
        return message;
    }

    private static object Convert(string text, Type type)
    {
        if (type == typeof(byte[]))
        {
            return System.Convert.FromHexString(text);
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        // A struct of one public field (such as TcdsSensor) takes the value of that field.
        var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
        if (type.IsValueType && !type.IsPrimitive && fields.Length == 1)
        {
            var value = Activator.CreateInstance(type);
            fields[0].SetValue(value, Convert(text, fields[0].FieldType));
            return value;
        }
        if (type == typeof(DateTime))
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
        return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The class name and its public fields and properties (Payload and FrameLength left out).
    /// </summary>
    private static string Format(object message)
    {
        var values = message.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => m is FieldInfo || m is PropertyInfo p && p.GetIndexParameters().Length == 0 && m.Name != "Payload" && m.Name != "FrameLength")
            .Select(m => m.Name + "=" + Text(m is FieldInfo f ? f.GetValue(message) : ((PropertyInfo)m).GetValue(message)));
        return message.GetType().Name + " " + string.Join(" ", values);
    }

    private static string Text(object value)
    {
        return value switch
        {
            null => "null",
            byte[] bytes => System.Convert.ToHexString(bytes),
            MsgBase inner => "{" + Format(inner) + "}",
            System.Collections.IEnumerable items and not string => "[" + string.Join(",", items.Cast<object>().Select(Text)) + "]",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
    }
}
