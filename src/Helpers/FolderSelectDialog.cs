/*
 * Wraps the WinForms folder browser. Title and InitialDirectory preset the browser, and the given
 * handle becomes its owner. Only an OK result stores the chosen path in FileName and returns true;
 * any other result leaves FileName as it was and returns false.
 */
using System;
using System.Windows.Forms;

namespace QuaveVex.Revit.XRAY.Helpers
{
    /// <summary>
    /// Folder picker for the export. FileName holds the chosen folder once ShowDialog returns
    /// true.
    /// </summary>
    public class FolderSelectDialog
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; private set; }

        public bool ShowDialog(IntPtr owner)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.Description = Title;
                fbd.SelectedPath = InitialDirectory;
                // The raw owner handle is wrapped so the browser can take it as its parent window;
                // any result other than OK counts as a cancel.
                if (fbd.ShowDialog(new WindowWrapper(owner)) != DialogResult.OK)
                {
                    return false;
                }
                FileName = fbd.SelectedPath;
                return true;
            }
        }
    }
}
