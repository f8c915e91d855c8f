/*
 * Two-valued license check result.
 */
namespace PriroRo.Pdf.Converter.Code
{
    public enum LicenseValidity
    {
        /// <summary>
        /// Zero, so a default-initialized LicenseValidity reads as Valid.
        /// </summary>
        Valid = 0,
        Invalid = 1      
    }
}
