// Runs the built host/ program on a script in a fresh temp folder and returns all it printed.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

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

    // host/scripts/NAME run through host/, split at each print (p[1] is the first).
    public static string[] Prints(string name) => Run(HostPair.Script(name)).Split("-- t=");

    // The numbers in the groups of `pattern`.
    public static float[] Nums(string s, string pattern)
    {
        var m = Regex.Match(s, pattern);
        Assert.True(m.Success, $"no '{pattern}' in:\n{s}");
        return m.Groups.Cast<Group>().Skip(1).Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
    }

    // The number in group 1 of `pattern`.
    public static float Num(string s, string pattern) => Nums(s, pattern)[0];

    // The three numbers of the first "(x, y, z)" after `what` on its line.
    public static float[] Vec(string s, string what) => Nums(s, Regex.Escape(what) + @"[^\n]*?\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");

    // Every number on the line of a print that starts with `label`, e.g. "prop pos" gives pos and vel.
    public static float[] N(string print, string label)
    {
        var m = Regex.Match(print, "^" + Regex.Escape(label) + "(.*)$", RegexOptions.Multiline);
        Assert.True(m.Success, $"no '{label}' in:\n{print}");
        return Regex.Matches(m.Groups[1].Value, @"-?\d+\.\d+").Select(x => float.Parse(x.Value, CultureInfo.InvariantCulture)).ToArray();
    }
}
