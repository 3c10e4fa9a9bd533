// Stand-in for Syncfusion's PdfDocument and PdfAttachment (paid, not used here): a PDFsharp document whose attachments are embedded as files when it is saved.
using System.Collections.Generic;
using System.IO;

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        private PdfSharp.Pdf.PdfDocument document;

        internal PdfDocument(PdfSharp.Pdf.PdfDocument document)
        {
            this.document = document;
            Attachments = new List<Syncfusion.Pdf.Interactive.PdfAttachment>();
        }

        public List<Syncfusion.Pdf.Interactive.PdfAttachment> Attachments { get; }

        // Embeds every attachment, then writes the PDF; the stream is left open.
        public void Save(Stream stream)
        {
            foreach (Syncfusion.Pdf.Interactive.PdfAttachment attachment in Attachments)
            {
                document.AddEmbeddedFile(Path.GetFileName(attachment.FileName), new MemoryStream(attachment.Data));
            }
            document.Save(stream, false);
        }

        public void Close()
        {
            document.Dispose();
        }
    }
}

namespace Syncfusion.Pdf.Interactive
{
    public class PdfAttachment
    {
        public PdfAttachment(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }

        internal string FileName { get; }

        internal byte[] Data { get; }
    }
}
