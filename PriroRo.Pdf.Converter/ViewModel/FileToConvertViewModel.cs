using System.IO;
using GalaSoft.MvvmLight;
using PriroRo.Pdf.Converter.Code;

namespace PriroRo.Pdf.Converter.ViewModel
{
    /// <summary>
    /// A file in a conversion list, with where its conversion stands.
    /// </summary>
    public abstract class FileToConvertViewModel : ViewModelBase
    {
        private FILE_STATES status = FILE_STATES.READY_TO_CONVERT;

        protected FileToConvertViewModel(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }

        public string FileName
        {
            get { return Path.GetFileName(FilePath); }
        }

        public FILE_STATES Status
        {
            get { return status; }
            protected set { status = value; RaisePropertyChanged("Status"); }
        }
    }
}
