// Stand-in for the Windows API Code Pack dialogs (not served by any registry): the common open
// dialog, as a folder picker or a file picker, handed on to WPF's own dialogs.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            CommonItemDialog dialog = IsFolderPicker ? (CommonItemDialog)new OpenFolderDialog() : new OpenFileDialog();
            dialog.Title = Title;
            dialog.InitialDirectory = InitialDirectory;
            if (dialog.ShowDialog() != true)
                return CommonFileDialogResult.Cancel;
            FileName = dialog is OpenFolderDialog folder ? folder.FolderName : ((OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
