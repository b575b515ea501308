using System;
using System.Drawing;
using System.Windows.Forms;

namespace kabalahelper
{
    /// <summary>
    /// A hidden top-most form run before a file or folder picker, so that the picker comes to the
    /// front; it closes itself once shown.
    /// </summary>
    public class FoldForm : Form
    {
        public FoldForm()
        {
            this.Name = "FoldForm";
            this.TopMost = true;
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(0, 0);
            this.Size = new Size(1, 1);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.Activate();
            this.Close();
        }
    }

    /// <summary>
    /// Shown when autoUpload is off: asks the user what to do with the edited file, through
    /// Program.doUpload, then closes.
    /// </summary>
    public class ModifyForm : FoldForm
    {
        private string message;

        public ModifyForm(string message)
        {
            this.message = message;
        }

        protected override void OnShown(EventArgs e)
        {
            Program.doUpload(message);
            base.OnShown(e);
        }
    }
}
