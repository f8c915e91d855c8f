namespace PriroRo.Pdf.Converter.Code
{
    public static class Constants
    {
        /// <summary>
        /// Where the full version is bought.
        /// </summary>
        public const string kPriceUrl = "https://www.priroro.example/pdf-converter/buy";
    }
}
