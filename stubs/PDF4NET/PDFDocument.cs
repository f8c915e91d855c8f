// Stand-in for O2S PDF4NET, which no registry serves: opens a PDF file and gives each page's text,
// handing the reading on to the served PdfPig. Only the members the product calls.
using System;
using UglyToad.PdfPig;

namespace O2S.Components.PDF4NET
{
    public class PDFDocument : IDisposable
    {
        private readonly PdfDocument document;

        public PDFDocument(string fileName)
        {
            document = PdfDocument.Open(fileName);
            Pages = new PDFPageCollection(document);
        }

        public PDFPageCollection Pages { get; private set; }

        public void Dispose()
        {
            document.Dispose();
        }
    }

    public class PDFPageCollection
    {
        private readonly PdfDocument document;

        internal PDFPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public int Count { get { return document.NumberOfPages; } }

        public PDFPage this[int index]
        {
            get { return new PDFFile.PDFImportedPage(document, index + 1); }
        }
    }

    public class PDFPage
    {
    }
    /// <summary>
    /// Holds the page type of an existing PDF file.
    /// </summary>
    public static class PDFFile
    {
        public class PDFImportedPage : PDFPage
        {
            private readonly PdfDocument document;
            private readonly int pageNumber;

            internal PDFImportedPage(PdfDocument document, int pageNumber)
            {
                this.document = document;
                this.pageNumber = pageNumber;
            }

            public string ExtractText()
            {
                return document.GetPage(pageNumber).Text;
            }
        }
    }
}
