using System.Drawing;
using System.Windows.Forms;
using com.zalsalio.kabala.commons;

namespace kabalahelper
{
    /// <summary>
    /// The program's tray icon and its notes; every note is logged too.
    /// </summary>
    public class Tray
    {
        private static NotifyIcon notifyIcon = null;

        public static void initTray()
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = SystemIcons.Application;
            notifyIcon.Text = Util.CompanyName;
            notifyIcon.Visible = true;
            // The program ends through Environment.Exit: let the icon go while the X connection is still open.
            System.AppDomain.CurrentDomain.ProcessExit += (sender, e) => notifyIcon.Dispose();
        }

        public static void ShowSuccessInfo(string title, string text)
        {
            show(title, text, ToolTipIcon.Info);
        }

        public static void ShowErrorInfo(string title, string text)
        {
            show(title, text, ToolTipIcon.Error);
        }

        public static void ShowWarnInfo(string title, string text)
        {
            show(title, text, ToolTipIcon.Warning);
        }

        private static void show(string title, string text, ToolTipIcon icon)
        {
            KLogs.info("tray " + icon, title, text);
            if (notifyIcon != null)
            {
                notifyIcon.ShowBalloonTip(3 * Constant.SLEEP_TIME_SECOND, title, text, icon);
            }
        }
    }
}
