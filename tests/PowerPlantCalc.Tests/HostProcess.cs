using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xunit;

// The window's state and Planet's GenesisBook lookup are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerPlantCalc.Tests;

static class HostProcess
{
    // Planet caches its GenesisBook lookup for the process, so this process has GenesisBook from the start.
    [ModuleInitializer]
    internal static void LoadGenesisBook() => Assembly.Load("GenesisBook");

    /// <summary>
    /// Runs the built example host with the commands (';' between them) in a fresh working
    /// directory, with the cfg file when given, and returns what each show printed.
    /// </summary>
    public static string[] Run(string commands, bool genesis = false, string cfg = null)
    {
        var dir = Directory.CreateTempSubdirectory("powerplantcalc").FullName;
        if (cfg != null)
        {
            Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "bug.dsp.powerplantcalc.cfg"), cfg);
        }
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true,
            StandardInputEncoding = new UTF8Encoding(false), StandardOutputEncoding = Encoding.UTF8,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        if (genesis) start.ArgumentList.Add("--genesis");
        using var host = Process.Start(start);
        host.StandardInput.Write(commands.Replace(';', '\n'));
        host.StandardInput.Close();
        var output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        Directory.Delete(dir, true);
        Assert.Equal(0, host.ExitCode);
        Assert.DoesNotContain("error:", output);
        return output.Split("\n\n", StringSplitOptions.RemoveEmptyEntries);
    }
}
