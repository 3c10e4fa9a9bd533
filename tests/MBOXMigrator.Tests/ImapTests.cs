/*
 * Starts one dovecot IMAP server for the whole test class, through IClassFixture. The tests run
 * the program's IMAP job against it, then log in with MailKit to inspect the folders it created.
 * Each test uses its own account, so the SyriRa_ folder one test creates cannot be seen by the
 * other. Dispose stops the server's process group and deletes its folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MailKit;

namespace MBOXMigrator.Tests
{
    // A real IMAP server: Debian's dovecot from dovecot.conf, on a free port of 127.0.0.1, in a temp folder.
    public sealed class Dovecot : IDisposable
    {
        /// <summary>
        /// This folder holds the generated config, the password file, the mail store and the run
        /// folder with the master pid.
        /// </summary>
        public readonly string Dir = Directory.CreateTempSubdirectory("dovecot-").FullName;
        public readonly int Port;

        public Dovecot()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so dovecot can take that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Owner has full rights; group and others may only pass through the folder to the
            // paths below it, not list it.
            File.SetUnixFileMode(Dir, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
            // The config template is copied from the test output folder, with {DIR} and {PORT}
            // filled in.
            File.WriteAllText(Dir + "/dovecot.conf", File.ReadAllText(AppContext.BaseDirectory + "dovecot.conf").Replace("{DIR}", Dir).Replace("{PORT}", Port.ToString()));
            // Two accounts with the same password: upload for the upload test and login for the
            // failed-login test.
            File.WriteAllText(Dir + "/passwd", "upload:s3cret\nlogin:s3cret\n");
            // 0x1FF is octal 777, so every user can write to the mail store.
            File.SetUnixFileMode(Directory.CreateDirectory(Dir + "/mail").FullName, (UnixFileMode)0x1FF);
            using (Process dovecot = Process.Start("/usr/sbin/dovecot", new[] { "-c", Dir + "/dovecot.conf" }))
            {
                // The started process exits once the server runs in the background, so exit code 0
                // within 10 s means it started.
                Assert.True(dovecot.WaitForExit(10000) && dovecot.ExitCode == 0, "dovecot did not start");
            }
            // Then polls for up to 100 × 50 ms = 5 s until a TCP connection succeeds. If none
            // does, the loop just ends.
            for (int i = 0; i < 100 && !Listening(); i++)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// A refused connection throws SocketException, which is read as not listening yet.
        /// </summary>
        bool Listening()
        {
            try
            {
                using TcpClient client = new TcpClient("127.0.0.1", Port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Connects without TLS and logs in. The caller must dispose the client.
        /// </summary>
        public MailKit.Net.Imap.ImapClient Login(string user)
        {
            MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
            client.Connect("127.0.0.1", Port, MailKit.Security.SecureSocketOptions.None);
            client.Authenticate(user, "s3cret");
            return client;
        }

        public void Dispose()
        {
            // Reads the master pid and sends SIGTERM to the negative pid, which means its whole
            // process group. The -- stops kill from reading -pid as an option. The folder is
            // deleted afterwards.
            Process.Start("kill", "-TERM -- -" + File.ReadAllText(Dir + "/run/master.pid").Trim()).WaitForExit();
            Directory.Delete(Dir, true);
        }
    }

    public class ImapTests : IClassFixture<Dovecot>
    {
        readonly Dovecot server;

        public ImapTests(Dovecot server)
        {
            this.server = server;
        }

        string[] ImapArgs(string user, string password, int port)
        {
            return new[] { "--imap-host", "127.0.0.1", "--imap-port", port.ToString(), "--imap-user", user, "--imap-password", password };
        }

        [Fact]
        public void Upload_EachMboxIntoItsFolderUnderSyriRa()
        {
            using Sandbox box = new Sandbox();
            // Three mails with a middle one of 350000 × 77 bytes, about 27 MB. The test expects
            // only the two small ones to arrive, in order.
            string a = box.Mbox("mail/a.mbox", Sandbox.Mail("A 1") + Sandbox.Mail("Too big", string.Concat(Enumerable.Repeat(new string('x', 76) + "\n", 350000))) + Sandbox.Mail("A 2"));
            // A folder input whose mbox sits three levels down.
            box.Mbox("tree/Work/Inbox.mbox/mbox", Sandbox.Mails(3, "B"));

            var (exitCode, output) = box.Run(new[] { "IMAP", box.Dest, a, box.Dir + "/tree" }.Concat(ImapArgs("upload", "s3cret", server.Port)).ToArray());

            Assert.Equal(0, exitCode);
            Assert.Contains("Conversion Complete", output);
            // For IMAP, the log shows IMAP Server/ as the destination instead of a local path.
            Assert.Contains("Destination Path :  IMAP Server/", box.SavingLog);
            Assert.Contains("Total Messages Converted : 2/3", box.SavingLog);
            using MailKit.Net.Imap.ImapClient client = server.Login("upload");
            // Exactly one top-level folder starting with SyriRa_ must exist in this account.
            IMailFolder syriRa = client.GetFolder(client.PersonalNamespaces[0]).GetSubfolders().Single(f => f.Name.StartsWith("SyriRa_"));
            // A file input becomes a subfolder named by its file name, extension included.
            IMailFolder folderA = syriRa.GetSubfolder("a.mbox");
            folderA.Open(FolderAccess.ReadOnly);
            Assert.Equal(new[] { "A 1", "A 2" }, Enumerable.Range(0, folderA.Count).Select(i => folderA.GetMessage(i).Subject));
            // A folder input mirrors its relative path as nested IMAP folders.
            IMailFolder folderB = syriRa.GetSubfolder("Work").GetSubfolder("Inbox.mbox").GetSubfolder("mbox");
            folderB.Open(FolderAccess.ReadOnly);
            Assert.Equal(3, folderB.Count);
        }

        [Fact]
        public void FailedLogin_ShowsItsAlertAndUploadsNothing()
        {
            using Sandbox box = new Sandbox();
            string a = box.Mbox("mail/a.mbox", Sandbox.Mails(2));

            var (exitCode, output) = box.Run(new[] { "IMAP", box.Dest, a }.Concat(ImapArgs("login", "wrong", server.Port)).ToArray());

            // A wrong password still ends with exit code 0; the failure appears only as an alert
            // in the output.
            Assert.Equal(0, exitCode);
            Assert.Contains("[Alert] Login Failed", output);
            using (MailKit.Net.Imap.ImapClient client = server.Login("login"))
            {
                // After a failed login, no SyriRa_ folder may have been created.
                Assert.DoesNotContain(client.GetFolder(client.PersonalNamespaces[0]).GetSubfolders(), f => f.Name.StartsWith("SyriRa_"));
            }

            // Takes a free port and closes it again, so nothing listens there and the connection
            // is refused. This must give the IMAP Error alert, not Login Failed.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.Contains("[Alert] IMAP Error", box.Run(new[] { "IMAP", box.Dest, a }.Concat(ImapArgs("login", "s3cret", port)).ToArray()).Output);
        }
    }
}
