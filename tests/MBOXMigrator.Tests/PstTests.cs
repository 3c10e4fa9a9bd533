/*
 * Runs the PST job and reads the written .pst files as text, checking them line by line. By
 * default all inputs go into one MBOXConverterPST.pst. With --pst-per-file, each mbox gets its own
 * file that mirrors its place in the input. With --pst-split-mb, the output continues in numbered
 * files. The last test checks the alerts when the destination cannot be created.
 */
using System.Text.RegularExpressions;

namespace MBOXMigrator.Tests
{
    // The PST stand-in's file is text: "Display Name: …", then "Folder: <path>" and the message as EML for each mail.
    public class PstTests
    {
        /// <summary>
        /// One Folder line per mail, in file order.
        /// </summary>
        static string[] FolderLines(string pst)
        {
            return File.ReadAllLines(pst).Where(l => l.StartsWith("Folder: ")).ToArray();
        }

        [Fact]
        public void OneFileForAllMboxes_WithFoldersFromEachMboxPath()
        {
            using Sandbox box = new Sandbox();
            string a = box.Mbox("mail/a.mbox", Sandbox.Mails(2, "A"));
            string b = box.Mbox("mail/b.mbox", Sandbox.Mails(3, "B"));

            var (exitCode, output) = box.Run("PST", box.Dest, a, b);

            Assert.Equal(0, exitCode);
            Assert.Contains("Conversion Complete", output);
            // Both inputs end up in a single file, the only file in the destination.
            Assert.Equal(new[] { "MBOXConverterPST.pst" }, Directory.GetFiles(box.Dest).Select(Path.GetFileName));
            string pst = box.Dest + "/MBOXConverterPST.pst";
            Assert.StartsWith("Display Name: ", File.ReadAllText(pst));
            // Each mail's folder is the absolute mbox path without its extension: two for a, then
            // three for b, in input order.
            Assert.Equal(Enumerable.Repeat("Folder: " + box.Dir + "/mail/a", 2).Concat(Enumerable.Repeat("Folder: " + box.Dir + "/mail/b", 3)), FolderLines(pst));
            // Counts Subject headers that fill a whole line: one per mail, five in total.
            Assert.Equal(5, Regex.Matches(File.ReadAllText(pst), "^Subject: [AB] \\d$", RegexOptions.Multiline).Count);
            Assert.Contains("Destination Path : " + pst, box.SavingLog);
        }

        [Fact]
        public void PstPerFile_OnePstPerMboxWithTheFolderTreeMirrored()
        {
            using Sandbox box = new Sandbox();
            string locked = box.Mbox("mail/locked.mbox", Sandbox.Mails(1));
            string a = box.Mbox("mail/a.mbox", Sandbox.Mails(2));
            box.Mbox("tree/Work/Inbox.mbox/mbox", Sandbox.Mails(3));
            using FileStream inUse = new FileStream(locked, FileMode.Open, FileAccess.Read, FileShare.None);

            var (exitCode, output) = box.Run("PST", box.Dest, locked, a, box.Dir + "/tree", "--pst-per-file");

            Assert.Equal(0, exitCode);
            // One output line per input, in input order: the path, converted/total, then the
            // status.
            Assert.Contains(locked + " : 0/0 Skipped\n" + a + " : 2/2 Complete", output);
            // A file input's .pst goes straight into Dest under its file name. The folder inside
            // is /a.mbox.
            Assert.Equal(Enumerable.Repeat("Folder: /a.mbox", 2), FolderLines(box.Dest + "/a.pst"));
            // A folder input keeps its tree: tree/Work/Inbox.mbox/mbox becomes
            // Dest/Work/Inbox.mbox/mbox.pst.
            Assert.Equal(Enumerable.Repeat("Folder: /mbox", 3), FolderLines(box.Dest + "/Work/Inbox.mbox/mbox.pst"));
            Assert.Contains("Destination Path : " + box.Dest + "/a.pst", box.SavingLog);
        }

        [Fact]
        public void SplitSize_StartsANewFileWhenTheCurrentOnePassesIt()
        {
            using Sandbox box = new Sandbox();
            // Each body is 4000 × 77 = 308,000 bytes, so nine mails are about 2.8 MB. A 1 MB limit
            // therefore yields three files.
            string body = string.Concat(Enumerable.Repeat(new string('x', 76) + "\n", 4000));
            string big = box.Mbox("mail/big.mbox", string.Concat(Enumerable.Range(1, 9).Select(i => Sandbox.Mail("Big " + i, body))));

            var (exitCode, _) = box.Run("PST", box.Dest, big, "--pst-split-mb", "1");

            Assert.Equal(0, exitCode);
            string[] parts = Directory.GetFiles(box.Dest).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();
            // Later parts get _1 and _2 after the base name.
            Assert.Equal(new[] { "MBOXConverterPST.pst", "MBOXConverterPST_1.pst", "MBOXConverterPST_2.pst" }, parts);
            List<string> subjects = parts.SelectMany(p => Regex.Matches(File.ReadAllText(box.Dest + "/" + p), "^Subject: (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value)).ToList();
            // Read across the parts in name order, the subjects must run 1 to 9 with none lost,
            // repeated or reordered.
            Assert.Equal(Enumerable.Range(1, 9).Select(i => "Big " + i), subjects);
        }

        [Fact]
        public void UnwritableDestination_ShowsTheErrorAndAbortedAlerts()
        {
            using Sandbox box = new Sandbox();
            string a = box.Mbox("mail/a.mbox", Sandbox.Mails(1));
            string file = box.Mbox("file.txt", "a file");

            // The destination lies under a regular file, so it cannot be created.
            var (exitCode, output) = box.Run("PST", file + "/out", a);

            // Even when the run aborts, the exit code is 0.
            Assert.Equal(0, exitCode);
            Assert.Contains("ErrorCode002", output);
            Assert.Contains("[Alert] Aborted", output);
            Assert.DoesNotContain("Conversion completed successfully", box.SavingLog);
        }
    }
}
