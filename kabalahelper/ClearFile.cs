/*
 * Deletes aged files under a datas folder next to the executable's parent folder, then removes
 * folders left without files. execute drives the run: it collects files recursively through
 * getFileList and deletes those whose modify time is at least the configured number of days old.
 * It then walks the folders from getDirList and deletes each one whose recursive file list is
 * empty. A file that fails to delete is passed to deleteFileBackground, which retries it through
 * deleteFile on a separate foreground thread.
 */
using System;
using System.Collections.Generic;
using com.zalsalio.kabala.commons;
using System.Windows.Forms;
using System.Threading;
namespace kabalahelper
{
    class ClearFile
    {
        /// <summary>
        /// 获取文件夹下文件
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static List<string> getFileList(string dir)
        {
            List<string> rlist = new List<string>();
            string[][] fileinfos = KFileTools.getDirList(dir, true, true);
            if (fileinfos != null)
            {
                foreach (string[] fileinfo in fileinfos)
                {
                    string currentfilename = dir + "/" + fileinfo[0];
                    // Entries whose second field is "true" are recursed into as folders, so the
                    // result holds files at every depth, with names joined by "/"; a null listing
                    // adds nothing.
                    if (fileinfo[1].Equals("true"))
                    {
                        rlist.AddRange(getFileList(currentfilename));
                    }
                    else
                    {
                        rlist.Add(currentfilename);
                    }
                }
            }
            return rlist;
        }
        /// <summary>
        /// 获取文件夹下文件夹
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static List<string> getDirList(string dir)
        {
            List<string> rlist = new List<string>();
            // The folder itself comes first, so the root is included and each parent precedes its
            // subfolders.
            rlist.Add(dir);
            string[][] dirinfos = KFileTools.getDirList(dir, true, false);
            if (dirinfos != null)
            {
                foreach (string[] dirinfo in dirinfos)
                {
                    string currentfilename = dir + "/" + dirinfo[0];
                    rlist.AddRange(getDirList(currentfilename));
                }
            }
            return rlist;
        }
        public static void execute()
        {
            string rootpath = KCommonTools.getExeParentPath();
            rootpath = KFileTools.getParentPath(rootpath) + "/datas";
            List<string> files = getFileList(rootpath);
            if (files != null && files.Count > 0)
            {
                int day = Util.getMaxClearDay();
                // Waits 30 seconds (30 × 1000 ms) before any deletion.
                Thread.Sleep(30 * Constant.SLEEP_TIME_SECOND);
                foreach (string file in files)
                {
                    long filemtime = KFileTools.getModifyTime(file);
                    // The modify time, a UTC file time, is turned into local time to compare with
                    // local now.
                    DateTime filemdate =  DateTime.FromFileTime(filemtime);
                    int diff = KTimeTools.DayDiff(filemdate, DateTime.Now);
                    // With a limit of 7, a day difference of 7 deletes the file and a difference
                    // of 6 keeps it.
                    if (diff >= day)
                    {
                        KLogs.info("删除文件", new string[] { file });
                        try
                        {
                            Util.setFileRead(file);
                            KFileTools.deleteFile(file);
                        }
                        catch(Exception re)
                        {
                            // The retry runs on its own thread, so this loop moves straight on to
                            // the next file.
                            deleteFileBackground(file);
                            KLogs.error(re);
                        }
                    }
                }
            }
            List<string> dirs = getDirList(rootpath);
            if (dirs != null && dirs.Count > 0)
            {
                foreach (string dir in dirs)
                {
                    files = getFileList(dir);
                    // Since getFileList recurses, a folder holding only empty subfolders counts as
                    // empty, and the root itself can qualify.
                    if (files == null || files.Count == 0)
                    {
                        // Skips entries that are no longer folders by the time they are reached.
                        if (KFileTools.isDir(dir))
                        {
                            KLogs.info("删除文件夹", new string[] { dir });
                            try
                            {
                                KFileTools.deleteDir(dir);
                            }
                            catch (Exception)
                            {
                                
                            }
                        }
                    }
                }
            }
        }
        public static void deleteFileBackground(string path)
        {
            Thread thread = new Thread(new ParameterizedThreadStart(deleteFile));
            thread.SetApartmentState(ApartmentState.STA); //multi thread need 
            // As a foreground thread, it keeps the process alive until the retry finishes, even
            // after execute returns.
            thread.IsBackground = false;
            thread.Start(path);
        }
        public static void deleteFile(object param)
        {
            string path = (string)param;
            // Up to five attempts: an exception starts the next one, and a clean pass reaches the
            // break. Each attempt first polls a locked file every 10 seconds until it is free.
            for(int i=0;i<5;i++)
            {
                try
                {
                    while (Util.isLocked(path))
                    {
                        KLogs.info("删除文件 等待文件关闭", path);
                        Thread.Sleep(10 * Constant.SLEEP_TIME_SECOND);
                    }
                    KLogs.info("后台删除文件", path);
                    Util.setFileRead(path);
                    KFileTools.deleteFile(path);
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }
        }
    }
}
