// Runs two host/ processes joined through the LabFusion stand-in (host and join on a free
// loopback port) and returns what each printed.
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace WebSlinger.Tests;

public static class HostPair
{
    public static (string host, string join) RunPair(string scriptA, string scriptB, int port = 0)
    {
        if (port == 0)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start(); port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
        }
        var a = Task.Run(() => HostRun.Run(scriptA, null, "--fusion", "host", port.ToString()));
        var b = Task.Run(() => HostRun.Run(scriptB, null, "--fusion", "join", port.ToString()));
        return (a.Result, b.Result);
    }

    public static string Script(string name)
    {
        var d = new DirectoryInfo(System.AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "host", "scripts", name))) d = d.Parent;
        return File.ReadAllText(Path.Combine(d.FullName, "host", "scripts", name));
    }

    // host/scripts/A and B as host and joiner; each output split at its prints (p[1] is the first).
    public static (string[] a, string[] b) Files(string a, string b)
    {
        var (x, y) = RunPair(Script(a), Script(b));
        return (x.Split("-- t="), y.Split("-- t="));
    }
}
