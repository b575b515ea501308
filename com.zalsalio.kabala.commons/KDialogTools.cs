using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalsalio.kabala.commons
{
    public class KDialogTools
    {
        /// <summary>
        /// The results of each MessageBoxButtons value, in the order its buttons are shown.
        /// </summary>
        private static readonly DialogResult[][] buttonResults = {
            new DialogResult[] { DialogResult.OK },
            new DialogResult[] { DialogResult.OK, DialogResult.Cancel },
            new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore },
            new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel },
            new DialogResult[] { DialogResult.Yes, DialogResult.No },
            new DialogResult[] { DialogResult.Retry, DialogResult.Cancel }
        };

        /// <summary>
        /// Shows the text to the user and logs it.
        /// </summary>
        public static void message(String text)
        {
            KLogs.info("message", text);
            MessageBox.Show(text);
        }

        public static bool confirm(String title, String text)
        {
            KLogs.info("confirm", title, text);
            return MessageBox.Show(text, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// A message box whose buttons carry the given names. A message box can't rename its
        /// buttons everywhere, so this is a small form of its own; it returns the result of the
        /// button pressed, or Cancel when it is closed.
        /// </summary>
        public static DialogResult Show(String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon,
            MessageBoxDefaultButton defaultButton, String[] buttonNames)
        {
            KLogs.info("Show", caption, text);
            DialogResult[] results = buttonResults[(int)buttons];
            using (Form form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.TopMost = true;
                form.ClientSize = new Size(420, 140);

                FlowLayoutPanel flow = new FlowLayoutPanel();
                flow.FlowDirection = FlowDirection.RightToLeft;
                flow.Dock = DockStyle.Bottom;
                flow.Height = 40;
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    Button button = new Button();
                    button.Text = buttonNames != null && i < buttonNames.Length ? buttonNames[i] : results[i].ToString();
                    button.AutoSize = true;
                    button.DialogResult = results[i];
                    flow.Controls.Add(button);
                    if (i == ((int)defaultButton >> 8))
                    {
                        form.AcceptButton = button;
                    }
                }

                Label label = new Label();
                label.Text = text;
                label.Dock = DockStyle.Fill;
                label.Padding = new Padding(12);
                form.Controls.Add(label);
                form.Controls.Add(flow);

                return form.ShowDialog();
            }
        }
    }
}
