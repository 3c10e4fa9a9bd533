/*
 * Runs the program as a separate process for each export type on the same three-mail mbox, then
 * reads back what it wrote with MimeKit, MsgKit, regular expressions or PdfPig. Convert runs the
 * job and checks the exit code, the completion message and the log line. It returns the folder
 * named after the mbox path without its extension, so mail/a.mbox leads to Dest/mail/a/. Each test
 * owns a Sandbox that deletes its temp folder when the test ends. The PDF test builds its own mbox
 * instead, with one mail whose output path is blocked.
 */
using System.Text.RegularExpressions;
using MimeKit;

namespace MBOXMigrator.Tests
{
    // EMLX, MSG, HTML, MHT, CSV and PDF, each from the start on one mbox of three mails.
    public class ExportTests
    {
        /// <summary>
        /// These headers make a mail multipart/mixed with boundary XX. They are passed as the
        /// headers argument of Sandbox.Mail, so they come before Subject.
        /// </summary>
        const string HtmlWithReport = "MIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"XX\"\n";
        /// <summary>
        /// An HTML part followed by a text attachment called report.txt. This is the body of the
        /// mail with the subject Report.
        /// </summary>
        const string HtmlWithReportBody = "--XX\nContent-Type: text/html; charset=utf-8\n\n<p>See the <b>report</b> &amp; reply.</p>\n"
            + "--XX\nContent-Type: text/plain; name=\"report.txt\"\nContent-Disposition: attachment; filename=\"report.txt\"\n\nQ3 numbers: 42\n--XX--";
        /// <summary>
        /// It uses the same attachment file name as the Report mail but different content. The
        /// second saved copy must therefore become report_1.txt, which the HTML, MHT and CSV tests
        /// check.
        /// </summary>
        const string PlanBody = "--XX\nContent-Type: text/plain\n\nPlan body\n"
            + "--XX\nContent-Type: text/plain; name=\"report.txt\"\nContent-Disposition: attachment; filename=\"report.txt\"\n\nQ4 numbers: 7\n--XX--";

        /// <summary>
        /// The mails come in this order: plain, Report, then a subject with slash, colon and
        /// quotes. The third mail gets a Cc header ahead of the multipart headers.
        /// </summary>
        static string ThreeMails(Sandbox box)
        {
            return box.Mbox("mail/a.mbox", Sandbox.Mail("Plain hello", "Hello Bob")
                + Sandbox.Mail("Report", HtmlWithReportBody, HtmlWithReport)
                + Sandbox.Mail("Q3/Q4: the \"plan\"", PlanBody, "Cc: Carol <carol@example.com>\n" + HtmlWithReport));
        }

        /// <summary>
        /// The returned path ends in a slash, so callers can append file names directly.
        /// </summary>
        static string Convert(Sandbox box, string type)
        {
            var (exitCode, output) = box.Run(type, box.Dest, ThreeMails(box));
            Assert.Equal(0, exitCode);
            Assert.Contains("Conversion Complete", output);
            Assert.Contains("Saving Type : " + type, box.SavingLog);
            return box.Dest + "/mail/a/";
        }

        [Fact]
        public void Emlx_OneFilePerMailNamedBySubject()
        {
            using Sandbox box = new Sandbox();
            string folder = Convert(box, "EMLX");

            // Ordinal sorting keeps the expected order independent of the file system and the
            // culture.
            string[] files = Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();
            // A slash, colon or quote in a subject becomes an underscore in the file name. Traced:
            // Q3/Q4: the "plan" becomes Q3_Q4_ the _plan_, with the spaces kept.
            Assert.Equal(new[] { "Plain hello.emlx", "Q3_Q4_ the _plan_.emlx", "Report.emlx" }, files);
            // Only the file name is changed. The message inside must still load with its original
            // subject.
            Assert.Equal("Q3/Q4: the \"plan\"", MimeMessage.Load(folder + "Q3_Q4_ the _plan_.emlx").Subject);
        }

        [Fact]
        public void Msg_OutlookMessagesHoldSubjectSenderAndBody()
        {
            using Sandbox box = new Sandbox();
            string folder = Convert(box, "MSG");

            Assert.Equal(3, Directory.GetFiles(folder, "*.msg").Length);
            using FileStream msg = File.OpenRead(folder + "Plain hello.msg");
            MemoryStream eml = new MemoryStream();
            // MsgKit turns the .msg back into EML so that MimeKit can check the subject, sender
            // and body.
            MsgKit.Converter.ConvertMsgToEml(msg, eml);
            // The stream is rewound first; otherwise Load would start reading at the end of what
            // was just written.
            eml.Position = 0;
            MimeMessage back = MimeMessage.Load(eml);
            Assert.Equal("Plain hello", back.Subject);
            Assert.Contains("alice@example.com", back.From.ToString());
            // TextBody can be null when the converted message carries only an HTML body, hence the
            // fallback.
            Assert.Contains("Hello Bob", back.TextBody ?? back.HtmlBody);
        }

        [Fact]
        public void Html_HeaderBlockThenBodyAndAttachmentsSaved()
        {
            using Sandbox box = new Sandbox();
            string folder = Convert(box, "HTML");

            string report = File.ReadAllText(folder + "Report.html");
            // (?s) lets .* cross line breaks, so the pattern fixes this order: Date, From, To,
            // Subject, the attachment names each followed by a semicolon, then the body. Header
            // values are HTML-encoded, with quotes and angle brackets as entities. The body HTML
            // comes through unchanged.
            Assert.Matches("(?s)<b>Date : .*<b>From : &quot;Alice&quot; &lt;alice@example.com&gt;</b>.*<b>To : bob@example.com</b>.*<b>Subject : Report</b>.*<b>Attachment : report.txt;</b>.*See the <b>report</b> &amp; reply", report);
            // A Cc line appears only for the mail that has a Cc header.
            Assert.Contains("<b>Cc : &quot;Carol&quot; &lt;carol@example.com&gt;</b>", File.ReadAllText(folder + "Q3_Q4_ the _plan_.html"));
            Assert.Contains("Hello Bob", File.ReadAllText(folder + "Plain hello.html"));
            // All mails of the mbox share one Attachments subfolder. The first report.txt keeps
            // its name and the second becomes report_1.txt.
            Assert.Equal("Q3 numbers: 42", File.ReadAllText(folder + "Attachments/report.txt").Trim());
            Assert.Equal("Q4 numbers: 7", File.ReadAllText(folder + "Attachments/report_1.txt").Trim());
        }

        [Fact]
        public void Mht_MultipartRelatedDocumentsAndAttachmentsSaved()
        {
            using Sandbox box = new Sandbox();
            string folder = Convert(box, "MHT");

            // The MHT file must load as a MIME message whose root part is multipart/related.
            MimeMessage mht = MimeMessage.Load(folder + "Report.mht");
            Assert.Equal("multipart/related", mht.Body.ContentType.MimeType);
            Assert.Contains("See the <b>report</b>", mht.HtmlBody);
            Assert.Equal(3, Directory.GetFiles(folder, "*.mht").Length);
            Assert.True(File.Exists(folder + "Attachments/report_1.txt"));
        }

        [Fact]
        public void Csv_OneQuotedRowPerMailInTheHeadersOrder()
        {
            using Sandbox box = new Sandbox();
            string folder = Convert(box, "CSV");

            string csv = File.ReadAllText(folder + "a.csv");
            // Takes every double-quoted field that ends at a comma, a CRLF or the end of the text,
            // and turns doubled quotes back into one. The result is a flat list of every row's
            // fields.
            List<string> fields = Regex.Matches(csv, "\"((?:[^\"]|\"\")*)\"(?:,|\r\n|$)").Select(m => m.Groups[1].Value.Replace("\"\"", "\"")).ToList();
            // 32 is 4 rows times 8 columns: the header row plus one row per mail.
            Assert.Equal(32, fields.Count);
            Assert.Equal(new[] { "Date", "Subject", "Body", "From:", "To:", "CC:", "Attachments:", "Attachments Path:" }, fields.Take(8));
            // The third mail's row starts at index 24 (Date), so its Subject is 25 and its Body is
            // 26. Trim drops any line breaks around the body.
            Assert.Equal(new[] { "Q3/Q4: the \"plan\"", "Plan body" }, fields.Skip(25).Take(2).Select(f => f.Trim()));
            // Index 24 + 5 is the CC column of the third mail, with the display name in quotes.
            Assert.Equal("\"Carol\" <carol@example.com>", fields[29]);
            // Indices 16 + 6 and 16 + 7 are the Attachments and Attachments Path columns of the
            // second mail. The path is the shared folder, without a trailing slash.
            Assert.Equal(new[] { "report.txt;", folder + "Attachments" }, fields.Skip(22).Take(2));
            Assert.True(File.Exists(folder + "Attachments/report_1.txt"));
        }

        [Fact]
        public void Pdf_TextOnPagesAndAttachmentsEmbedded()
        {
            using Sandbox box = new Sandbox();
            string attachments = "MIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=\"XX\"\n";
            string attachmentsBody = "--XX\nContent-Type: text/plain\n\nTwo files.\n"
                + "--XX\nContent-Type: text/plain; name=\"a.txt\"\nContent-Disposition: attachment; filename=\"a.txt\"\n\nalpha\n"
                + "--XX\nContent-Type: application/octet-stream; name=\"b.bin\"\nContent-Disposition: attachment; filename=\"b.bin\"\nContent-Transfer-Encoding: base64\n\nAAECAw==\n--XX--";
            // 120 paragraphs separated by blank lines, so that the text overflows one page.
            string longBody = string.Join("\n\n", Enumerable.Range(1, 120).Select(i => "Paragraph " + i + " of the long mail."));
            // A directory sits where Taken.pdf would be written, so that mail cannot be saved. The
            // run must still finish and count it as not converted.
            Directory.CreateDirectory(box.Dest + "/mail/a/Taken.pdf");
            string mbox = box.Mbox("mail/a.mbox", Sandbox.Mail("Taken") + Sandbox.Mail("Short", "Short & sweet") + Sandbox.Mail("Long", longBody) + Sandbox.Mail("Files", attachmentsBody, attachments));

            var (exitCode, output) = box.Run("PDF", box.Dest, mbox);

            Assert.Equal(0, exitCode);
            string folder = box.Dest + "/mail/a/";
            // GetFiles lists only files, so the blocking Taken.pdf directory is left out, and no
            // other name is tried for that mail.
            Assert.Equal(new[] { "Files.pdf", "Long.pdf", "Short.pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal));
            using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(folder + "Short.pdf"))
            {
                string text = string.Join(" ", pdf.GetPages().Select(p => p.Text));
                // PDF text is plain, not HTML-encoded as in the HTML export.
                Assert.Contains("From : \"Alice\" <alice@example.com>", text);
                Assert.Contains("Subject : Short", text);
                Assert.Contains("Short & sweet", text);
            }
            using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(folder + "Long.pdf"))
            {
                Assert.True(pdf.NumberOfPages >= 2);
                // The last paragraph must be on the last page, so the long body is carried across
                // pages and not cut.
                Assert.Contains("Paragraph 120 of the long mail.", pdf.GetPage(pdf.NumberOfPages).Text);
            }
            using (UglyToad.PdfPig.PdfDocument pdf = UglyToad.PdfPig.PdfDocument.Open(folder + "Files.pdf"))
            {
                // The attachments must be embedded in the PDF as file attachments.
                Assert.True(pdf.Advanced.TryGetEmbeddedFiles(out var files));
                Assert.Equal(new[] { "a.txt", "b.bin" }, files.Select(f => f.Name).Order(StringComparer.Ordinal));
                // The base64 attachment must come back as exactly these four bytes.
                Assert.Equal(new byte[] { 0, 1, 2, 3 }, files.Single(f => f.Name == "b.bin").Bytes.ToArray());
            }
            // Sandbox points TMPDIR at Dir/tmp, so this checks that the program's working folder
            // there is removed when it ends.
            Assert.False(Directory.Exists(box.Dir + "/tmp/MBOXConverter"));
            // 3/4: the mail whose path was blocked is counted as not converted.
            Assert.Contains("Total Messages Converted : 3/4", box.SavingLog);
        }
    }
}
