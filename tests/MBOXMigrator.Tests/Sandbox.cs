using System.Diagnostics;

namespace MBOXMigrator.Tests
{
    // A temp folder with its own HOME (for the log and a Thunderbird profile), mbox files made
    // in it, and the program started in it as a user starts it.
    public sealed class Sandbox : IDisposable
    {
        /// <summary>
        /// Everything a test makes lives under this folder and is deleted on Dispose.
        /// </summary>
        public readonly string Dir = Directory.CreateTempSubdirectory("mbox-test-").FullName;

        public string Home => Dir + "/home";

        public string Dest => Dir + "/out";

        /// <summary>
        /// The log is under HOME, and Start sets HOME to Home, so each sandbox has its own log.
        /// </summary>
        public string SavingLog => File.ReadAllText(Home + "/Desktop/SyriRa/MBOXMigrator/SavingLog.txt");

        // One message of an mboxrd file: its "From " line, headers and body, a blank line after it.
        public static string Mail(string subject, string body = "Hello", string headers = "")
        {
            // Extra headers go between To and Subject. The blank line after the body separates
            // this message from the next. Body lines starting with "From " must be given already
            // escaped, as ">From".
            return "From sender@example.com Thu Dec 10 10:00:00 2026\nFrom: Alice <alice@example.com>\nTo: bob@example.com\n"
                + headers + "Subject: " + subject + "\nDate: Thu, 10 Dec 2026 10:00:00 +0000\n\n" + body + "\n\n";
        }

        public static string Mails(int count, string subject = "Mail")
        {
            return string.Concat(Enumerable.Range(1, count).Select(i => Mail(subject + " " + i)));
        }

        public string Mbox(string path, string content)
        {
            string full = Dir + "/" + path;
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, content);
            return full;
        }

        public Process Start(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(AppContext.BaseDirectory + "MBOXMigrator.dll");
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            info.Environment["HOME"] = Home;
            // TMPDIR points inside the sandbox, so the program's temp folder can be checked and is
            // removed with the sandbox.
            info.Environment["TMPDIR"] = Directory.CreateDirectory(Dir + "/tmp").FullName;
            return Process.Start(info);
        }

        // Runs the program to its end; returns its exit code and what it printed.
        public (int ExitCode, string Output) Run(params string[] args)
        {
            using Process process = Start(args);
            // stderr is read in the background while stdout is read to its end, so neither pipe
            // fills up and blocks the child. The result is stdout followed by stderr, not
            // interleaved.
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000), "the program did not end");
            return (process.ExitCode, output + error.Result);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
