// Replacement for Aspose.Email's mbox storage (Aspose is paid, not used here): mboxrd files,
// one message after each "From " line (at the start or after a blank line), with body lines that
// start with ">From " un-escaped one level on reading and escaped on writing; MimeKit parses each message.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
    public abstract class MboxStorageReader : IDisposable
    {
        readonly Stream stream;
        readonly bool leaveOpen;
        byte[] nextFromLine;
        bool afterBlankLine = true;

        protected MboxStorageReader(Stream stream, bool leaveOpen)
        {
            this.stream = new BufferedStream(stream);
            this.leaveOpen = leaveOpen;
        }

        // The next message, null at the end of the file.
        public MailMessage ReadNextMessage()
        {
            bool isFromLine;
            byte[] line = nextFromLine;
            while (line == null)
            {
                line = ReadLine(out isFromLine);
                if (line == null)
                {
                    return null;
                }
                if (!isFromLine)
                {
                    line = null;
                }
            }
            MemoryStream raw = new MemoryStream();
            while ((line = ReadLine(out isFromLine)) != null && !isFromLine)
            {
                int skip = IsEscapedFromLine(line) ? 1 : 0;
                raw.Write(line, skip, line.Length - skip);
            }
            nextFromLine = line;
            raw.Position = 0;
            try
            {
                return new MailMessage(MimeMessage.Load(raw));
            }
            catch (FormatException)
            {
                // no headers: the text is the body, as a lenient reader keeps it
                return new MailMessage(new MimeMessage() { Body = new TextPart("plain") { Text = Encoding.UTF8.GetString(raw.ToArray()) } });
            }
        }

        // The number of messages from here to the end of the file.
        public int GetTotalItemsCount()
        {
            int count = nextFromLine != null ? 1 : 0;
            nextFromLine = null;
            bool isFromLine;
            while (ReadLine(out isFromLine) != null)
            {
                if (isFromLine)
                {
                    count++;
                }
            }
            return count;
        }

        // A "From " line starts a message at the start of the file or after a blank line.
        byte[] ReadLine(out bool isFromLine)
        {
            byte[] line = ReadLine(stream);
            isFromLine = line != null && afterBlankLine && IsFromLine(line);
            afterBlankLine = line != null && (line.Length == 1 || (line.Length == 2 && line[0] == '\r'));
            return line;
        }

        internal static byte[] ReadLine(Stream stream)
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                line.WriteByte((byte)b);
                if (b == '\n')
                {
                    break;
                }
            }
            return line.Length > 0 ? line.ToArray() : null;
        }

        internal static bool IsFromLine(byte[] line)
        {
            return StartsWithFrom(line, 0);
        }

        internal static bool IsEscapedFromLine(byte[] line)
        {
            int i = 0;
            while (i < line.Length && line[i] == '>')
            {
                i++;
            }
            return i > 0 && StartsWithFrom(line, i);
        }

        static bool StartsWithFrom(byte[] line, int start)
        {
            return line.Length - start >= 5 && line[start] == 'F' && line[start + 1] == 'r' && line[start + 2] == 'o' && line[start + 3] == 'm' && line[start + 4] == ' ';
        }

        public void Dispose()
        {
            if (!leaveOpen)
            {
                stream.Dispose();
            }
        }
    }

    public class MboxrdStorageReader : MboxStorageReader
    {
        public MboxrdStorageReader(Stream stream, bool leaveOpen) : base(stream, leaveOpen)
        {
        }
    }

    public class MboxrdStorageWriter : IDisposable
    {
        readonly Stream stream;
        readonly bool leaveOpen;

        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        // Appends a "From " line and the message, then a blank line; written through at once.
        public void WriteMessage(MailMessage message)
        {
            MemoryStream raw = new MemoryStream();
            message.Message.WriteTo(FormatOptions.Default, raw);
            StreamWriter writer = new StreamWriter(stream, leaveOpen: true);
            writer.Write("From - " + message.Message.Date.UtcDateTime.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\n");
            writer.Flush();
            raw.Position = 0;
            byte[] line;
            byte[] last = null;
            while ((line = MboxStorageReader.ReadLine(raw)) != null)
            {
                if (MboxStorageReader.IsFromLine(line) || MboxStorageReader.IsEscapedFromLine(line))
                {
                    stream.WriteByte((byte)'>');
                }
                stream.Write(line, 0, line.Length);
                last = line;
            }
            if (last != null && last[last.Length - 1] != '\n')
            {
                stream.WriteByte((byte)'\n');
            }
            stream.WriteByte((byte)'\n');
            stream.Flush();
        }

        public void Dispose()
        {
            if (!leaveOpen)
            {
                stream.Dispose();
            }
        }
    }
}
