/*
 * Progress windows that run one transfer each. Once shown, a window starts its run on a worker
 * thread and closes itself when run ends or throws. The base class downloads a single file.
 * ProcessDownloadWindow downloads cloud paths together with the folder trees below them.
 * ProcessUploadWindow uploads local files or a folder tree. Subclasses override run and feed
 * report, which moves bar and label updates onto the UI thread. The two multi-item windows carry
 * on past a failed item and add its path and message to the shared Constant.errorInfo list, which
 * showErrors presents through Tray at the end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.zalsalio.kabala.commons;
using kabala.sdk;
using kabala.sdk.bean;
using kabala.sdk.upload;

namespace kabalahelper
{
    /// <summary>
    /// Progress window: downloads one cloud file in the background and closes itself when done.
    /// A failure is logged; the caller checks the file afterwards.
    /// </summary>
    public class ProcessWindow : Form
    {
        private ProgressBar bar = new ProgressBar();
        private Label label = new Label();
        private string file;
        private string url;
        private long size;

        /// <summary>
        /// Every caller passes false for option; it changes nothing.
        /// </summary>
        public ProcessWindow(string file, string url, long size, bool option) : this()
        {
            this.file = file;
            this.url = url;
            this.size = size;
            this.Text = Util.CompanyName + " " + KFileTools.getName(file);
        }

        /// <summary>
        /// Builds the shared layout. The subclass constructors chain here implicitly, so every
        /// window gets the bar, the label and the Shown handler.
        /// </summary>
        protected ProcessWindow()
        {
            this.Text = Util.CompanyName;
            this.Width = 420;
            this.Height = 110;
            this.TopMost = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            bar.Dock = DockStyle.Top;
            // A scale of 1000 gives the bar per-mille steps, whatever the byte counts.
            bar.Maximum = 1000;
            label.Dock = DockStyle.Fill;
            this.Controls.Add(label);
            this.Controls.Add(bar);
            // Starting on Shown lets the window appear before the transfer begins.
            this.Shown += delegate { Util.threadStart(work); };
        }

        private void work()
        {
            try
            {
                run();
            }
            catch (Exception e)
            {
                KLogs.error(e, Text);
            }
            finally
            {
                // Close is posted to the UI thread because work runs on the worker. Being in
                // finally, it also closes the window after a failure.
                BeginInvoke((MethodInvoker)Close);
            }
        }

        /// <summary>
        /// The transfer, on a worker thread.
        /// </summary>
        protected virtual void run()
        {
            new KabalaDownload().download(file, url, size, (sender, e) => report(e.dataread, e.datasize, e.speed));
        }

        protected void report(long done, long total, string text)
        {
            // BeginInvoke does not wait for the UI, so the transfer is not held up by painting.
            BeginInvoke((MethodInvoker)delegate
            {
                // A total of 0 or less shows a full bar. Otherwise the count is scaled to 1000, so
                // 3 MiB of 12 MiB gives 250. Math.Min keeps a count above the total from passing
                // the maximum.
                bar.Value = total <= 0 ? bar.Maximum : (int)Math.Min(bar.Maximum, done * bar.Maximum / total);
                label.Text = KStringTools.formatSize(done) + " / " + KStringTools.formatSize(total) + "  " + text;
            });
        }

        /// <summary>
        /// Shows the failures of the task kept in Constant.errorInfo.
        /// </summary>
        protected static void showErrors(string title)
        {
            if (Constant.errorInfo.Count == 0)
            {
                return;
            }
            // Each entry is {path, message}, shown as "path: message", one per line.
            List<string> lines = Constant.errorInfo.ConvertAll(info => string.Join(": ", info));
            Tray.ShowErrorInfo(title, string.Join("\n", lines.ToArray()));
        }
    }

    /// <summary>
    /// Downloads the cloud paths, a folder with all it holds, into localpath, keeping the layout
    /// below folder.
    /// </summary>
    public class ProcessDownloadWindow : ProcessWindow
    {
        private string localpath;
        private string[] paths;
        private string folder;

        public ProcessDownloadWindow(string localpath, string[] paths, string folder)
        {
            this.localpath = localpath;
            this.paths = paths;
            this.folder = folder;
        }

        protected override void run()
        {
            List<Node> nodes = new List<Node>();
            long total = 0;
            foreach (string path in paths)
            {
                Node node = SpaceManage.getnode(path);
                if (node == null)
                {
                    Constant.errorInfo.Add(new string[] { path, "文件不存在" });
                    continue;
                }
                // collect lists each folder before its contents, so the loop below creates a
                // folder before any file is written into it.
                total += collect(node, nodes);
            }

            long done = 0;
            foreach (Node node in nodes)
            {
                string target = localpath + "/" + (folder != null && folder.Length > 0 && node.path.StartsWith(folder + "/")
                    ? node.path.Substring(folder.Length + 1) : KFileTools.getName(node.path));
                try
                {
                    if (!node.isfile)
                    {
                        if (!KFileTools.isDir(target)) KFileTools.createDirs(target);
                        continue;
                    }
                    // The file's starting offset is captured so that the callback reports bytes
                    // across the whole job rather than within this file.
                    long before = done;
                    string url = SpaceManage.askdownload(node.path, null, null, null, null, null);
                    new KabalaDownload().download(target, url, node.datasize, (sender, e) => report(before + e.dataread, total, e.speed));
                }
                catch (Exception e)
                {
                    KLogs.error(e, node.path);
                    Constant.errorInfo.Add(new string[] { node.path, e.Message });
                }
                // The count moves on even when the file failed, so the bar still reaches the end.
                // A negative size counts as 0.
                done += Math.Max(0, node.datasize);
                report(done, total, node.getShowName());
            }
            showErrors(Util.CompanyName + "下载");
        }

        /// <summary>
        /// The node and, for a folder, all it holds; returns their bytes.
        /// </summary>
        private static long collect(Node node, List<Node> nodes)
        {
            nodes.Add(node);
            if (node.isfile)
            {
                return Math.Max(0, node.datasize);
            }
            long size = 0;
            List<Node> children = SpaceManage.listdir(node.path);
            if (children != null)
            {
                foreach (Node child in children)
                {
                    size += collect(child, nodes);
                }
            }
            return size;
        }
    }

    /// <summary>
    /// Uploads the chosen files, or the folder localpath with its tree, under the cloud folder
    /// dirpath.
    /// </summary>
    public class ProcessUploadWindow : ProcessWindow
    {
        private string parentpath;
        private string localpath;
        private string dirpath;
        private string[] filepaths;

        public ProcessUploadWindow(string parentpath, string localpath, string dirpath, string[] filepaths)
        {
            this.parentpath = parentpath;
            this.localpath = localpath;
            this.dirpath = dirpath;
            this.filepaths = filepaths;
        }

        protected override void run()
        {
            // Each chosen path is expanded through Util.getAllFiles into one list. Without a
            // choice, the whole of localpath is taken.
            FileObject files = new FileObject();
            if (filepaths != null)
            {
                foreach (string file in filepaths)
                {
                    files.add(Util.getAllFiles(file));
                }
            }
            else
            {
                files = Util.getAllFiles(localpath);
            }

            long total = files.getTotalSize();
            long done = 0;
            foreach (string file in files.toArray())
            {
                // A chosen file goes straight under dirpath; a folder keeps its own name and tree.
                string target = dirpath + "/" + (filepaths != null ? KFileTools.getName(file)
                    : KStringTools.ParsePath(file).Substring(KStringTools.ParsePath(parentpath).Length).TrimStart('/'));
                try
                {
                    // A file directly under dirpath needs no folder. A deeper file has its parent
                    // folder made first. For a folder upload, the target is the file's parsed path
                    // with the parsed parentpath cut off: parentpath C:/x and file C:/x/pics/a.png
                    // give dirpath/pics/a.png.
                    string parent = KFileTools.getParentPath(target);
                    if (parent != dirpath)
                    {
                        SpaceManage.mkdir(parent);
                    }
                    long before = done;
                    // The MD5 of the whole file is computed before the upload starts. The status
                    // code the upload returns is not used.
                    new KabalaUploader().upload(file, KFileTools.getMD5(file), target, (sender, e) => report(before + e.dataread, total, e.speed));
                }
                catch (Exception e)
                {
                    KLogs.error(e, file);
                    Constant.errorInfo.Add(new string[] { file, e.Message });
                }
                // Advances by the local size, failed or not, which matches how getTotalSize made
                // the total.
                done += KFileTools.getFileSize(file);
                report(done, total, KFileTools.getName(file));
            }
            showErrors(Util.CompanyName + "上传");
        }
    }
}
