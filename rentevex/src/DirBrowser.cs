/*
 * Wraps the folder picker so a caller can set its prompt, show it rooted at the desktop and then
 * read the chosen folder from ReturnPath.
 */
using System.Windows.Forms.Design;

namespace rentevex
{
    public class DirBrowser : FolderNameEditor
    {
        // Mono does not implement FolderNameEditor.FolderBrowser; FolderBrowserDialog is the same dialog.
        System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();
        private string _description = "Choose Directory";



        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }


        private string _returnPath = string.Empty;
        public string ReturnPath
        {
            get { return _returnPath; }
        }

        public DirBrowser() {}

        public System.Windows.Forms.DialogResult ShowDialog()
        {
            fb.Description = _description;
            fb.RootFolder = System.Environment.SpecialFolder.Desktop;
            System.Windows.Forms.DialogResult result = fb.ShowDialog();
            // Any result other than OK, such as Cancel, resets ReturnPath to empty, so a selection
            // from an earlier call is not reported again.
            if (result == System.Windows.Forms.DialogResult.OK) 
                _returnPath = fb.SelectedPath;
            else _returnPath = string.Empty;
            return result;
        }
    }
}
