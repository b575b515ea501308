/*
 * Runs as a one-shot helper launched with one link argument, or with a .kcloud file that holds
 * one. It decodes the text after the protocol prefix with KCodeTools.DecodeBase64 into a URL and
 * fetches login data from it. It stores the access and helper settings, then fetches a token
 * response whose "op" field picks open, modify, download, diff or upload. Open reuses or downloads
 * a hash-named preview copy and opens it; modify downloads into a fresh working folder, watches
 * it, and uploads and releases the edit. The watcher callbacks, the upload prompt and doModify
 * share static state on Constant (ModifyFilename, SpacePath, modifyToken, isUploading,
 * isReleased).
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;
using kabala.sdk;
using kabala.sdk.bean;
using kabala.sdk.components;
using System.IO;
using System.Threading;
using log4net.Config;

namespace kabalahelper
{
    /// <summary>
    /// Holds only static methods; state shared between Main, the watcher callbacks and the upload
    /// prompt lives in Constant and Util, not here.
    /// </summary>
    static class Program
    {
        /// <summary>
        ///     应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // With no argument, or an empty first one, the run ends before logging or the tray is
            // set up, and before the try block, so the exit sleep in finally never runs.
            if (args == null || args.Length == 0 || args[0] == null || args[0].Length == 0)
                return;

            // When isRegisterKCloud accepts the arguments, only registration runs and Main returns
            // here, also outside the try, so there is no network call and no exit sleep.
            if (KCloudFileProgram.isRegisterKCloud(args))
            {
                KCloudFileProgram.registerkcloud();
                return;
            }
            // A .kcloud file holds a kabala:// link, which runs as if it were given.
            if (KCloudFileProgram.isOpenKCloudFile(args))
                args = new string[] { KFileTools.readContentUTF8(args[0]).Trim() };
           
            // Two arguments switch on debug mode and keep only the second as the link, e.g. {"x",
            // "link"} becomes {"link"}; Util.isDebug then makes the URL, raw responses and
            // exceptions show in message boxes.
            if (args.Length == 2)
            {
                args = new string[] { args[1] };
                Util.isDebug = true;
            } 

            // Logging is configured from Log4Net.config next to the executable; any failure is
            // swallowed so the run goes on without that configuration.
            try
            {
                XmlConfigurator.Configure(new FileInfo(KCommonTools.getExeParentPath() + "/Log4Net.config"));
            }
            catch (Exception e)
            {
            }

            Tray.initTray();

            try{
                KLogs.info("...后台文件清理任务启动...");

                Util.setCompanyName();

                // Substring needs the argument to be at least Constant.protocol.Length characters
                // long; a shorter one throws and ends up in the catch below.
                String url = KCodeTools.DecodeBase64(args[0].Substring(Constant.protocol.Length));

                if (Util.isDebug)
                {
                    KDialogTools.message("url=" + url);
                }

                // The response body is the login data, parsed twice below: once as Access and once
                // as KabalaHelper, which supplies ctrlsrv, tokensrv and callback.
                KHttpResponse httpobject = KHttpClient.doGet(url);

                String logindata = httpobject.getResponseString();

                if (Util.isDebug)
                {
                    KDialogTools.message("logindata=" + logindata);
                }

                Access access = ResponseJSON.toData<Access>(logindata);

                Constant.helper = ResponseJSON.toData<KabalaHelper>(logindata);

                // Only a non-empty callback replaces Constant.callbackuri; a null or empty one
                // leaves its current value.
                if (Constant.helper.callback != null && Constant.helper.callback.Length > 0)
                {
                    Constant.callbackuri = Constant.helper.callback;                   
                }

                KLogs.info("用户调用成功", new Object[] { access.userid });

                // Access is stored against ctrlsrv before the token request, which goes to ctrlsrv
                // followed by tokensrv.
                KabalaConfig.setaccess(Constant.helper.ctrlsrv, access);

                String result = HttpTools.DoGet(Constant.helper.ctrlsrv + Constant.helper.tokensrv, null,true);

                // The data part of the token response becomes a map whose "op" key picks the
                // operation and whose "data" key holds that operation's parameters as a JSON
                // string.
                Dictionary<String, Object> paramMap = KJsonTools.Json2Map(ResponseJSON.toDataString(result));

                String op = "";

                // A null map or one without "op" ends the run; the return still goes through
                // finally, so the process sleeps and exits.
                if (paramMap != null && paramMap.ContainsKey("op"))
                {
                    op = paramMap["op"].ToString();
                }
                else
                {
                    if (Util.isDebug)
                    {
                        KDialogTools.message("没有op操作.");
                    }

                    return;
                }

                KLogs.info("op=" + op);

                // op is compared case-sensitively, and an unknown value matches no branch and
                // falls through to finally.
                if (op.Equals("open"))
                {
                    // Every branch re-parses the nested "data" JSON and reads keys with the
                    // indexer, so a missing key throws KeyNotFoundException and is handled by the
                    // catch.
                    paramMap = KJsonTools.Json2Map(paramMap["data"].ToString());

                    String downloadurl = paramMap["datadownload"].ToString();

                    // Only the name part of spacepath is used as the local file name.
                    String filename = KFileTools.getName(paramMap["spacepath"].ToString());

                    String size = paramMap["datasize"].ToString();

                    String md5 = paramMap["datahash"].ToString();

                    doOpen(downloadurl, filename, size, md5);

                    // Cleanup runs after doOpen returns, whether it opened the file, rejected the
                    // input or reported a failed download.
                    ClearFile.execute();

                }
                else if (op.Equals("modify"))
                {
                    // The token is read from the outer map before paramMap is replaced by the
                    // nested data; the later releaseModify calls pass it along with SpacePath.
                    Constant.modifyToken = paramMap["token"].ToString();

                    paramMap = KJsonTools.Json2Map(paramMap["data"].ToString());

                    String downloadurl = paramMap["datadownload"].ToString();

                    String filename = KFileTools.getName(paramMap["spacepath"].ToString());

                    String size = paramMap["datasize"].ToString();

                    String md5 = paramMap["datahash"].ToString();

                    // SpacePath is kept in Constant because doModify's folder name and every
                    // releaseModify call read it from there, not from parameters.
                    Constant.Md5 = md5;
                    Constant.SpacePath = paramMap["spacepath"].ToString();

                    doModify(downloadurl, filename, size, md5);
                }
                else if (op.Equals("download"))
                {
                    paramMap = KJsonTools.Json2Map(paramMap["data"].ToString());

                    String folder = paramMap["folder"].ToString();

                    // paths is a JSON array that is passed with folder to ProcessDownloadWindow.
                    String[] paths = KJsonTools.Json2Array(paramMap["paths"].ToString());

                    // Application.Run blocks until FoldForm closes, and only then does the folder
                    // picker appear.
                    Application.Run(new FoldForm());

                    FolderBrowserDialog dialog = new FolderBrowserDialog();

                    dialog.ShowDialog();

                    String localpath = dialog.SelectedPath;

                    // A cancelled picker leaves SelectedPath empty and an empty path list leaves
                    // nothing to fetch; either one ends the run.
                    if (localpath == null || localpath.Length == 0 || paths == null || paths.Length == 0)
                    {
                        return;
                    }

                    Application.Run(new ProcessDownloadWindow(localpath, paths, folder));
                }
                else if (op.Equals("diff"))
                {
                    paramMap = KJsonTools.Json2Map(paramMap["data"].ToString());

                    // file2 is taken from the data map before paramMap is overwritten with file1,
                    // because both sit in the same map.
                    Dictionary<String, Object> file2 = KJsonTools.Json2Map(paramMap["file2"].ToString());

                    paramMap = KJsonTools.Json2Map(paramMap["file1"].ToString());

                    // The file name comes from file1's spacepath only; the URLs and sizes of both
                    // versions go to Util.diffFile.
                    String filename = KFileTools.getName(paramMap["spacepath"].ToString());

                    String downloadurl1 = paramMap["datadownload"].ToString();

                    String size1 = paramMap["datasize"].ToString();

                    String downloadurl2 = file2["datadownload"].ToString();

                    String size2 = file2["datasize"].ToString();

                    Util.diffFile(filename, downloadurl1, size1, downloadurl2, size2);
                }
                else if (op.Equals("upload"))
                {
                    paramMap = KJsonTools.Json2Map(paramMap["data"].ToString());

                    String dirpath = paramMap["dirpath"].ToString();

                    // isfile is compared with "true" ignoring case, so "True" or "TRUE" select
                    // file mode and any other value selects folder mode.
                    bool isfile = "true".Equals(paramMap["isfile"].ToString(), StringComparison.CurrentCultureIgnoreCase);

                    Application.Run(new FoldForm());

                    String localpath = "";

                    String[] filepaths = null;

                    // File mode allows several files and leaves localpath empty; folder mode picks
                    // one folder and leaves filepaths null.
                    if (isfile)
                    {
                        
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.Multiselect = true;//该值确定是否可以选择多个文件
                        fileDialog.Title = "请选择文件";                        
                        if (fileDialog.ShowDialog() == DialogResult.OK)
                        {
                            filepaths = fileDialog.FileNames;                            
                        }

                        if (filepaths == null || filepaths.Length == 0)
                        {
                            return;
                        }
                    }
                    else
                    {
                        FolderBrowserDialog dialog = new FolderBrowserDialog();

                        dialog.ShowDialog();


                        localpath = dialog.SelectedPath;

                        if (localpath == null || localpath.Length == 0)
                        {
                            return;
                        }
                    }


                    // ProcessUploadWindow gets the parent of localpath, localpath itself, the
                    // remote dirpath and the chosen files.
                    Application.Run(new ProcessUploadWindow(KFileTools.getParentPath(localpath), localpath, dirpath, filepaths));
                }
                
            }
            catch(Exception e){

                // Errors are always logged; only in debug mode are they also shown in a dialog.
                if (Util.isDebug)
                {
                    KDialogTools.message(e.ToString());
                }
                KLogs.error(e);
            }finally{

                // finally runs on every outcome inside the try, including the early returns, so
                // each one waits ten times SLEEP_TIME_SECOND and then exits.
                Thread.Sleep(10 * Constant.SLEEP_TIME_SECOND);

                KLogs.info("退出程序");

                KCommonTools.exit();
            }
        }

        /// <summary>
        /// Shows a preview copy of a remote file. Empty name, size or hash each stop it with a
        /// message. A cached copy whose length equals size is opened as it is; any other copy is
        /// deleted and downloaded again through ProcessWindow. A new download is marked read-only
        /// and opened only when its length then matches size.
        /// </summary>
        private static void doOpen(String downloadurl, String filename, String size, String md5)
        {
            if (filename.Length == 0)
            {
                KDialogTools.message("文件名称为空");
                return;
            }

            if (size.Length == 0)
            {
                KDialogTools.message("文件大小为空");
                return;
            }

            if (md5.Length == 0)
            {
                KDialogTools.message("文件MD5为空");
                return;
            }

            String exeparentpath = KCommonTools.getExeParentPath();

            // With the executable in X/bin and getParentPath giving X, previewpath is
            // X/datas/preview and a hash "abc" makes localpath X/datas/preview/abc.
            String previewpath = KFileTools.getParentPath(exeparentpath) + "/datas/preview";

            String localpath = previewpath + "/" + md5;

            // The hash names a folder inside the preview cache; one that leads out of it is refused.
            if (!Path.GetFullPath(localpath).StartsWith(Path.GetFullPath(previewpath) + Path.DirectorySeparatorChar))
            {
                KDialogTools.message("文件MD5不正确");
                return;
            }

            if (!KFileTools.isDir(localpath))
            {
                KFileTools.createDirs(localpath);
            }

            long filesize = 0;

            String filepath = localpath + "/" + filename;

            // Only the byte length of a cached copy is compared here, not its hash.
            if (KFileTools.isFile(filepath))
            {
                filesize = KFileTools.getFileSize(filepath);

                //判断大小若符合条件则直接打开，否则重新下载文件
                if (filesize == KStringTools.toLong(size))
                {
                    Util.openFile(filepath);

                    return;
                }

                // A cached copy of the wrong length is removed so the download starts from an
                // absent file.
                KFileTools.deleteFile(filepath);
            }

            //下载文件

            Application.Run(new ProcessWindow(filepath, downloadurl, KStringTools.toLong(size),false));

            // Application.Run returns when the progress window closes, so this length reflects
            // whatever the download left on disk, complete or not.
            filesize = KFileTools.getFileSize(filepath);

            if (KStringTools.toLong(size) == filesize)
            {

                // A complete download is marked with setFileOnlyRead before it is opened and
                // announced in the tray.
                Util.setFileOnlyRead(filepath);

                Tray.ShowSuccessInfo(Util.CompanyName+"在线预览", "文件(" + filename + ")下载完成");

                Util.openFile(filepath);

            }
            else
            {
                KDialogTools.message("文件下载异常，请重新下载！" + downloadurl);
                KLogs.info("文件下载异常，请重新下载！" + downloadurl);
            }
        }


        /// <summary>
        /// Runs one edit session: it checks the inputs as doOpen does, downloads into a new working
        /// folder, records an info file and opens the file. It then waits for the editor to release
        /// the file, or polls for changes, and uploads. It releases the edit if nothing did so yet,
        /// then exits the process itself instead of returning to Main.
        /// </summary>
        private static void doModify(String downloadurl, String filename, String size, String md5)
        {
            if (filename.Length == 0)
            {
                KDialogTools.message("文件名称为空");
                return;
            }

            if (size.Length == 0)
            {
                KDialogTools.message("文件大小为空");
                return;
            }

            if (md5.Length == 0)
            {
                KDialogTools.message("文件MD5为空");
                return;
            }

            String exeparentpath = KCommonTools.getExeParentPath();

            // The folder name joins getJavaLongTime with ToMD5 of SpacePath, e.g. time T and hash
            // h give datas/modify/Th, so each run gets a folder that did not exist before.
            String localpath = KFileTools.getParentPath(exeparentpath) + "/datas/modify/" + KTimeTools.getJavaLongTime().ToString() + KStringTools.ToMD5(Constant.SpacePath);

            bool exist = false;

            if(!KFileTools.isDir(localpath))
            {
                KFileTools.createDirs(localpath);
            }


            

            String filepath = localpath + "/" + filename;

            // Unlike doOpen, a copy is reused only when the hash Util.getUploadMd5 gives for the
            // folder is non-empty and equals md5.
            if  (KFileTools.isFile(filepath))
            {
                String filemd5 = Util.getUploadMd5(localpath);
                //判断MD5若符合条件则直接打开，否则重新下载文件
                if (filemd5 != null&&filemd5.Length>0&&filemd5.Equals(md5))
                {
                    Util.openFile(filepath);

                    exist = true;
                }               
                else
                {
                    KFileTools.deleteFile(filepath);
                }
            }

            if (!exist)
            {
                Application.EnableVisualStyles();

                Application.SetCompatibleTextRenderingDefault(false);
                //下载文件
                Application.Run(new ProcessWindow(filepath, downloadurl, KStringTools.toLong(size),false));

                //检测大小
                long cachesize = KFileTools.getFileSize(filepath);

                // A length mismatch releases the edit, tells the user and throws; Main's catch
                // logs the error and its finally exits.
                if (cachesize != KStringTools.toLong(size))
                {
                    KLogs.info("文件下载异常，请重新下载！" + downloadurl + " size=" + size + " filesize=" + cachesize.ToString());

                    Util.releaseModify(Constant.SpacePath, Constant.modifyToken);

                    KDialogTools.message("文件下载异常，请重新下载！" + downloadurl);

                    throw new Exception("文件下载异常，请重新下载！" + downloadurl);
                }

                // The info file records SpacePath and md5 in the working folder, and it is written
                // only after the length check passes.
                Util.createInfoFile(localpath, Constant.SpacePath, md5);

                Util.openFile(filepath);
            }

            // ModifyFilename must be set before the watcher starts, because OnProcess, OnRenamed,
            // OnProcessWait and doUpload all read it.
            Constant.ModifyFilename = filepath;

            // The watcher covers the working folder and its subfolders; its handlers start
            // OnProcessWait only when the event's Name equals the file name.
            FileSystemWatcher watch = new FileSystemWatcher();

            watch.Path = localpath;

            watch.Filter = "*.*";

            watch.Changed += new FileSystemEventHandler(OnProcess);//设置文件改变时的处理方法

            watch.Renamed += new RenamedEventHandler(OnRenamed);//设置重命名文件时的处理方法

            watch.EnableRaisingEvents = true;//是否启用组件监视

            watch.NotifyFilter = NotifyFilters.FileName
            | NotifyFilters.Attributes
            | NotifyFilters.Size
            | NotifyFilters.LastWrite
            | NotifyFilters.CreationTime
            | NotifyFilters.Security;

            watch.IncludeSubdirectories = true;//确定是否监控指定目录的子目录中的更改

            // After a pause of five sleep units, a lock on the file decides the path: if locked,
            // it waits for the lock to clear and uploads once; if not, it polls on a timer or asks
            // the user.
            Thread.Sleep(5 * Constant.SLEEP_TIME_SECOND);

            if (Util.isLocked(filepath))
            {
                KLogs.info("检测到文件被锁定",filepath);

                while (Util.isLocked(filepath))
                {
                    Thread.Sleep(3 * Constant.SLEEP_TIME_SECOND);
                }

                // If a watcher handler has already set isUploading, that handler's OnProcessWait
                // does the upload, so this thread only waits for the flag to clear.
                if (!Constant.isUploading)
                {
                    try
                    {
                        Util.doUpload(Constant.ModifyFilename);

                        if (!Constant.isReleased)
                        {
                            Util.releaseModify(Constant.SpacePath, Constant.modifyToken);

                            Constant.isReleased = true;
                        }                        
                    }
                    catch (Exception e)
                    {
                        Tray.ShowErrorInfo(Util.CompanyName+"在线修改","文件("+KFileTools.getName(filepath)+")上传失败," + e.Message);

                        // A failed upload passes to the doUpload prompt, which can retry, open the
                        // folder or abandon the edit.
                        doUpload("是否重新上传文件(" + KFileTools.getName(filepath) + ")");
                    }
                }
                else
                {
                    while (Constant.isUploading)
                    {
                        Thread.Sleep(3 * Constant.SLEEP_TIME_SECOND);
                    }
                }
            }
            else
            {
                if (Constant.isUploading)
                {
                    while (Constant.isUploading)
                    {
                        Thread.Sleep(3 * Constant.SLEEP_TIME_SECOND);
                    }
                }
                else
                {
                    KLogs.info("检测到文件没有被锁定,进行每10s检测上传", filepath);

                    // Watcher events are turned off here, so from now on only the timed loop below
                    // uploads changes.
                    watch.EnableRaisingEvents = false;

                    int time = 0;
                    // Util.autoUpload chooses between the timed loop and a ModifyForm that asks
                    // the user to confirm the upload by hand.
                    if (Util.autoUpload())
                    {
                        //检测文件是否已更改,若已更改则上传
                        try
                        {

                            // time counts ten-unit sleeps and goes back to 0 whenever the file is
                            // locked or checkUpload returns true, so the loop ends after twelve
                            // quiet rounds in a row; e.g. a reset at time 30 restarts the count of
                            // twelve.
                            while (time < 120)
                            {

                                Thread.Sleep(10 * Constant.SLEEP_TIME_SECOND);
                                //检测时间增长  计数器归0,
                                time += 10;
                                if (Util.isLocked(filepath))
                                {
                                    time = 0;
                                }
                                else
                                {
                                    if (Util.checkUpload(Constant.ModifyFilename))
                                    {
                                        time = 0;

                                        if (!Constant.isReleased)
                                        {
                                            Util.releaseModify(Constant.SpacePath, Constant.modifyToken);

                                            Constant.isReleased = true;
                                        }
                                    }
                                }
                            }

                            // One more checkUpload runs after the loop; its result is not used.
                            Util.checkUpload(Constant.ModifyFilename);

                        }
                        catch (Exception e)
                        {
                            Tray.ShowErrorInfo(Util.CompanyName+"在线修改", "文件(" + KFileTools.getName(filepath) + ")上传失败," + e.Message);

                            doUpload("是否重新上传文件(" + KFileTools.getName(filepath) + ")");
                        }
                    }
                    else{
                        Application.Run(new ModifyForm("检测到文件没有被锁定,需要手动确认上传!文件名称=" + KFileTools.getName(filepath)));
                    }
                }
            }

            // Whatever path ran, a still-held edit is released once; isReleased stops a second
            // release after the loop or doUpload already did it.
            if (!Constant.isReleased)
            {
                Util.releaseModify(Constant.SpacePath, Constant.modifyToken);

                Constant.isReleased = true;
            }

            Thread.Sleep(10 * Constant.SLEEP_TIME_SECOND);

            KLogs.info("doModify", "结束进程");

            KCommonTools.exit();

        }
        /// <summary>
        /// Asks with three relabelled buttons: Yes uploads, No opens the file's folder, Cancel
        /// abandons the edit. A locked file, a failed upload or No each call doUpload again, so the
        /// prompt repeats until an upload succeeds or the user abandons. Each repeat is a nested
        /// call that goes on to the release check at the end when it returns.
        /// </summary>
        public static void doUpload(String message)
        {

            String[] btnNames = { "上传文件", "打开文件位置", "放弃上传" };

            DialogResult result = KDialogTools.Show(message, "确认信息", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, btnNames);


            //上传文件
            if (result == DialogResult.Yes)
            {
                // A file that is still locked is not uploaded; the user is warned and asked again.
                if (KFileTools.isLocked(Constant.ModifyFilename))
                {
                    Tray.ShowWarnInfo(Util.CompanyName+"在线修改", "文件(" + KFileTools.getName(Constant.ModifyFilename) + ")被占用,请先关闭文件");

                    doUpload(message);
                }
                else
                {
                    String filename = KFileTools.getName(Constant.ModifyFilename);

                    try
                    {
                        KLogs.info("文件上传 filename=" + filename);
                        Util.doUpload(Constant.ModifyFilename);

                        Tray.ShowSuccessInfo(Util.CompanyName+"在线修改", "本次修改已结束,文件(" + filename + ")已递交");

                        // Setting isReleased here skips the releaseModify calls that would
                        // otherwise follow.
                        Constant.isReleased = true;

                        ClearFile.execute();

                        Thread.Sleep(10 * Constant.SLEEP_TIME_SECOND);

                        KCommonTools.exit();
                    }
                    catch (Exception e)
                    {
                        Tray.ShowErrorInfo(Util.CompanyName+"在线修改", "文件(" + filename + ")上传失败," + e.Message);

                        doUpload("是否再次进行上传该文件");
                    }
                }
            }
            else if (result == DialogResult.Cancel)
            {
                //放弃上传删除本地修改的文件

                //放弃签出取消本次修改并删除本地数据和临时文件

                String filename = KFileTools.getName(Constant.ModifyFilename);

                // Deleting the local copy is optional; if the user declines, the edit is still
                // released and the process exits.
                if (KDialogTools.confirm("文件修改","是否删除本地文件("+filename+")"))
                {
                    // A locked file cannot be deleted, so the prompt is shown again and this call
                    // returns without releasing the edit.
                    if (KFileTools.isLocked(Constant.ModifyFilename))
                    {
                        Tray.ShowWarnInfo(Util.CompanyName+"在线修改", "文件(" + filename + ")被占用,请先关闭文件");

                        doUpload(message);
                        return;
                    }

                    KFileTools.deleteFile(Constant.ModifyFilename);
                
                }


                // A failed release while abandoning is only logged, so cleanup and exit still
                // happen.
                try
                {
                    if (!Constant.isReleased)
                    {
                        Util.releaseModify(Constant.SpacePath, Constant.modifyToken);

                        Constant.isReleased = true;
                    }
                }
                catch (Exception e)
                {
                    KLogs.error(e);
                }

                ClearFile.execute();

                Thread.Sleep(10 * Constant.SLEEP_TIME_SECOND);

                KCommonTools.exit();
            }
            else if (result == DialogResult.No)
            {
                // Opens the folder that holds the file, then asks again.
                Util.openFile(KFileTools.getParentPath(Constant.ModifyFilename));
                //再次提醒用户进行上传
                doUpload(message);
            }

            // Runs when a branch returns without exiting, such as after a nested prompt, and
            // releases the edit if nothing has done so yet.
            if (!Constant.isReleased)
            {
                Util.releaseModify(Constant.SpacePath, Constant.modifyToken);

                Constant.isReleased = true;
            }
        }

        
        



        /// <summary>
        /// Does the upload started by a watcher handler that has set isUploading. It waits one
        /// sleep unit, then polls every three units while the file is locked, setting
        /// Constant.Timeout to 0 on each locked poll. It then uploads, or falls back to the
        /// doUpload prompt on failure. Finally it releases the edit if needed, clears isUploading
        /// and exits the process.
        /// </summary>
        private static void OnProcessWait()
        {
            //进行上传文件处理

            String filename = KFileTools.getName(Constant.ModifyFilename);

            KLogs.info("文件被锁定 休眠中 filename=" + filename);

            try
            {

                //等待1秒后检测
                Thread.Sleep(Constant.SLEEP_TIME_SECOND);

                //检测文件是否占用
                while (Util.isLocked(Constant.ModifyFilename))
                {
                    Constant.Timeout = 0;
                    Thread.Sleep(3 * Constant.SLEEP_TIME_SECOND);
                }

                KLogs.info("文件上传 filename=" + filename);

                Util.doUpload(Constant.ModifyFilename);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                Tray.ShowErrorInfo(Util.CompanyName+"在线修改", "文件(" + filename + ")上传失败," + e.Message);

                doUpload("是否重新上传文件(" + KFileTools.getName(Constant.ModifyFilename) + ")");
            }

            if (!Constant.isReleased)
            {
                Util.releaseModify(Constant.SpacePath, Constant.modifyToken);

                Constant.isReleased = true;
            }

            KLogs.info("OnProcess", "结束进程");

            // Clearing isUploading lets doModify's wait loops end before this thread sleeps and
            // exits.
            Constant.isUploading = false;

            Thread.Sleep(10 * Constant.SLEEP_TIME_SECOND);

            KCommonTools.exit();
        }

        /// <summary>
        /// Handles only Changed events; the isUploading check makes an event that arrives during an
        /// upload do nothing.
        /// </summary>
        private static void OnProcess(Object source, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                String name = e.Name;
                String filename = KFileTools.getName(Constant.ModifyFilename);

                // e.Name is relative to the watched folder and includes any subfolder, so a file
                // of the same name in a subfolder does not match.
                if (filename.Equals(name))
                {
                    if (!Constant.isUploading)  //上传文件中不进行任何操作
                    {
                        Constant.isUploading = true;
                        //此时可能还没保存完, 阻塞等待文件不再占用
                        OnProcessWait();
                    }
                }
            }
        }

        /// <summary>
        /// Works like OnProcess for renames: the new name, e.Name, must equal the watched file name
        /// to start the upload.
        /// </summary>
        private static void OnRenamed(Object sender, RenamedEventArgs e)
        {
            String name = e.Name;
            String filename = KFileTools.getName(Constant.ModifyFilename);

            if (filename.Equals(name))
            {
                if (!Constant.isUploading)  //上传文件中不进行任何操作
                {
                    Constant.isUploading = true;
                    //此时可能还没保存完, 阻塞等待文件不再占用
                    OnProcessWait();
                }
            }
        }

        //单文件下载
        private static void doDownloadOne(String downloadurl, String localpath, String size, String md5)
        {
            //检测 localpath父目录是否存在，不存在则创建 
            String filepath = KFileTools.getParentPath(localpath);

            // Creates the parent folder of the target path when it does not exist.
            if (!KFileTools.isDir(filepath))
            {
                KFileTools.createDirs(filepath);
            }

            //已有文件处理 如果已有文件则进行文件重命名
            if (KFileTools.isFile(localpath))
            {
                //重命名增加日期
                localpath = filepath + "/[" + KTimeTools.getTimeString("yyyyMMdd") + "]" + KFileTools.getName(localpath);

                // An existing file gets a date prefix, e.g. a.txt becomes [yyyyMMdd]a.txt; if that
                // exists too, getTimeString's default format is put in front of the dated name,
                // giving [time][yyyyMMdd]a.txt.
                if (KFileTools.isFile(localpath))
                {
                    localpath = filepath + "/[" + KTimeTools.getTimeString() + "]" + KFileTools.getName(localpath);
                }
            }

            // Application.Run blocks until the progress window closes, so the hash below is
            // computed after the download ends.
            Application.Run(new ProcessWindow(localpath, downloadurl, KStringTools.toLong(size),false));

            String filemd5 = KFileTools.getMD5(localpath);

            // Unlike doOpen, this compares the full file MD5 with md5; a mismatch only shows a
            // message and the file stays in place.
            if (!md5.Equals(filemd5))
            {
                KDialogTools.message("文件下载异常，请重新下载！");
            }
        }
    }
}
