/*
 * Runs the EML job and checks the output files, the console text and the SavingLog written under
 * the sandbox HOME. The tests cover naming rules, the trial limit of 25 mails per mbox, folder
 * inputs, empty or non-mbox files and stopping with SIGINT. The last two tests run without the
 * program's process: one checks the arguments, the other builds a ViewController in-process and
 * checks that every export title maps back to itself.
 */
using System.Diagnostics;
using MacMBoxExport;

namespace MBOXMigrator.Tests
{
    // The start, the trial limit, empty files, folder inputs, the log and Stop, through the EML job.
    public class StartTests
    {
        [Fact]
        public void Eml_WritesOneFilePerMailUnderTheMboxFolderAndLogsTheRun()
        {
            using Sandbox box = new Sandbox();
            // The first body has a >From line, quoted as in mboxrd. Two mails share the subject
            // Second. The fourth has a 200-letter Cyrillic subject.
            string mbox = box.Mbox("mail/a.mbox", Sandbox.Mail("First", "Hi\n>From the start\nBye") + Sandbox.Mail("Second") + Sandbox.Mail("Second") + Sandbox.Mail(new string('й', 200)));

            var (exitCode, output) = box.Run("EML", box.Dest, mbox);

            Assert.Equal(0, exitCode);
            string[] files = Directory.GetFiles(box.Dest + "/mail/a").Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();
            // The duplicate subject gets _1. The fourth mail, with the 200-letter subject, is
            // saved as 4.eml.
            Assert.Equal(new[] { "4.eml", "First.eml", "Second.eml", "Second_1.eml" }, files);
            MimeKit.MimeMessage first = MimeKit.MimeMessage.Load(box.Dest + "/mail/a/First.eml");
            Assert.Equal("First", first.Subject);
            // One level of > quoting is removed from the From line.
            Assert.Contains("\nFrom the start", first.TextBody);
            Assert.Contains("Conversion Complete", output);
            string log = box.SavingLog;
            Assert.Contains("Saving Type : EML", log);
            Assert.Contains("Path : " + mbox, log);
            Assert.Contains("Total Messages Converted : 4/4", log);
            Assert.Contains("Destination Path : " + box.Dest, log);
            Assert.Contains("Conversion completed successfully", log);
        }

        [Fact]
        public void FolderInput_MirrorsItsTreeAndTheTrialConverts25MailsAMbox()
        {
            using Sandbox box = new Sandbox();
            // 30 mails in a folder tree, next to a text file that is not an mbox.
            box.Mbox("tree/Work/Inbox.mbox/mbox", Sandbox.Mails(30));
            box.Mbox("tree/Work/notes.txt", "not an mbox");

            var (exitCode, output) = box.Run("EML", box.Dest, box.Dir + "/tree");

            Assert.Equal(0, exitCode);
            Assert.Equal(25, Directory.GetFiles(box.Dest + "/Work/Inbox.mbox/mbox").Length);
            // Every written file sits in one folder, so notes.txt produced no output.
            Assert.Single(Directory.GetFiles(box.Dest, "*", SearchOption.AllDirectories).Select(Path.GetDirectoryName).Distinct());
            Assert.Contains("Total Messages Converted : 25/30", box.SavingLog);
            Assert.Contains("Trial version", output);
        }

        [Fact]
        public void EmptyMbox_IsSkippedAndTheOthersConvert()
        {
            using Sandbox box = new Sandbox();
            string empty = box.Mbox("mail/empty.mbox", "");
            // One empty file and one file with no From line.
            string notes = box.Mbox("mail/notes.mbox", "not an mbox\n");
            box.Mbox("tree/Work/Inbox.mbox/mbox", Sandbox.Mails(2));

            var (exitCode, output) = box.Run("EML", box.Dest, empty, notes, box.Dir + "/tree");

            Assert.Equal(0, exitCode);
            Assert.Contains(empty + " : 0/0 Skipped", output);
            Assert.Equal(2, Directory.GetFiles(box.Dest + "/Work/Inbox.mbox/mbox").Length);
            // A skipped mbox gets no output folder.
            Assert.False(Directory.Exists(box.Dest + "/mail/empty"));
        }

        [Fact]
        public void CtrlC_StopsTheRunWithTheAbortedAlert()
        {
            using Sandbox box = new Sandbox();
            List<string> args = new List<string> { "EML", box.Dest };
            // 20 mboxes of 25 mails make the run last long enough to be interrupted.
            for (int i = 0; i < 20; i++)
            {
                args.Add(box.Mbox("mail/m" + i + ".mbox", Sandbox.Mails(25)));
            }

            using Process process = box.Start(args.ToArray());
            string line;
            // Reads until the first line containing InProgress, so the signal arrives once
            // conversion has begun.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("InProgress"))
            {
            }
            // SIGINT, the signal Ctrl+C sends.
            Process.Start("kill", "-INT " + process.Id).WaitForExit();
            // The remaining output is read before WaitForExit, so a full pipe cannot block the
            // child process.
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));

            Assert.Contains("Conversion Aborted", output);
            Assert.Contains("Conversion aborted.", box.SavingLog);
            // Fewer than 20 output folders shows the run stopped before finishing all inputs.
            Assert.True(Directory.GetDirectories(box.Dest + "/mail").Length < 20);
        }

        [Fact]
        public void TooFewArgumentsOrAnUnknownType_PrintTheUsageAndExit1()
        {
            using Sandbox box = new Sandbox();
            string mbox = box.Mbox("a.mbox", Sandbox.Mails(1));

            // Type and destination without any input give exit code 1.
            Assert.Equal(1, box.Run("EML", box.Dest).ExitCode);
            var (exitCode, output) = box.Run("DOCX", box.Dest, mbox);
            Assert.Equal(1, exitCode);
            Assert.StartsWith("usage: MBOXMigrator", output);
        }

        [Fact]
        public void ExportPopup_EachTitleSelectsTheTypeOfItsName()
        {
            ViewController controller = new ViewController();
            // Reads View first; the next line needs the popup to be among its subviews.
            _ = controller.View;
            Assert.Contains(controller.PopupExportType, controller.View.Subviews);
            // For every title, selecting it then calling GetSelectedExportType must set
            // iExportType to a value that GetExportTypeString maps back to that same title.
            foreach (string title in new[] { "PST", "EML", "EMLX", "MSG", "HTML", "MHT", "CSV", "PDF", "Thunderbird", "IMAP" })
            {
                controller.PopupExportType.SelectItem(title);
                controller.GetSelectedExportType();
                Assert.Equal(title, controller.GetExportTypeString(controller.iExportType));
            }
        }
    }
}
