// Replacement for Aspose.Email's MapiMessage (Aspose is paid, not used here): the MimeKit message
// behind a MailMessage, its attachments, and an Outlook .msg written by MsgKit's converter.
using System;
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace Aspose.Email.Mapi
{
    public enum MapiConversionOptions
    {
        UnicodeFormat
    }

    public class MapiAttachment
    {
        readonly MimeEntity entity;

        internal MapiAttachment(MimeEntity entity)
        {
            this.entity = entity;
            LongFileName = entity.ContentDisposition?.FileName ?? entity.ContentType.Name;
            DisplayName = entity.ContentType.Name;
            FileName = LongFileName;
        }

        public string LongFileName { get; }

        public string DisplayName { get; }

        public string FileName { get; }

        // Writes the decoded content (an attached message as EML).
        public void Save(string path)
        {
            using (FileStream stream = File.Create(path))
            {
                if (entity is MimePart part)
                {
                    part.Content.DecodeTo(stream);
                }
                else if (entity is MessagePart message)
                {
                    message.Message.WriteTo(stream);
                }
            }
        }
    }

    public class MapiMessage : IDisposable
    {
        readonly MailMessage message;

        MapiMessage(MailMessage message)
        {
            this.message = message;
            Attachments = new List<MapiAttachment>();
            foreach (MimeEntity entity in message.Message.Attachments)
            {
                Attachments.Add(new MapiAttachment(entity));
            }
        }

        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
        {
            return new MapiMessage(message);
        }

        public DateTime DeliveryTime => message.Date;

        public List<MapiAttachment> Attachments { get; }

        internal MailMessage Message => message;

        // Saves an Outlook .msg (a compound file) converted from the message by MsgKit.
        public void Save(string path, SaveOptions options)
        {
            // The options are ignored in this stub, which always writes the same kind of .msg; in
            // Aspose.Email they choose the format written.
            using (MemoryStream eml = new MemoryStream())
            using (FileStream msg = File.Create(path))
            {
                message.Message.WriteTo(eml);
                eml.Position = 0;
                MsgKit.Converter.ConvertEmlToMsg(eml, msg);
            }
        }

        public void Dispose()
        {
        }
    }
}
