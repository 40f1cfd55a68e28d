/*
 * Runs xUnit tests that launch the built executables under mono as child processes. Run starts one
 * executable with a link and returns its exit code and output. Dial wraps Run: it sets the
 * traceEnabled registry values and starts receiving client processes. It then dials, collects what
 * each client received, kills the clients and restores the registry. The tests check exit codes,
 * which client gets the link, and when the trace file is written.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// Runs the built dialers under mono with one link, as a desktop does, against the stand-ins.
public class DialTests
{
    static string bin = AppDomain.CurrentDomain.BaseDirectory;
    static string config = Path.Combine(Path.GetTempPath(), "myPBXDialTests");

    static int Run(string exe, string link, out string output)
    {
        var start = new ProcessStartInfo("mono", Path.Combine(bin, exe) + " " + link) { UseShellExecute = false, RedirectStandardOutput = true };
        // LD_LIBRARY_PATH lets native libraries in the output folder load. XDG_CONFIG_HOME moves
        // mono's application-data folder, where FileTrace writes, into the temp folder.
        start.EnvironmentVariables["LD_LIBRARY_PATH"] = bin;
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        start.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
        using (var p = Process.Start(start))
        {
            // Output is read to the end before waiting, so a full pipe cannot block the child.
            output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    // Sets traceEnabled (null removes it) and returns what was there.
    static object Set(RegistryKey root, object value)
    {
        using (var key = root.CreateSubKey(@"Software\pelvovo\myPBX"))
        {
            object old = key.GetValue("traceEnabled");
            // Passing false makes the delete silent when the value is absent, so restoring an
            // originally missing value works.
            if (value == null) key.DeleteValue("traceEnabled", false); else key.SetValue("traceEnabled", value);
            return old;
        }
    }

    // Dials with the named stand-in clients running, in that order; returns the trace file's
    // lines and the first line each client received.
    static string[] Dial(string link, object user, object machine, out string[] received, params string[] names)
    {
        object oldUser = Set(Registry.CurrentUser, user), oldMachine = Set(Registry.LocalMachine, machine);
        // Clearing the config folder leaves the trace file with only this dial's lines.
        if (Directory.Exists(config)) Directory.Delete(config, true);
        var clients = names.Select(name => Process.Start(new ProcessStartInfo(Path.Combine(bin, name)) { UseShellExecute = false, RedirectStandardOutput = true })).ToArray();
        try
        {
            // Each client creates a file named after its process id once ready. The 5 second
            // timeout is not checked, so dialing proceeds regardless.
            SpinWait.SpinUntil(() => clients.All(c => File.Exists("/tmp/user32/" + c.Id)), 5000);
            Assert.Equal(0, Run("pelvovo.myPBXDial.exe", link, out _));
            // A client that prints nothing within 2 seconds yields null, as the decoy does.
            received = clients.Select(c => c.StandardOutput.ReadLineAsync()).Select(l => l.Wait(2000) ? l.Result : null).ToArray();
        }
        finally
        {
            // Clients are killed even when an assertion fails, so none outlive the test.
            foreach (var client in clients) Process.Start("kill", client.Id.ToString()).WaitForExit();
            Set(Registry.CurrentUser, oldUser);
            Set(Registry.LocalMachine, oldMachine);
        }
        string file = Path.Combine(config, "pelvovo/myPBX/traceDial.txt");
        // A missing file becomes an empty array, which tests with tracing off expect.
        return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
    }

    [Theory]
    [InlineData("tel:+49%2030%201234", "PHONE +49 30 1234")]
    [InlineData("im:alice@example.com", "IM alice@example.com")]
    public void OfficeDialerStartsConversation(string link, string line)
    {
        Assert.Equal(0, Run("myPBXDial.exe", link, out string output));
        // Trim drops the newline Console.WriteLine adds.
        Assert.Equal(line, output.Trim());
    }

    [Theory]
    [InlineData("myPBXDial.exe")]
    [InlineData("pelvovo.myPBXDial.exe")]
    public void NoLinkExitsOne(string exe)
    {
        Assert.Equal(1, Run(exe, "", out _));
    }

    [Fact]
    public void WindowDialerSendsLinkAndTraces()
    {
        string[] trace = Dial("sip:alice@example.com", 1, null, out string[] received, "myPBX");
        Assert.Equal(new[] { "sip:alice@example.com" }, received);
        Assert.Contains(trace, l => l.Contains("Used process for dialed 'sip:alice@example.com'"));
        Assert.Contains(trace, l => l.Contains("Window for dialed 'sip:alice@example.com' found"));
    }

    // Another program's window with the client's title, listed before the client's own.
    [Fact]
    public void WindowDialerSendsOnlyToChosenClientsWindow()
    {
        // The copy has the same window title but runs as a separate process.
        Process.Start("cp", Path.Combine(bin, "myPBX") + " " + Path.Combine(bin, "decoy")).WaitForExit();
        Dial("tel:3", 0, null, out string[] received, "decoy", "myPBX");
        Assert.Equal(new[] { null, "tel:3" }, received);
    }

    [Fact]
    public void MachineTraceSettingAppliesOnlyWithoutUserValue()
    {
        // A user value of 0 overrides the machine's 1. With the user value removed, the machine
        // setting turns tracing on.
        Assert.Empty(Dial("tel:1", 0, 1, out _, "myPBX"));
        Assert.NotEmpty(Dial("tel:2", null, 1, out _, "myPBX"));
    }
}
