using System.Configuration;

namespace PriroRo.Pdf.Converter.Properties
{
    /// <summary>
    /// The converter's choices, kept per user.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// "FI": beside each picture; "CSPI": in ImageConversionOutputPath.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("FI")]
        public string ImageConversionOutputType { get { return (string)this["ImageConversionOutputType"]; } set { this["ImageConversionOutputType"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ImageConversionOutputPath { get { return (string)this["ImageConversionOutputPath"]; } set { this["ImageConversionOutputPath"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ImageConversionPerformOCR { get { return (bool)this["ImageConversionPerformOCR"]; } set { this["ImageConversionPerformOCR"] = value; } }

        [UserScopedSetting, DefaultSettingValue("eng")]
        public string ImageConversionOcrLang { get { return (string)this["ImageConversionOcrLang"]; } set { this["ImageConversionOcrLang"] = value; } }

        /// <summary>
        /// The picture format of converted PDF pages: PNG, JPG, BMP or TIF.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("PNG")]
        public string DefaultConversionTypePdfToImage { get { return (string)this["DefaultConversionTypePdfToImage"]; } set { this["DefaultConversionTypePdfToImage"] = value; } }

        [UserScopedSetting, DefaultSettingValue("150")]
        public int ConvertPdfToImageResolution { get { return (int)this["ConvertPdfToImageResolution"]; } set { this["ConvertPdfToImageResolution"] = value; } }

        /// <summary>
        /// ConverterVM's PDF_OUTPUT_SOURCE_LOCATION or PDF_OUTPUT_CUSTOM_LOCATION.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("FI")]
        public string PdfConversionOutputType { get { return (string)this["PdfConversionOutputType"]; } set { this["PdfConversionOutputType"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PdfConversionOutputPath { get { return (string)this["PdfConversionOutputPath"]; } set { this["PdfConversionOutputPath"] = value; } }
    }
}
