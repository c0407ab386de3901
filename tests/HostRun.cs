// Runs the built host/ program on a script in a fresh temp folder and returns all it printed.
using System;
using System.Diagnostics;
using System.IO;

namespace WebSlinger.Tests;

public static class HostRun
{
    public static string Run(string script, Action<string> setupDir = null, params string[] args)
    {
        var dir = Path.Combine(Path.GetTempPath(), "webslinger-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            File.WriteAllText(Path.Combine(dir, "script.txt"), script);
            setupDir?.Invoke(dir);
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "host.dll"));
            foreach (var a in args) psi.ArgumentList.Add(a);
            psi.ArgumentList.Add("script.txt");
            using var p = Process.Start(psi);
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(180_000)) { p.Kill(true); throw new TimeoutException("host/ ran over 180 s"); }
            return output.Result + err.Result;
        }
        finally { try { Directory.Delete(dir, true); } catch { } }
    }
}
