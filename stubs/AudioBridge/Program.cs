// Stand-in for the audio bridge devices of the console link (the amplifiers and the ACOC, ROC,
// CABIN and LROS stations). Each port given on the command line is one bridge on 127.0.0.1 that
// answers /vapix/audiorelay with action=axar:GetAudioPeers, axar:SetAudioPeerConfiguration and
// axar:RemoveAudioPeer, keeping its peer list in memory. Requests need basic credentials
// (root/pass unless --auth USER:PASSWORD is given); wrong or missing ones get 401.
// A peer counts as "Online" when its address is one of the bridges this program serves.
// Usage: dotnet run --project stubs/AudioBridge -- [--auth USER:PASSWORD] PORT [PORT ...]
using System.Net;
using System.Text;

var auth = "root:pass";
var ports = new List<int>();
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--auth" && i + 1 < args.Length)
    {
        auth = args[++i];
    }
    else if (int.TryParse(args[i], out var port))
    {
        ports.Add(port);
    }
    else
    {
        Console.Error.WriteLine($"Bad argument {args[i]}. Usage: [--auth USER:PASSWORD] PORT [PORT ...]");
        return 1;
    }
}
if (ports.Count == 0)
{
    Console.Error.WriteLine("Usage: [--auth USER:PASSWORD] PORT [PORT ...]");
    return 1;
}

var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(auth));
var hosts = ports.Select(p => $"127.0.0.1:{p}").ToHashSet();
var peers = ports.ToDictionary(p => p, p => new List<Peer>());
var nextId = 1;

var listener = new HttpListener();
foreach (var port in ports)
{
    listener.Prefixes.Add($"http://127.0.0.1:{port}/");
}
listener.Start();
Console.WriteLine($"Audio bridges on {string.Join(", ", hosts)}, credentials {auth}.");

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    var port = request.LocalEndPoint.Port;
    var query = request.QueryString;
    var action = query["action"];
    int status;
    string body;
    lock (peers)
    {
        (status, body) = Handle();
    }
    Console.WriteLine($"{port} {action} {status}");
    if (status == 401)
    {
        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"AudioBridge\"");
    }
    var bytes = Encoding.UTF8.GetBytes(body);
    context.Response.StatusCode = status;
    context.Response.ContentType = "text/plain";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();

    (int, string) Handle()
    {
        if (request.Headers["Authorization"] != expected)
        {
            return (401, "Unauthorized\n");
        }
        if (request.Url.AbsolutePath != "/vapix/audiorelay")
        {
            return (404, "Not found\n");
        }
        var list = peers[port];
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
                    text.Append($"Peer_{n + 1}_ConnectionStatus=\"{(hosts.Contains(peer.Address) ? "Online" : "Offline")}\"\n");
                }
                return (200, text.ToString());
            case "axar:SetAudioPeerConfiguration":
                var address = query["Configuration_Address_IPAddress"];
                if (string.IsNullOrEmpty(address))
                {
                    return (400, "Error: no Configuration_Address_IPAddress\n");
                }
                list.RemoveAll(p => p.Address == address);
                var added = new Peer($"P{nextId++}", query["Configuration_Name"], address);
                list.Add(added);
                return (200, $"Configuration_Id=\"{added.Id}\"\n");
            case "axar:RemoveAudioPeer":
                var id = query["AudioPeerId"];
                return list.RemoveAll(p => p.Id == id) > 0 ? (200, "OK\n") : (400, $"Error: no peer {id}\n");
            default:
                return (400, $"Error: unknown action {action}\n");
        }
    }
}

record Peer(string Id, string Name, string Address);
