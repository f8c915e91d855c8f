namespace PriroRo.Pdf.Converter.ViewModel
{
    /// <summary>
    /// A page of the loaded PDF: its thumbnail and its zero-based number in the file.
    /// </summary>
    public class PdfPage
    {
        public byte[] Thumbnail { get; set; }
        public int OriginalPageNumber { get; set; }
    }
}
