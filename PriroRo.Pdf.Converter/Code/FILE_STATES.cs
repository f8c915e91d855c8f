/*
 * Named file conversion states, numbered consecutively from 1.
 */
namespace PriroRo.Pdf.Converter.Code
{
    public enum FILE_STATES
    {
        /// <summary>
        /// Zero, the enum's default value, therefore matches no named state.
        /// </summary>
        UNINITIALIZED = 1,
        READY_TO_CONVERT,
        UNABLE_TO_CONVERT,
        CONVERSION_IN_PROGRESS,
        CONVERSION_COMPLETE,
        CONVERSION_ERROR
    } // public enum FILE_STATES 

} 
