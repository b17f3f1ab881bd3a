// Stand-in for the maker's folder picker: WPF's own folder dialog, opened at InputPath, giving the
// chosen folder in ResultPath.
using Microsoft.Win32;

namespace FenleNex.Win.Utilities.IO;

public class FolderPicker
{
    /// <summary>
    /// The folder the dialog opens at; when empty it opens where it last was.
    /// </summary>
    public string InputPath { get; set; }

    public string ResultPath { get; private set; }

    public bool? ShowDialog()
    {
        var dialog = new OpenFolderDialog();
        if (!string.IsNullOrEmpty(InputPath))
        {
            dialog.InitialDirectory = InputPath;
        }

        var result = dialog.ShowDialog();
        if (result == true)
        {
            ResultPath = dialog.FolderName;
        }

        return result;
    }
}
