// Stand-in for O2S PDF4NET, which no registry serves. Reading a page's text hands on to the served
// PdfPig; taking pages out of a file into a new document and saving it hands on to the served
// PDFsharp. Only the members the product calls.
using System;
using System.Collections.Generic;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using UglyToad.PdfPig;

namespace O2S.Components.PDF4NET
{
    public class PDFDocument : IDisposable
    {
        private readonly UglyToad.PdfPig.PdfDocument reading;
        private readonly PdfSharp.Pdf.PdfDocument writing;

        /// <summary>
        /// An existing file, to read its pages.
        /// </summary>
        public PDFDocument(string fileName)
        {
            reading = UglyToad.PdfPig.PdfDocument.Open(fileName);
            Pages = new PDFPageCollection(reading);
        }

        /// <summary>
        /// A new, empty document, to add pages to and save.
        /// </summary>
        public PDFDocument()
        {
            writing = new PdfSharp.Pdf.PdfDocument();
            Pages = new PDFPageCollection(writing);
        }

        public PDFPageCollection Pages { get; private set; }

        public PDFDocumentInformation DocumentInformation { get; set; }

        public void Save(string fileName)
        {
            if (DocumentInformation != null)
            {
                writing.Info.Author = DocumentInformation.Author ?? string.Empty;
                writing.Info.Creator = DocumentInformation.Creator ?? string.Empty;
            }
            writing.Save(fileName);
        }

        public void Dispose()
        {
            reading?.Dispose();
            writing?.Dispose();
        }
    }

    public class PDFDocumentInformation
    {
        public string Author { get; set; }
        public string Creator { get; set; }

        /// <summary>
        /// PDFsharp writes its own name as the producer.
        /// </summary>
        public string Producer { get; set; }
    }

    public class PDFPageCollection
    {
        private readonly UglyToad.PdfPig.PdfDocument reading;
        private readonly PdfSharp.Pdf.PdfDocument writing;

        internal PDFPageCollection(UglyToad.PdfPig.PdfDocument reading)
        {
            this.reading = reading;
        }

        internal PDFPageCollection(PdfSharp.Pdf.PdfDocument writing)
        {
            this.writing = writing;
        }

        public int Count { get { return reading != null ? reading.NumberOfPages : writing.PageCount; } }

        public PDFPage this[int index]
        {
            get { return new PDFFile.PDFImportedPage(reading, index + 1); }
        }

        /// <summary>
        /// Adds a page taken out of another file (a copy of it).
        /// </summary>
        public void Add(PDFPage page)
        {
            writing.AddPage(((PDFFile.PDFImportedPage)page).Page);
        }
    }

    public class PDFPage
    {
    }

    /// <summary>
    /// An existing PDF file whose pages can be taken out into a new document.
    /// </summary>
    public class PDFFile : IDisposable
    {
        private readonly PdfSharp.Pdf.PdfDocument document;

        private PDFFile(PdfSharp.Pdf.PdfDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// The licence serial of the real library; the stand-in needs none.
        /// </summary>
        public static string SerialNumber { get; set; }

        public static PDFFile FromFile(string fileName)
        {
            return new PDFFile(PdfReader.Open(fileName, PdfDocumentOpenMode.Import));
        }

        /// <summary>
        /// The page at the zero-based index.
        /// </summary>
        public PDFImportedPage ExtractPage(int pageIndex, bool copyResources)
        {
            return new PDFImportedPage(document.Pages[pageIndex]);
        }

        public void Close()
        {
            document.Close();
        }

        public void Dispose()
        {
            document.Dispose();
        }

        public class PDFImportedPage : PDFPage
        {
            private readonly UglyToad.PdfPig.PdfDocument document;
            private readonly int pageNumber;

            internal PDFImportedPage(UglyToad.PdfPig.PdfDocument document, int pageNumber)
            {
                this.document = document;
                this.pageNumber = pageNumber;
            }

            internal PDFImportedPage(PdfPage page)
            {
                Page = page;
            }

            internal PdfPage Page { get; private set; }

            public string ExtractText()
            {
                return document.GetPage(pageNumber).Text;
            }
        }
    }
}
