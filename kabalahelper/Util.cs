/*
 * Static helpers that read settings from config/config.xml beside the executable, walk and open
 * local files, start a diff tool, and upload an edited file to Constant.SpacePath. The upload path
 * compares the file's MD5 with Constant.Md5, sends the file with KabalaUploader, posts a release
 * request carrying Constant.modifyToken, and writes an info.json beside the file. If the regular
 * upload throws, a randomly named copy goes through QuickUpload instead. State is shared through
 * Constant and the CompanyName field, which titles the tray messages. Config values are read again
 * from the XML on every call and are never cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;
using kabala.sdk.upload;

namespace kabalahelper
{
    public class Util
    {
        public static bool isDebug = false;

        public static long lastMessageTime = 0L;

        /// <summary>
        /// Default display name, used as the title prefix of tray messages; setCompanyName replaces
        /// it when the config gives a non-empty value.
        /// </summary>
        public static string CompanyName = "示例网盘";

        public static void setCompanyName()
        {
            // The same config path is rebuilt by each settings reader, so a changed file takes
            // effect on the next call.
            string configPath = KCommonTools.getExeParentPath() + "/config/config.xml";
            if (KFileTools.isFile(configPath))
            {
                string value = KXmlTools.getElement(configPath, "/kabala/companyname");
                if (value != null && value.Length > 0)
                {
                    CompanyName = value;
                }
            }
        }
        /// <summary>
        /// Returns false only when /kabala/autoUpload is exactly "false" (case-sensitive, so
        /// "False" still yields true); a missing file, missing element or any other text means
        /// true.
        /// </summary>
        public static bool autoUpload()
        {
            string configPath = KCommonTools.getExeParentPath() + "/config/config.xml";
            if (KFileTools.isFile(configPath))
            {
                string value = KXmlTools.getElement(configPath, "/kabala/autoUpload");
                if (value != null && value.Length > 0)
                {
                    if (value.Equals("false"))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        public static int getMaxClearDay()
        {
            // Defaults to 7 days when the file or element is missing; a negative configured value
            // is clamped to 0 below.
            int maxday = 7;
            string configPath = KCommonTools.getExeParentPath() + "/config/config.xml";
            if (KFileTools.isFile(configPath))
            {
                string value = KXmlTools.getElement(configPath, "/kabala/maxclearday");
                if (value != null && value.Length > 0)
                {
                    maxday = KStringTools.toInt(value);
                }
            }
            if (maxday < 0)
            {
                return 0;
            }
            return maxday;
        }

        public static string getParameter(string url, string param)
        {
            int n = url.IndexOf("?");
            if (n < 1)
            {
                return "";
            }
            if (param == null || param.Length == 0)
            {
                if (url.StartsWith("https"))
                {
                    return "https://" + url.Substring(8, n - 8);
                } else if (url.StartsWith("http")) {
                    return "http://" + url.Substring(7, n - 7);
                }
                return "";
            }
            string[] args = url.Substring(n + 1).Split("&".ToCharArray());
            if (args != null)
            {
                foreach (var arg in args)
                {
                    // Matching on param + "=" keeps key "a" from matching a pair such as "ab=1".
                    if (arg.StartsWith(param + "="))
                    {
                        return arg.Substring(param.Length + 1);
                    }
                }
            }
            return "";

        }

        /// <summary>
        /// The thread is a foreground thread, as new threads are by default, so it keeps the
        /// process alive until it finishes.
        /// </summary>
        public static void threadStart(ThreadStart threadStart)
        {
            Thread thread = new Thread(threadStart);
            thread.Priority = ThreadPriority.Highest;
            thread.Start();
        }

        /// <summary>
        /// After the direct lock check, probes the file's parent folder by renaming it to name +
        /// ".bak" and back; a folder rename fails while something inside it is held open. Returns
        /// true when either the direct check or the first rename fails; all other paths end at
        /// false.
        /// </summary>
        public static bool isLocked(string path)
        {
            if (KFileTools.isLocked(path))
            {
                return true;
            }
            string parent = KFileTools.getParentPath(path);
            string name = KFileTools.getName(parent);
            try
            {
                if (renameDir(parent, name + ".bak"))
                {
                    // 改回来
                    if (renameDir(parent + ".bak", name))
                    {
                        return false; // 重命名成功而且改回来了成功,文件没被锁住
                    }
                } else
                {
                    return true;// 重命名失败，文件被锁住了
                }
            }
            catch (Exception e)
            {
                KLogs.error(e, path, "isLocked 重命名父文件夹出现问题");
            }
            return false;
        }

        /// <summary>
        /// name is a bare folder name; the folder is moved within its own parent. Any failure,
        /// including a missing folder, is logged and gives false, so callers never see an
        /// exception. True only if the new path exists as a folder after the move.
        /// </summary>
        public static bool renameDir(string path, string name)
        {
            try
            {
                if (KFileTools.isDir(path))
                {
                    string newfilepath = Directory.GetParent(path).FullName + "/" + name;
                    Directory.Move(path, newfilepath);
                    return KFileTools.isDir(newfilepath);
                } else
                {
                    throw new Exception("目录不存在：" + path);
                }
            }
            catch (Exception e)
            {
                KLogs.error(e);
            }
            return false;
        }

        /// <summary>
        /// A file path yields a FileObject for that single file. A folder is walked recursively;
        /// each getDirList row holds the entry name in [0] and "true" in [1] for subfolders, which
        /// are added as nested results.
        /// </summary>
        public static FileObject getAllFiles(string dir)
        {
            if (KFileTools.isFile(dir))
            {
                return new FileObject(dir, KFileTools.getFileSize(dir));
            }
            FileObject obj = new FileObject();
            string[][] thelist = KFileTools.getDirList(dir,true,true);
            List<string> list = new List<string>();
            if (thelist != null)
            {
                foreach (var n in thelist)
                {
                    string thepath = KStringTools.ParsePath(dir + "/" + n[0]);
                    if (n[1].Equals("true"))
                    {
                        obj.add(getAllFiles(thepath));
                    } else
                    {
                        obj.add(thepath, KFileTools.getFileSize(thepath));
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// Failures are shown to the user in a dialog and logged, not thrown.
        /// </summary>
        public static void openFile(string localpath)
        {
            try
            {
                if (KFileTools.isFile(localpath) || KFileTools.isDir(localpath))
                {
                    // Mono can't shell-execute a data file or folder, so there the system's opener
                    // xdg-open is started with it.
                    if (Type.GetType("Mono.Runtime") != null)
                        System.Diagnostics.Process.Start("xdg-open", quoteArg(localpath));
                    else
                        System.Diagnostics.Process.Start(localpath);
                } else
                {
                    KDialogTools.message(localpath + "不是文件或者文件夹");
                }
            }
            catch (Exception e)
            {
                KDialogTools.message(localpath + e.Message);
                KLogs.error(e);
            }
        }

        /// <summary>
        /// Blocks the calling thread until kabaladiff.exe exits. The working directory is the
        /// program's folder, and every argument is passed through quoteArg.
        /// </summary>
        public static void diffFile(string filename, string url, string size, string url1, string size1)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            p.StartInfo.WorkingDirectory = KCommonTools.getExeParentPath();
            p.StartInfo.FileName = "kabaladiff.exe";
            p.StartInfo.Arguments = "-name " + quoteArg(filename) + " -onefile " + quoteArg(url) + " -onesize " + quoteArg(size) + " -twofile " + quoteArg(url1) + " -twosize " + quoteArg(size1);
            p.Start();
            p.WaitForExit();
            p.Close(); 
        }

        /// <summary>
        /// Quotes a value so the Windows command-line parser gives it back unchanged. Backslashes
        /// are counted and written out only when the next character is known. Before a quote they
        /// are doubled and one more is added to escape the quote, so a\" becomes "a\\\"". Trailing
        /// ones are doubled because the closing quote follows, so C:\d\ becomes "C:\d\\". A null
        /// value gives "".
        /// </summary>
        private static string quoteArg(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Constant.Md5 is left unchanged here, unlike in checkUpload, so a later call with the
        /// same content uploads again.
        /// </summary>
        public static void doUpload(string filepath)
        {
            string md5 = KFileTools.getMD5(filepath);
            if (md5.Equals(Constant.Md5))
            {
                Tray.ShowSuccessInfo(CompanyName + "在线修改", "文件没被修改，跳过上传 文件名称=" + KFileTools.getName(filepath));
                return;
            }
            
            try
            {
                new KabalaUploader().upload(filepath, md5, Constant.SpacePath, null);
                // Release and info-file errors are only logged. They don't trigger the
                // quick-upload fallback, and the success message is still shown.
                try
                {
                    // The release call is sent only once per edit session. The flag is set only
                    // after releaseModify returns, so if the release throws, it is tried again on
                    // the next upload.
                    if (!Constant.isReleased)
                    {
                        KLogs.info("修改解锁", filepath);
                        releaseModify(Constant.SpacePath, Constant.modifyToken);
                        KLogs.info("修改解锁结束", filepath);
                        // 修改解锁
                        Constant.isReleased = true;
                    }
                    // 创建上传信息文件
                    createInfoFile(KFileTools.getParentPath(filepath), Constant.SpacePath, md5);
                }
                catch (Exception e)
                {
                    KLogs.error(e);
                }
                Tray.ShowSuccessInfo(CompanyName + "在线修改", "本次修改已结束,文件(" + KFileTools.getName(Constant.ModifyFilename) + ")已递交");
            }
            catch(Exception e)
            {
                // Fallback: a copy of the file is sent through QuickUpload. If that also fails,
                // the first upload's exception is rethrown and the fallback's is only logged.
                KLogs.info("修改上传出现了异常", filepath);
                try
                {
                    doUpload(filepath, md5);
                    KLogs.info("快速上传结束", filepath);
                }
                catch(Exception e1)
                {
                    KLogs.info("快速上传发生异常", filepath);
                    KLogs.error(e1);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Returns true only after a regular upload succeeds. It returns false when the content is
        /// unchanged, and also when the quick-upload fallback succeeds. Updating Constant.Md5 after
        /// a successful upload makes repeated calls on unchanged content return false without
        /// uploading.
        /// </summary>
        public static bool checkUpload(string filepath)
        {
            string datahash = KFileTools.getMD5(filepath);
            if (datahash.Equals(Constant.Md5))
            {
                return false;
            }
            try
            {
                new KabalaUploader().upload(filepath, datahash, Constant.SpacePath, null);
                Constant.Md5 = datahash;
                try
                {
                    if (!Constant.isReleased)
                    {
                        // Unlike doUpload(string), isReleased is left false here, so the release
                        // request is sent again after every successful upload.
                        releaseModify(Constant.SpacePath, Constant.modifyToken);
                        KLogs.info("修改解锁结束", filepath);
                    }
                    // 创建上传信息文件
                    createInfoFile(KFileTools.getParentPath(filepath), Constant.SpacePath, datahash);
                }
                catch (Exception e)
                {
                    KLogs.error(e);
                }
                Tray.ShowSuccessInfo(CompanyName + "在线修改", "本次修改文件(" + KFileTools.getName(Constant.ModifyFilename) + ")已递交");
                return true;
            }
            catch (Exception e)
            {
                KLogs.info("修改上传出现了异常", filepath);
                try
                {
                    doUpload(filepath, datahash);
                    KLogs.info("快速上传结束", filepath);
                }
                catch (Exception e1)
                {
                    KLogs.info("快速上传发生异常", filepath);
                    // 发生异常
                    KLogs.error(e1);
                    throw e;
                }
            }
            return false;
        }

        /// <summary>
        /// Uploads a copy with a random name in the same folder, under the original file's hash, so
        /// the upload reads the copy rather than the original file.
        /// </summary>
        private static void doUpload(string filepath, string datahash)
        {
            string dir = KFileTools.getParentPath(filepath);
            string newfile = dir + "/" + KStringTools.randomId();
            KFileTools.copyFile(filepath, newfile);
            new KabalaUploader().QuickUpload(newfile, datahash, Constant.SpacePath);
        }

        public static void setFileOnlyRead(string localpath)
        {
            FileInfo fi = new FileInfo(localpath);
            // Adds ReadOnly to the existing attributes, keeping the others.
            File.SetAttributes(localpath, fi.Attributes | FileAttributes.ReadOnly);
        }

        public static void setFileRead(string localpath)
        {
            FileInfo fi = new FileInfo(localpath);
            if (fi.IsReadOnly)
            {
                fi.IsReadOnly = false;
            }
        }

        /// <summary>
        /// Overwrites dir/info.json with the space path, the uploaded MD5 and the upload time;
        /// getUploadMd5 reads the MD5 back.
        /// </summary>
        public static void createInfoFile(string dir, string spacepath, string md5)
        {
            Dictionary<string, object> maps = new Dictionary<string, object>();
            maps.Add("spacepath", spacepath);
            maps.Add("uploadmd5", md5);
            maps.Add("uploadtime", KTimeTools.getTimeString());
            KFileTools.writeContentUTF8(dir + "/info.json", KJsonTools.Map2Json(maps));
        }

        public static Dictionary<string, object> getFileInfo(string dir)
        {
            return KJsonTools.Json2Map(KFileTools.readContentUTF8(dir + "/info.json"));
        }

        /// <summary>
        /// Returns "" when the info could not be read or has no uploadmd5 key.
        /// </summary>
        public static string getUploadMd5(string dir)
        {
            Dictionary<string, object> info = getFileInfo(dir);
            if (info != null && info.ContainsKey("uploadmd5"))
            {
                return info["uploadmd5"].ToString();
            }
            return "";
        }

        /// <summary>
        /// Errors are logged rather than thrown, so cleanup never interrupts the caller.
        /// </summary>
        public static void deleteInfoFile(string dir)
        {
            try
            {
                string ifile = dir + "/info.json";
                if (KFileTools.isFile(ifile))
                {
                    KFileTools.deleteFile(ifile);
                }
            } 
            catch(Exception e)
            {
                KLogs.error(e);
            }
            
        }

        // 通知后台修改解锁
        public static void releaseModify(string filepath, string token)
        {
            // Both values are percent-encoded before being put into the posted form. Callers pass
            // Constant.SpacePath as filepath, so this is the remote path, not a local one.
            Dictionary<string, object> maps = new Dictionary<string, object>();
            maps.Add("op", "relaseModify");
            maps.Add("filepath", Uri.EscapeDataString(filepath));
            maps.Add("uptoken", Uri.EscapeDataString(token));
            HttpTools.DoPost(Constant.helper.ctrlsrv + Constant.callbackuri, maps, true);
        }



    }
}
