namespace PriroRo.Pdf.Converter.Properties
{
    /// <summary>
    /// The PDF-to-picture tab's texts.
    /// </summary>
    public static class Resources
    {
        public static string PdfToImage_Tab_Add_Pdf_Open_File_Dialog_Title { get { return "Select the PDF files to convert"; } }
        public static string OpenFileDialog_Error_Message { get { return "Try selecting one file first, then several."; } }
        public static string OpenFileDialog_Error_Message_Title { get { return "File selection"; } }
        public static string Select_Custom_Output_Path_Dialog_Title { get { return "Select the folder for the pictures"; } }
        public static string PDF_Convert_Complete_Message_Box { get { return "The conversion is complete."; } }
        public static string PDF_Convert_Complete_Message_Box_Title { get { return "Conversion"; } }
    }
}
