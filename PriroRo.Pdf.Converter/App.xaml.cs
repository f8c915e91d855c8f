using System.Windows;

namespace PriroRo.Pdf.Converter
{
    public partial class App : Application
    {
        public App()
        {
            // PDFsharp draws text (the Edit tab's watermark) only with fonts it is told to use.
            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }
    }
}
