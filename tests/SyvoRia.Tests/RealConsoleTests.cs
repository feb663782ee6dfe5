/*
 * Runs a shell script through RealConsole and checks its output lines, error lines, input and exit
 * code.
 */
using System.Collections.Generic;
using System.Threading;
using SyvoRia;
using Xunit;

namespace SyvoRia.Tests
{
    /// <summary>Run a program and follow it.</summary>
    public class RealConsoleTests
    {
        [Fact]
        public void OutputErrorInputAndExit()
        {
            List<string> output = new List<string>(), errors = new List<string>();
            ManualResetEvent exited = new ManualResetEvent(false);
            RealConsole console = new RealConsole("");
            console.onOutputLine += line => { lock (output) output.Add(line); };
            console.onOutputError += line => { lock (errors) errors.Add(line); };
            console.CmdExited += () => exited.Set();

            // The script blocks on read, so the q written right after CreateProcess reaches it as
            // its input and comes back as "got q".
            console.CreateProcess("sh", "-c \"echo started; echo warning >&2; read cmd; echo got $cmd; exit 3\"");
            console.WriteCommand("q");

            // Waits at most 10 seconds for CmdExited.
            Assert.True(exited.WaitOne(10000));
            Assert.True(console.HasExited);
            Assert.Equal(3, console.ExitCode);
            // Each stream's list ends with a null line, raised when that stream closes.
            Assert.Equal(new[] { "started", "got q", null }, output);
            Assert.Equal(new[] { "warning", null }, errors);
        }
    }
}
