// Replacement for Aspose.Email's MailMessage and SaveOptions (Aspose is paid, not used here):
// a MimeKit MimeMessage, saved as EML, as its HTML body, or as an MHTML document.
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MimeKit.Text;

namespace Aspose.Email
{
    public enum MailMessageSaveType
    {
        EmlFormat,
        HtmlFormat,
        MHtmlFormat,
        OutlookMessageFormatUnicode
    }

    public class SaveOptions
    {
        public static readonly SaveOptions DefaultEml = new SaveOptions(MailMessageSaveType.EmlFormat);
        public static readonly SaveOptions DefaultHtml = new SaveOptions(MailMessageSaveType.HtmlFormat);
        public static readonly SaveOptions DefaultMhtml = new SaveOptions(MailMessageSaveType.MHtmlFormat);
        public static readonly SaveOptions DefaultMsgUnicode = new SaveOptions(MailMessageSaveType.OutlookMessageFormatUnicode);

        protected SaveOptions(MailMessageSaveType saveType)
        {
            SaveType = saveType;
        }

        internal MailMessageSaveType SaveType { get; }
    }

    public class MsgSaveOptions : SaveOptions
    {
        public MsgSaveOptions(MailMessageSaveType saveType) : base(saveType)
        {
        }

        /// <summary>
        /// This stub stores PreserveOriginalDates but never reads it, whereas Aspose.Email uses it
        /// when saving to MSG to keep the message's original dates.
        /// </summary>
        public bool PreserveOriginalDates { get; set; }
    }

    public class MailMessage : IDisposable
    {
        internal MailMessage(MimeMessage message)
        {
            Message = message;
        }

        internal MimeMessage Message { get; }

        public Encoding BodyEncoding { get; set; } = Encoding.UTF8;

        public string Subject => Message.Subject ?? "";

        public DateTime Date => Message.Date.DateTime;

        public InternetAddressList From => Message.From;

        public InternetAddressList To => Message.To;

        public InternetAddressList CC => Message.Cc;

        public InternetAddressList Bcc => Message.Bcc;

        public string Body => Message.TextBody ?? Message.HtmlBody ?? "";

        public void Save(string path, SaveOptions options)
        {
            using (FileStream stream = File.Create(path))
            {
                Save(stream, options);
            }
        }

        public void Save(Stream stream, SaveOptions options)
        {
            if (options.SaveType == MailMessageSaveType.EmlFormat)
            {
                Message.WriteTo(stream);
            }
            else if (options.SaveType == MailMessageSaveType.HtmlFormat)
            {
                byte[] html = BodyEncoding.GetBytes(HtmlBody());
                stream.Write(html, 0, html.Length);
            }
            else if (options.SaveType == MailMessageSaveType.MHtmlFormat)
            {
                // the HTML body and the parts it shows inline, as one multipart/related document
                Multipart related = new Multipart("related");
                related.Add(new TextPart(TextFormat.Html) { Text = HtmlBody() });
                foreach (MimePart part in Message.BodyParts.OfType<MimePart>().Where(p => p.ContentId != null && !p.IsAttachment))
                {
                    related.Add(part);
                }
                MimeMessage document = new MimeMessage();
                document.From.AddRange(Message.From);
                document.To.AddRange(Message.To);
                document.Cc.AddRange(Message.Cc);
                document.Subject = Subject;
                document.Date = Message.Date;
                document.Body = related;
                document.WriteTo(stream);
            }
            else
            {
                // Saving with OutlookMessageFormatUnicode throws here, unlike Aspose.Email, whose
                // MailMessage.Save writes an MSG file for that option.
                throw new NotSupportedException("A MailMessage is saved as EML, HTML or MHTML; save its MapiMessage as MSG.");
            }
        }

        // The HTML body, or the text body as HTML when there is none.
        string HtmlBody()
        {
            if (Message.HtmlBody != null)
            {
                return Message.HtmlBody;
            }
            return new TextToHtml { OutputHtmlFragment = true }.Convert(Message.TextBody ?? "");
        }

        public void Dispose()
        {
            Message.Dispose();
        }
    }
}
