namespace PriroRo.Pdf.Converter.ViewModel
{
    /// <summary>
    /// Values the conversion tabs share.
    /// </summary>
    public static class ConverterVM
    {
        public const string PDF_FILE_FILTER = "PDF files (*.pdf)|*.pdf";

        /// <summary>
        /// Part of the message of the file dialog's known initialisation failure.
        /// </summary>
        public const string FILE_DIALOG_ERROR_STRING = "Initialisierung des Steuerelements";

        public const string PDF_OUTPUT_CUSTOM_LOCATION = "CSPI";
        public const string PDF_OUTPUT_SOURCE_LOCATION = "FI";
        public const string PDF_FILE_EXTENSION = ".pdf";
    }
}
