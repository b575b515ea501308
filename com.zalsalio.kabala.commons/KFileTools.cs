/*
 * Static helpers for path strings and local file-system work, built on System.IO. The path-string
 * methods use no disk: parsePath turns backslashes into forward slashes and collapses repeated
 * slashes, and getParentPath, getName, getFileExt and getPureName build on it. isFile and isDir
 * log any exception through KLogs and answer false, and most other methods use them to check
 * before and after acting. Many mutating methods catch any exception, log it and return the result
 * of the KAlphaFS method with the same name; moveDir, copyFile and moveFile have no catch and
 * throw to the caller. Stream getters return open streams that the caller must close, and the size
 * and time getters return -1 for anything that is not a file.
 */
using System;
using System.IO;

using System.Collections.Generic;

using System.Text;

namespace com.zalsalio.kabala.commons
{
    public class KFileTools
    {
        /// <summary>
        /// Works only on the string. Example: "C:\\a\\b\\" goes through parsePath to "C:/a/b",
        /// whose last slash is at index 4, giving "C:/a". A path with no slash gives "", and "/x"
        /// gives "/".
        /// </summary>
        public static string getParentPath(string path)
        {
            // Null and empty input come back unchanged here, while getName turns them into "".
            if (path == null || path.Length == 0) return path;

            string tmp = null;
            // Only paths that contain a backslash or "//", or that end with a separator, need
            // normalizing; other paths are scanned as they are.
            if (path.IndexOf("\\") >=0 || path.IndexOf("//")>=0 || path.EndsWith("/") || path.EndsWith("\\"))
            {
                tmp = parsePath(path);
                // parsePath already drops one trailing slash, so only a bare "/" can reach this;
                // it becomes "" and the else branch then returns "" because no slash is left.
                if (tmp.EndsWith("/")) tmp = tmp.Substring(0, tmp.Length - 1);
            }

            if (tmp == null)
            {
                if (path.Equals("/")) return "";

                int pos = path.LastIndexOf("/");
                if (pos < 0)
                {
                    return "";
                }
                else if(pos==0)
                {
                    // For a path like "/a" the parent is the root itself.
                    return "/";
                }
                return path.Substring(0, pos);
            }
            else
            {
                if (tmp.Equals("/")) return "";

                int pos = tmp.LastIndexOf("/");
                if (pos < 0)
                {
                    return "";
                }
                else if (pos == 0)
                {
                    return "/";
                }
                return tmp.Substring(0, pos);
            }
        }

        /// <summary>
        /// Reads the Hidden flag from FileInfo or DirectoryInfo, depending on what the path is; a
        /// missing path gives false.
        /// </summary>
        public static bool isHidden(string localPath)
        {
            if (isFile(localPath))
            {
                FileInfo file = new FileInfo(localPath);
                return (file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
            }
            else if (isDir(localPath))
            {
                DirectoryInfo dir = new DirectoryInfo(localPath);
                return (dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
            }
            return false;
        }

        /// <summary>
        /// Same lookup as isHidden but tests the System flag; a missing path gives false.
        /// </summary>
        public static bool isSystem(string localPath)
        {
            if (isFile(localPath))
            {
                FileInfo file = new FileInfo(localPath);
                return (file.Attributes & FileAttributes.System) == FileAttributes.System;
            }
            else if (isDir(localPath))
            {
                DirectoryInfo dir = new DirectoryInfo(localPath);
                return (dir.Attributes & FileAttributes.System) == FileAttributes.System;
            }
            return false;
        }

        /// <summary>
        /// Returns the last segment of the path. Examples: "a\\b\\c.txt" becomes "a/b/c.txt",
        /// giving "c.txt"; "dir/" normalizes to "dir", which has no slash and is returned whole;
        /// "/" gives "".
        /// </summary>
        public static string getName(string path)
        {
            if (path == null || path.Length == 0) return "";

            
            if(path.Equals("/"))return "";

            string tmp = null;
            if (path.IndexOf("\\") >= 0 || path.IndexOf("//") >= 0 || path.EndsWith("/") || path.EndsWith("\\"))
            {
                tmp = parsePath(path);
                if (tmp.EndsWith("/")) tmp = tmp.Substring(0, tmp.Length - 1);

            }


            if (tmp == null)
            {
                int pos = path.LastIndexOf("/");
                if (pos >= 0)
                {
                    return path.Substring(pos + 1);
                }
                return path;
            }
            else
            {
                int pos = tmp.LastIndexOf("/");
                if (pos >= 0)
                {
                    return tmp.Substring(pos + 1);
                }
                return tmp;
            }
        }

        /// <summary>
        /// The loops repeat Replace because a single pass over "///" leaves "//". Example:
        /// "a\\\\b//" becomes "a//b//", then "a/b/", and the trailing slash is dropped to give
        /// "a/b".
        /// </summary>
        public static string parsePath(string path)
        {
            if (path == null || path.Length == 0) return "";

            while (path.IndexOf("\\") >= 0)
                path = path.Replace("\\","/");

            while (path.IndexOf("//") >= 0)
                path = path.Replace("//", "/");

            // Only one trailing slash is removed, which is enough because runs of slashes were
            // already collapsed; the root "/" is kept.
            if (path.EndsWith("/") && !path.Equals("/"))
            {
                string name = path.Substring(0, path.Length - 1);
                return name;
            }

            return path;
        }
        /// <summary>
        /// True for either a file or a directory at the path.
        /// </summary>
        public static bool exists(string path)
        {
            return isFile(path) || isDir(path);
        } 

        /// <summary>
        /// Any exception is logged and treated as the file not being there.
        /// </summary>
        public static bool isFile(string path)
        {
            try
            {
                return File.Exists(path);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return false;
            }
        }
        public static bool isDir(string path)
        {
            try
            {
                return Directory.Exists(path);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return false;
            }
        }

        /// <summary>
        /// Probes by opening the file for reading with FileShare.None. If that open fails for any
        /// reason, including denied access, the file counts as locked. A path that is not a file
        /// gives false.
        /// </summary>
        public static  bool isLocked(string path)
        {
            if (!isFile(path)) {
                return false;
            }

            FileStream stream = null;

            bool flag = true;
            try
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                        FileShare.None);
                // Cleared only once the exclusive open has succeeded; the finally block closes the
                // probe stream so the check does not keep the file held.
                flag = false;

            }
            catch (Exception)
            {
                // 文件被锁定
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return flag;
        }
		
		
		/// <summary>
		/// 创建目录
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
        public static bool createDirs(string path)
        {
            // An existing directory throws here, so it is logged and the call goes on to
            // KAlphaFS.createDirs instead of returning true. Success is judged by checking the
            // disk again after CreateDirectory.
            try
            {
                if (isDir(path))
                {
                    throw new Exception("目录已存在：" + path);
                }

                Directory.CreateDirectory(path);
                return isDir(path);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return KAlphaFS.createDirs(path);
            }
        }


		
		
		/// <summary>
		/// 删除子目录和子文件
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
        public static bool deleteDirs(string path)
        {
            // Empties the directory but keeps it. A missing directory counts as success. The first
            // exception stops the loop and is logged, and the whole path is then handed to
            // KAlphaFS.deleteDirs.
            try
            {
                if (!isDir(path))
                {
                    return true;
                }

                string[] dirs = Directory.GetFileSystemEntries(path);
                foreach (string d in dirs)
                {
                    if (File.Exists(d))
                    {
                        FileInfo fileinfo = new FileInfo(d);
                        // Tested through the string form of the flags, such as "ReadOnly,
                        // Archive"; File.Delete fails on a read-only file, so the attributes are
                        // reset to Normal first.
                        if (fileinfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                            fileinfo.Attributes = FileAttributes.Normal;
                        File.Delete(d);
                    }
                    else
                    {
                        DirectoryInfo subdir = new DirectoryInfo(d);

                        // Has to run before Directory.Delete, because that overload removes only
                        // an empty directory.
                        deleteDirs(subdir.FullName);
                        Directory.Delete(d);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return KAlphaFS.deleteDirs(path);
            }
        }


        public static bool deleteDir(string path)
        {
            // Removes one directory, which must be empty for Directory.Delete to succeed. A
            // missing directory throws into the catch, which logs it and returns
            // KAlphaFS.deleteDir's result.
            try
            {
                if (!isDir(path))
                {
                    throw new Exception("目录不存在：" + path);
                }
                Directory.Delete(path);

                return !isDir(path);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return KAlphaFS.deleteDir(path);
            }
        }
        public static bool moveDir(string path, string newpath)
        {
            // No catch in this method: a missing source, an existing target, or a failure in
            // Directory.Move all throw to the caller.
            if (!isDir(path))
            {
                throw new Exception("目录不存在：" + path);
            }
            if (isDir(newpath))
            {
                throw new Exception("目录已存在：" + newpath);
            }

            Directory.Move(path, newpath);
            // Counts as success only if the source is gone and the target exists.
            return !isDir(path) && isDir(newpath);
        }
        public static bool renameDir(string path, string name)
        {
            // The new path is the parent's full path, then "/", then name, so "C:\\data\\old" with
            // "new" becomes "C:\\data/new". Any failure is logged and passed to
            // KAlphaFS.renameDir.
            try
            {
                if (!isDir(path))
                {
                    throw new Exception("目录不存在：" + path);
                }

                // 目录名称只有一级
                string newpath = Directory.GetParent(path).FullName + "/" + name;
                Directory.Move(path, newpath);
                return isDir(newpath);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return KAlphaFS.renameDir(path, name);
            }
        }

        public static Stream getFileInputStream(string path)
        {
            // Opens an existing file for both reading and writing; the caller owns the stream and
            // must close it.
            return new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
        }
        public static Stream getFileInputOnlyReadStream(string path)
        {
            // Read-only, and other handles may also read the file while it is open.
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        public static Stream getFileInputStream(string path, long offset)
        {
            return new FileStream(path, FileMode.Open, FileAccess.ReadWrite);
        }
        public static Stream getFileOutputStream(string path)
        {
            // File.OpenWrite opens or creates the file and starts writing at position 0 without
            // truncating it.
            return File.OpenWrite(path);
        }

		
		/// <summary>
		/// 创建空文件
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
        public static bool createEmptyFile(string path)
        {
            try
            {
                // Any existing path, file or directory, counts as success without creating
                // anything.
                if (exists(path))
                {
                    return true;
                }
                FileInfo fi = new FileInfo(path);
                // Create returns an open FileStream; closing it at once means no handle is left on
                // the new file.
                fi.Create().Close();
                return isFile(path);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return KAlphaFS.createEmptyFile(path);
            }
        }

        public static bool createFile(string path, Stream stream)
        {
            // Copies from the stream's current position until Read returns 0; the stream is not
            // closed here, so the caller still owns it. An existing path throws into the catch,
            // and the same stream is then passed to KAlphaFS.createFile.
            try
            {
                if (exists(path))
                {
                    throw new Exception("路径存在：" + path);
                }

                FileStream fs = null;
                try
                {
                    fs = new FileStream(path, FileMode.Create);
                    // Chunk size 1024 * 1024 = 1,048,576 bytes.
                    byte[] buffer = new byte[1024 * 1024];
                    int bytesRead = 0;
                    while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                        fs.Write(buffer, 0, bytesRead);
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }

                return isFile(path);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return KAlphaFS.createFile(path, stream);
            }
        }
		
		
		/// <summary>
		/// 复制文件
		/// </summary>
		/// <param name="path"></param>
		/// <param name="destpath"></param>
        public static bool copyFile(string path, string destpath)
        {
            // No catch: an existing destination throws, and File.Copy, called without overwrite,
            // throws its own errors, such as a missing source.
            if (isFile(destpath))
            {
                throw new Exception("目标文件已存在");
            }

            File.Copy(path,destpath);

            return isFile(destpath);
        }
		
		
		/// <summary>
		/// 移动文件
		/// </summary>
		/// <param name="path"></param>
		/// <param name="destpath"></param>
		/// <returns></returns>
        public static bool moveFile(string path, string destpath)
        {
            // Same destination check as copyFile, and errors from File.Move reach the caller.
            if (isFile(destpath))
            {
                throw new Exception("目标文件已存在");
            }

            File.Move(path, destpath);

            if (!isFile(destpath))
            {
                copyFile(path, destpath);
            }
            return isFile(destpath);
        }
		
		
		/// <summary>
		/// 删除文件
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
        public static bool deleteFile(string path)
        {
            try
            {
                // A missing file counts as already deleted and returns true. Failures go to
                // KAlphaFS.deleteFile.
                if (!isFile(path))
                {
                    return true;
                }

                File.Delete(path);

                return !isFile(path);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return KAlphaFS.deleteFile(path);
            }
        }
		
		
		/// <summary>
		/// 文件改名
		/// </summary>
		/// <param name="path"></param>
		/// <param name="name"></param>
		/// <returns></returns>
        public static bool renameFile(string path, string name)
        {
            try
            {
                // A missing source returns false rather than going through the catch as renameDir
                // does.
                if (!isFile(path))
                {
                    return false;
                }

                 
                // Built the same way as in renameDir, so name must be a bare file name. An
                // existing target throws into the catch, which hands the call to
                // KAlphaFS.renameFile.
                string newpath = Directory.GetParent(path).FullName + "/" + name;
                if (isFile(newpath))
                {
                    throw new Exception("目标名称已存在：" + path);
                }
                File.Move(path, newpath);
                return isFile(newpath);
            }catch(Exception e){
                KLogs.error(e);
                return KAlphaFS.renameFile(path, name);
            }
        }


        /// <summary>
        /// 文件大小 字节 B
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static long getFileSize(string path)
        {
            // -1 marks a directory or a missing path, which keeps it apart from 0 for an empty
            // file.
            if (!isFile(path))
            {
                return -1;
            }
            return new FileInfo(path).Length;
        }
		
		
		/// <summary>
		/// 修改时间，Windows 文件时间（UTC）
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
        public static long getModifyTime(string path)
        {
            if (!isFile(path))
            {
                return -1;
            }
            // The value is a Windows file time, a count of 100-nanosecond intervals, and it can be
            // compared with getCreateTime's result.
            return new FileInfo(path).LastWriteTime.ToFileTimeUtc();
        }
		
		
		/// <summary>
		/// 创建时间，Windows 文件时间（UTC）
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
        public static long getCreateTime(string path)
        {
            if (!isFile(path))
            {
                return -1;
            }
            return new FileInfo(path).CreationTime.ToFileTimeUtc();
        }

        /// <summary>
        /// Returns 32 lowercase hex characters, two per hash byte through "x2", so byte 10 becomes
        /// "0a". Any failure, such as a missing file, is logged with the path and gives "".
        /// FileShare.Read lets other readers keep working while the file is hashed.
        /// </summary>
        public static string getMD5(string path)
        {
            FileStream fileStream =null;
            try
            {
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);

                System.Security.Cryptography.HashAlgorithm md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

                byte[] hash = md5.ComputeHash(fileStream);
                //将字节数组转换成十六进制的字符串形式  
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                //返回已转换的字符串  
                return sb.ToString();
            }
            catch (Exception e)
            {
                KLogs.error(e, path);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
            return "";

        }
		
		
		/// <summary>
		/// 以 UTF-8 读取文本内容
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
        public static string readContentUTF8(string path)
        {
            // Each line is added back with AppendLine, so line endings become Environment.NewLine
            // and the result always ends with one, even if the file did not. Errors are ignored,
            // and the text read so far is returned, which may be "".
            StreamReader sr = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                sr = new StreamReader(path, Encoding.UTF8);
                String line;
                while ((line = sr.ReadLine()) != null)    
                {
                    sb.AppendLine(line);
                }
            }
            catch (Exception)
            {
                
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// FileMode.Create makes a new file or truncates an existing one. Encoding.UTF8.GetBytes
        /// writes no byte-order mark. Exceptions reach the caller after the finally block has
        /// closed the stream.
        /// </summary>
        public static void writeContentUTF8(string path, string text)
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(path, FileMode.Create);
                byte[] data = Encoding.UTF8.GetBytes(text);
                fs.Write(data, 0, data.Length);
                fs.Flush();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            
        }


        /// <summary>
        /// 获取目录路径下所有的文件/目录
        /// </summary>
        /// <param name="path"></param>
        /// <returns>[ a,b ] a目录或文件名，b是否目录</returns>
        public static string[][] getDirList(string path,bool includeSubDirs,bool includeSubFiles)
        {
            // Lists only the direct children. Each entry is a two-item array holding the name and
            // "true" or "false" for whether it is a directory, with directories first. Example: a
            // subfolder "x" and a file "y.txt" with both flags set give
            // [["x","true"],["y.txt","false"]]. A missing directory, both flags false, or an error
            // while listing gives null.
            if (!isDir(path))
            {
                return null;
            }

            if (!includeSubDirs && !includeSubFiles)
            {
                // 过滤全部可能不对
                return null;
            }
            try
            {
                string[][] results = null;
                List<string[]> listSub = new List<string[]>();
                List<string[]> listFile = new List<string[]>();

                string[] strs = System.IO.Directory.GetDirectories(path);
                foreach (string subdirpath in strs)
                {
                    var sub = new System.IO.DirectoryInfo(subdirpath);
                    string[] s = new string[2];
                    s[0]=sub.Name;
                    s[1]="true";
                    listSub.Add(s);
                }
                System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(path);
                // 获取目录下（不包含子目录）的文件
                System.IO.FileInfo[] files = info.GetFiles();

                    // Files are collected even when only directories are wanted; the flags choose
                    // which lists to return below.
                    foreach (System.IO.FileInfo file in files)
                    {
                        string[] ss = new string[2];
                        ss[0] = file.Name;
                        ss[1] = "false";
                        listFile.Add(ss);
                    }

                if (includeSubDirs && includeSubFiles)
                {
                    
                    listSub.AddRange(listFile);
                    results = listSub.ToArray();
                }
                else if (includeSubDirs)
                {
                    results = listSub.ToArray();
                }
                else if (includeSubFiles)
                {
                    results = listFile.ToArray();
                }
                return results;
            }
            catch (Exception e)
            {
                KLogs.error(e, path, includeSubDirs, includeSubFiles);
                return null;
            }
        }

        /// <summary>
        /// Takes the last segment through getName and returns the text after its last dot.
        /// "a/hello.world.mp4" gives "mp4", "file." gives "", a name with no dot gives "", and
        /// ".bashrc" gives "bashrc".
        /// </summary>
        public static string getFileExt(string localPath)
        {
            if (localPath == null || localPath.Length == 0)
            {
                return "";
            }

            // 类似这种[hello.world.mp4]初始文件名最有效的一个扩展名是最后一个

            localPath = getName(localPath);
            int extPart = localPath.LastIndexOf(".");
            if (extPart >= 0 && extPart < localPath.Length - 1)
            {
                return localPath.Substring(extPart + 1);
            }

            return "";
        }

        public static string getPureName(string localPath)
        {
            if (localPath == null || localPath.Length == 0)
            {
                return "";
            }

            // Works with getFileExt's rule: "hello.world.mp4" gives "hello.world", "file." stays
            // whole because a trailing dot is not an extension, and ".bashrc" gives "".
            string name = getName(localPath);
            int extPart = name.LastIndexOf(".");
            if (extPart >= 0 && extPart < name.Length-1)
            {
                return name.Substring(0, extPart);
            }

            return name;
        }

        /// <summary>
        /// 修改文件的修改时间，为当前系统时间
        /// </summary>
        public static void setLastWriteTime(string path)
        {
            // DateTime.Now is local time.
            setLastWriteTime(path, DateTime.Now);
        }

        /// <summary>
        /// 修改文件修改时间为指定时间
        /// </summary>
        public static void setLastWriteTime(string path, DateTime date)
        {
            // Only files are touched; directories and missing paths are left alone, and errors are
            // logged rather than thrown.
            try
            {
                if (isFile(path))
                {
                    File.SetLastWriteTime(path, date);
                }
            }
            catch (Exception e)
            {
                KLogs.error(e);
            }
        }

        /// <summary>
        /// 计算文件大小函数(包含子目录)
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public static long GetAllDirectoryLength(string dirPath)
        {
            // Adds up the sizes of files at every depth below dirPath; a path that is not a
            // directory gives 0. There is no catch, so listing errors reach the caller.
            if (!System.IO.Directory.Exists(dirPath))
                return 0;
            long len = 0;
            string[] dis = System.IO.Directory.GetFileSystemEntries(dirPath);

            foreach (string d in dis)
            {
                if (isFile(d))
                {
                    len+=getFileSize(d);
                }
                else
                {
                    // Any entry that is not a file recurses here, and the recursive call returns 0
                    // for anything that is not a directory.
                    len += GetAllDirectoryLength(d);
                }
            }

            return len;
        }

        /// <summary>
        /// 获取文件或文件夹大小
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public static long GetDirectoryLength(string dirPath)
        {
            // Counts only the files directly inside dirPath and leaves out subdirectories. A path
            // that is not a directory, a file path included, gives 0.
            if (!System.IO.Directory.Exists(dirPath))
                return 0;
            long len = 0;
            System.IO.FileInfo[] fs = new System.IO.DirectoryInfo(dirPath).GetFiles();
            if (fs == null || fs.Length == 0)
            {
                return 0;
            }

            //通过GetFiles方法,获取di目录中的所有文件的大小 
            foreach (System.IO.FileInfo fi in fs)
            {
                len += fi.Length;
            }
            return len;
        }
    }
}
