namespace PriroRo.Pdf.Converter.Resources
{
    /// <summary>
    /// The converter's texts.
    /// </summary>
    public static class Strings
    {
        public static string Price_ActivationCode { get { return "Activation code"; } }
        public static string Price_ActivationCode_Invalid { get { return "The activation code is not valid."; } }
        public static string Price_ActivationSucceed { get { return "The program has been activated."; } }
        public static string Price_Lite { get { return "Lite"; } }
        public static string pdf_files { get { return "PDF files (*.pdf)|*.pdf"; } }
        public static string pdf_files_no_asterisk { get { return "PDF files|*.pdf"; } }
        public static string select_the_pdf { get { return "Select the PDF file"; } }

        /// <summary>
        /// The PDF library's licence serial: the stand-in needs none, and no key is kept here.
        /// </summary>
        public static string serial_pdf4net { get { return string.Empty; } }

        public static string an_error_occured { get { return "An error occurred: "; } }
        public static string error { get { return "Error"; } }
        public static string error_opening_pdf { get { return "The PDF file could not be opened: "; } }
    }
}
