/*
 * Runs a command line through /bin/bash -c, blocks until the process exits, and returns everything
 * it wrote to standard output.
 */
using System.Diagnostics;

namespace O365SyncService.Helpers
{
    public static class ShellHelper
    {
        /// <summary>Runs the command with bash and returns its output.</summary>
        public static string Bash(string command)
        {
            var startInfo = new ProcessStartInfo("/bin/bash") { RedirectStandardOutput = true, UseShellExecute = false };
            startInfo.ArgumentList.Add("-c");
            startInfo.ArgumentList.Add(command);
            using var process = Process.Start(startInfo);
            // Output is read to the end before WaitForExit, so the child cannot block on a full
            // pipe; standard error is not captured.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
