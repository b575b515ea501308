/*
 * Three WinForms forms for picking a location. LocalBrowserDialog is a zero-size, topmost host: in
 * its default mode it opens a second instance of itself, and that instance shows the system
 * FolderBrowserDialog. The chosen path is passed back up through SelectPath(). TopForm uses the
 * same zero-size topmost host to show another form modally and then closes itself.
 * KabalaBrowserDialog is a visible 600x500 dialog around MyTreeControl that stores the tree's
 * result when OK is clicked. In every case the caller shows the form modally first and reads
 * SelectPath() only after it returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace kabala.sdk.components
{
    public class LocalBrowserDialog : Form
    {
        /// <summary>
        /// Stays "" until the Load handler stores a result, so SelectPath() returns "" if it is
        /// called before the dialog has run.
        /// </summary>
        string selectpath = "";
        /// <summary>
        /// Chooses what Load does. False means open a nested instance of this form; true means show
        /// FolderBrowserDialog directly.
        /// </summary>
        public bool showBrowserDialog = false;
        private IContainer components = null;

        public LocalBrowserDialog()
        {
            InitializeComponent();
            this.TopMost = true;
            this.BringToFront();
            // The zero size and Hide() are applied before anything shows the form; the user mainly
            // sees the modal child opened in Load.
            this.Height = 0;
            this.Width = 0;
            this.Hide();
        }

        public LocalBrowserDialog(bool showBrowserDialog)
        {
            InitializeComponent();
            this.TopMost = true;
            this.showBrowserDialog = showBrowserDialog;
            this.BringToFront();
            this.Height = 0;
            this.Width = 0;
            this.Hide();
        }

        /// <summary>
        /// 组件加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LocalBrowserDialog_Load(object sender, EventArgs e)
        {
            // With the default constructor, this branch is false, so Load goes to the else branch
            // and nests one LocalBrowserDialog(true). That instance takes this branch, giving two
            // host levels above the folder picker.
            if (showBrowserDialog)
            {
                FolderBrowserDialog filedialog = new FolderBrowserDialog();
                filedialog.ShowDialog(this);
                // ShowDialog's return value is not checked, so SelectedPath is copied whether or
                // not the user confirmed.
                selectpath = filedialog.SelectedPath;
                filedialog.Dispose();
                this.Close();
            }
            else
            {
                LocalBrowserDialog dialog = new LocalBrowserDialog(true);
                dialog.ShowDialog(this);
                // The inner form has already closed by this point, and its field still holds the
                // path, so reading it before Dispose returns the picked folder.
                selectpath = dialog.SelectPath();
                dialog.Dispose();
                this.Close();
            }
        }

        /// <summary>
        /// 取消操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            //返回取消结果
            this.DialogResult = DialogResult.Cancel;
            this.Close();
            //销毁窗口消息
            this.Dispose();
        }

        /// <summary>
        /// 获取点击结果
        /// </summary>
        /// <returns></returns>
        public string SelectPath()
        {
            // This is only meaningful after the modal call has returned, because Load fills the
            // field while ShowDialog is running.
            return selectpath;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Name = "KabalaBrowserDialog";
            this.Text = "KabalaBrowserDialog";
            this.Load += new EventHandler(this.LocalBrowserDialog_Load);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// A hidden, topmost host that owns a given form while it is shown modally.
    /// </summary>
    public class TopForm : Form
    {
        private Form shellForm;    //主窗口
        private IContainer components = null;

        public TopForm(Form shellForm)
        {
            InitializeComponent();
            this.shellForm = shellForm;
            TopMost = true; //使窗体前置
            this.Height = 0;
            this.Width = 0;
            this.Hide();//使窗体隐藏
        }

        private void TopForm_Load(object sender, EventArgs e)
        {
            // This call blocks until shellForm closes, and because this host is its owner,
            // shellForm is shown above the topmost host.
            shellForm.ShowDialog(this);
            com.zalsalio.kabala.commons.KLogs.info("ShowDialog");
            // The host closes itself only after the owned form has finished.
            Close();//当主窗口关闭之后
            com.zalsalio.kabala.commons.KLogs.info("Close");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TopForm));
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 261);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FoldForm";
            this.Text = "Form1";
            this.Load += new EventHandler(this.TopForm_Load);
            this.ResumeLayout(false);
        }
    }

    public class KabalaBrowserDialog : Form
    {
        private MyTreeControl mtc = null;

        string selectpath = "";
        private IContainer components = null;

        /// <summary>
        /// This is the same as the three-argument constructor, except that it passes "" as the last
        /// MyTreeControl argument.
        /// </summary>
        public KabalaBrowserDialog(bool includeFile, bool singleModel)
        {

            InitializeComponent();
            this.Text = "选择";
            // These values are set after InitializeComponent, so they replace its 800x450 client
            // size.
            this.Width = 600;
            this.Height = 500;
            StartPosition = FormStartPosition.CenterScreen;
            this.Padding = new System.Windows.Forms.Padding(10, 10, 10, 10);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // The tree is added before the button panel, and Load adds the panel later. Docked
            // controls are laid out in reverse z-order, so the bottom panel takes its strip first
            // and the Fill tree uses the space that remains.
            mtc = new MyTreeControl(includeFile, singleModel, true, "");
            mtc.Dock = DockStyle.Fill;
            this.Controls.Add(mtc);
            this.TopMost = true;
            this.BringToFront();
        }

        public KabalaBrowserDialog(bool includeFile, bool singleModel, String space)
        {

            InitializeComponent();
            this.Text = "选择";
            this.Width = 600;
            this.Height = 500;
            StartPosition = FormStartPosition.CenterScreen;
            this.Padding = new System.Windows.Forms.Padding(10, 10, 10, 10);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            mtc = new MyTreeControl(includeFile, singleModel, true, space);
            mtc.Dock = DockStyle.Fill;
            this.Controls.Add(mtc);
            this.TopMost = true;
            this.BringToFront();
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KabalaBrowserDialog_Load(object sender, EventArgs e)
        {
            FlowLayoutPanel flow = new FlowLayoutPanel();
            // With right-to-left flow, the first button added ("取消") sits at the far right and
            // "确定" sits to its left.
            flow.FlowDirection = FlowDirection.RightToLeft;
            flow.Height = 35;
            flow.Dock = DockStyle.Bottom;
            // The button bar is built in Load rather than in the constructor, so it exists only
            // once the form is shown.
            this.Controls.Add(flow);

            Button btn_cancel = new Button();
            btn_cancel.Text = "取消";
            btn_cancel.FlatStyle = FlatStyle.Flat;
            btn_cancel.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            btn_cancel.Click += btn_cancel_Click;
            flow.Controls.Add(btn_cancel);

            Button btn_select = new Button();
            btn_select.Text = "确定";
            btn_select.FlatStyle = FlatStyle.Flat;
            btn_select.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            btn_select.Click += btn_select_Click;
            flow.Controls.Add(btn_select);
        }

        /// <summary>
        /// 取消操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            //返回取消结果
            this.DialogResult = DialogResult.Cancel;
            this.Close();
            //销毁窗口消息
            this.Dispose();
        }

        /// <summary>
        /// 确认操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_select_Click(object sender, EventArgs e)
        {
            // The tree's answer is captured before Dispose, so SelectPath() still works after the
            // form is destroyed.
            selectpath = mtc.getDialogResult();
            //返回选中结果
            this.DialogResult = DialogResult.OK;
            this.Close();
            //销毁窗口消息
            this.Dispose();
        }

        /// <summary>
        /// 获取点击结果
        /// </summary>
        /// <returns></returns>
        public string SelectPath()
        {
            // This returns "" after Cancel, or if the form is closed without OK, because only
            // btn_select_Click writes the field.
            return selectpath;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Name = "KabalaBrowserDialog";
            this.Text = "KabalaBrowserDialog";
            this.Load += new EventHandler(this.KabalaBrowserDialog_Load);
            this.ResumeLayout(false);
        }
    }
}
