using System.Windows;

namespace PriroRo.Pdf.Converter
{
    public partial class App : Application
    {
    }
}
