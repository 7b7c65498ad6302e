// Stand-in for the audio bridge devices of the console link (the amplifiers and the ACOC, ROC,
// CABIN and LROS stations). Each port given on the command line is one bridge on 127.0.0.1 that
// answers /vapix/audiorelay with action=axar:GetAudioPeers, axar:SetAudioPeerConfiguration and
// axar:RemoveAudioPeer, keeping its peer list in memory. Requests need the basic credentials of
// the shipped settings (root/pass); wrong or missing ones get 401.
// A peer counts as "Online" when its address is one of the bridges this program serves.
// Usage: dotnet run --project stubs/AudioBridge -- PORT [PORT ...]
// Tests may run the same bridges in-process: new AudioBridges(ports) ... Dispose().
using System.Net;
using System.Text;

var ports = new List<int>();
foreach (var arg in args)
{
    if (!int.TryParse(arg, out var port))
    {
        Console.Error.WriteLine($"Bad argument {arg}. Usage: PORT [PORT ...]");
        return 1;
    }
    ports.Add(port);
}
if (ports.Count == 0)
{
    Console.Error.WriteLine("Usage: PORT [PORT ...]");
    return 1;
}

using var bridges = new AudioBridges(ports, Console.WriteLine);
Console.WriteLine($"Audio bridges on {string.Join(", ", ports.Select(p => $"127.0.0.1:{p}"))}, credentials root/pass.");
await Task.Delay(Timeout.Infinite);
return 0;

/// <summary>
/// The bridges on the given ports of 127.0.0.1, served until disposed; log gets one line a request.
/// </summary>
public sealed class AudioBridges : IDisposable
{
    private readonly HttpListener m_Listener = new HttpListener();
    private readonly HashSet<string> m_Hosts;
    private readonly Dictionary<int, List<Peer>> m_Peers;
    private readonly string m_Expected;
    private readonly Action<string> m_Log;
    private int m_NextId = 1;

    public AudioBridges(IEnumerable<int> ports, Action<string> log = null)
    {
        m_Expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:pass"));
        m_Hosts = ports.Select(p => $"127.0.0.1:{p}").ToHashSet();
        m_Peers = ports.ToDictionary(p => p, p => new List<Peer>());
        m_Log = log ?? (_ => { });
        foreach (var port in m_Peers.Keys)
        {
            m_Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }
        m_Listener.Start();
        _ = ServeAsync();
    }

    public void Dispose()
    {
        m_Listener.Close();
    }

    private async Task ServeAsync()
    {
        while (m_Listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await m_Listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            var request = context.Request;
            var port = request.LocalEndPoint.Port;
            var action = request.QueryString["action"];
            int status;
            string body;
            lock (m_Peers)
            {
                (status, body) = Handle(request, m_Peers[port], action);
            }
            m_Log($"{port} {action} {status}");
            if (status == 401)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"AudioBridge\"");
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    private (int, string) Handle(HttpListenerRequest request, List<Peer> list, string action)
    {
        var query = request.QueryString;
        if (request.Headers["Authorization"] != m_Expected)
        {
            return (401, "Unauthorized\n");
        }
        if (request.Url.AbsolutePath != "/vapix/audiorelay")
        {
            return (404, "Not found\n");
        }
        switch (action)
        {
            case "axar:GetAudioPeers":
                var text = new StringBuilder();
                for (var n = 0; n < list.Count; n++)
                {
                    var peer = list[n];
                    text.Append($"Peer_{n + 1}_Configuration_Id=\"{peer.Id}\"\n");
                    text.Append($"Peer_{n + 1}_Configuration_Name=\"{peer.Name}\"\n");
                    text.Append($"Peer_{n + 1}_Configuration_Address_IPAddress=\"{peer.Address}\"\n");
                    text.Append($"Peer_{n + 1}_Configuration_Leader=false\n");
                    text.Append($"Peer_{n + 1}_ConnectionStatus=\"{(m_Hosts.Contains(peer.Address) ? "Online" : "Offline")}\"\n");
                }
                return (200, text.ToString());
            case "axar:SetAudioPeerConfiguration":
                var address = query["Configuration_Address_IPAddress"];
                if (string.IsNullOrEmpty(address))
                {
                    return (400, "Error: no Configuration_Address_IPAddress\n");
                }
                list.RemoveAll(p => p.Address == address);
                var added = new Peer($"P{m_NextId++}", query["Configuration_Name"], address);
                list.Add(added);
                return (200, $"Configuration_Id=\"{added.Id}\"\n");
            case "axar:RemoveAudioPeer":
                var id = query["AudioPeerId"];
                return list.RemoveAll(p => p.Id == id) > 0 ? (200, "OK\n") : (400, $"Error: no peer {id}\n");
            default:
                return (400, $"Error: unknown action {action}\n");
        }
    }

    private record Peer(string Id, string Name, string Address);
}
