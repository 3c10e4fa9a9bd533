/*
 * Runs the Thunderbird job and reads back the mbox files it writes with MimeKit's mbox parser.
 * With no Thunderbird profile under HOME, file inputs go into one SyriRa_ mbox in the destination.
 * When a profile exists, a folder input goes into its Local Folders as a .sbd tree and the
 * destination stays empty.
 */
using MimeKit;

namespace MBOXMigrator.Tests
{
    public class ThunderbirdTests
    {
        static List<string> Subjects(string mbox)
        {
            using FileStream stream = File.OpenRead(mbox);
            // Parses messages one after another until the end of the stream, keeping file order.
            MimeParser parser = new MimeParser(stream, MimeFormat.Mbox);
            List<string> subjects = new List<string>();
            while (!parser.IsEndOfStream)
            {
                subjects.Add(parser.ParseMessage().Subject);
            }
            return subjects;
        }

        [Fact]
        public void FileInputs_IntoOneMboxInTheDestinationWithoutAProfile()
        {
            using Sandbox box = new Sandbox();
            // The two quoted From lines must still be quoted in the written mbox.
            string a = box.Mbox("mail/a.mbox", Sandbox.Mail("A 1", "Hi\n>From me\n>>From you"));
            string b = box.Mbox("mail/b.mbox", Sandbox.Mails(30, "B"));

            var (exitCode, output) = box.Run("Thunderbird", box.Dest, a, b);

            Assert.Equal(0, exitCode);
            Assert.Contains("Conversion Complete", output);
            string mbox = Directory.GetFiles(box.Dest, "SyriRa_*").Single();
            Assert.True(Directory.Exists(mbox + ".sbd"));
            // Mails keep input order, and the trial limit cuts b to its first 25.
            Assert.Equal(new[] { "A 1" }.Concat(Enumerable.Range(1, 25).Select(i => "B " + i)), Subjects(mbox));
            Assert.Contains("\nHi\n>From me\n>>From you\n", File.ReadAllText(mbox));
        }

        [Fact]
        public void FolderInput_IntoTheProfilesLocalFoldersAsSbdTree()
        {
            using Sandbox box = new Sandbox();
            // A profile folder under the sandbox HOME; x.default is just its folder name.
            string localFolders = Directory.CreateDirectory(box.Home + "/Library/Thunderbird/Profiles/x.default/Mail/Local Folders").FullName;
            box.Mbox("tree/Work/Inbox.mbox/mbox", Sandbox.Mails(3));

            var (exitCode, _) = box.Run("Thunderbird", box.Dest, box.Dir + "/tree");

            Assert.Equal(0, exitCode);
            string sbd = Directory.GetDirectories(localFolders, "SyriRa_*.sbd").Single();
            Assert.Equal(new[] { "Mail 1", "Mail 2", "Mail 3" }, Subjects(sbd + "/Work.sbd/Inbox.mbox.sbd/mbox"));
            // A Work mbox file must sit beside Work.sbd.
            Assert.True(File.Exists(sbd + "/Work"));
            // When a profile is used, nothing is written to the destination.
            Assert.Empty(Directory.GetFileSystemEntries(box.Dest));
        }
    }
}
