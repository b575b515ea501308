/*
 * Static helpers over the AlphaFS file and directory API. Most methods follow the same pattern:
 * check existence with isFile or isDir, do the operation, then check again, and return that second
 * check as the result. isFile and isDir log any exception through KLogs.error and return false, so
 * a path that cannot be checked looks the same as one that is absent. When a precondition fails,
 * some methods throw a plain Exception (createDirs, deleteDir, createFile, renameDir, moveFile,
 * copyFile) while others return a bool.
 */
using System;
using System.IO;
using Alphaleonis.Win32.Filesystem;

namespace com.zalsalio.kabala.commons
{
    public class KAlphaFS
    {
        /**
         * 判断指定路径的目录或文件是否存在
         */

        public static bool exists(String path)
        {
            // True when the path is either a file or a directory, so callers cannot tell which
            // from this result.
            return KAlphaFS.isFile(path) || KAlphaFS.isDir(path);
        }

        public static bool isFile(String path)
        {
            // Any failure, such as a malformed path, is logged and counted as "not a file" instead
            // of reaching the caller.
            try
            {
                return Alphaleonis.Win32.Filesystem.File.Exists(path);
            }
            catch (Exception e)
            {
                KLogs.error(e);
                return false;
            }
        }

        public static bool isDir(String path)
        {

            try
            {

                return Alphaleonis.Win32.Filesystem.Directory.Exists(path);

            }
            catch (Exception e)
            {
                KLogs.error(e);
                return false;
            }
        }

        /**
         * 创建目录
         */

        public static bool createDirs(String path)
        {
            // An existing directory is an error here, not a success, so callers must check isDir
            // first if that case is normal for them.
            if (KAlphaFS.isDir(path))
            {
                throw new Exception("目录已存在：" + path);
            }

            Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(path);

            return KAlphaFS.isDir(path);

        }

        /**
         * 删除目录
         */

        public static bool deleteDirs(String path)
        {
            // A missing directory counts as already deleted.
            if (!KAlphaFS.isDir(path))
            {
                return true;
            }


            // Only the contents are removed: files are deleted, and each subdirectory is emptied
            // by recursion and then removed. The directory at path itself stays, and the method
            // returns true without checking.
            foreach (var filepath in Alphaleonis.Win32.Filesystem.Directory.GetFileSystemEntries(path))
            {

                if (Alphaleonis.Win32.Filesystem.File.Exists(filepath))
                {
                    Alphaleonis.Win32.Filesystem.File.Delete(filepath);

                }
                else
                {
                    Alphaleonis.Win32.Filesystem.DirectoryInfo d1 = new Alphaleonis.Win32.Filesystem.DirectoryInfo(filepath);
                    KAlphaFS.deleteDirs(d1.FullName);
                    // Runs after the recursive call, so the subdirectory is already empty when it
                    // is deleted.
                    Alphaleonis.Win32.Filesystem.Directory.Delete(filepath);

                }
            }
            return true;


        }

        public static bool deleteDir(String path)
        {
            if (!KAlphaFS.isDir(path))
            {
                throw new Exception("目录不存在：" + path);
            }


            // Called without a recursive flag, so the directory is expected to be empty;
            // deleteDirs can empty it first.
            Alphaleonis.Win32.Filesystem.Directory.Delete(path);
            return !KAlphaFS.isDir(path);

        }


        /**
         * 创建空文件
         */

        public static bool createEmptyFile(String path)
        {
            // Any existing entry counts as success, including a directory at path, in which case
            // no file is created.
            if (KAlphaFS.exists(path))
            {
                return true;
            }
            Alphaleonis.Win32.Filesystem.FileInfo fi = new Alphaleonis.Win32.Filesystem.FileInfo(path);
            // Create returns an open stream; closing it at once releases the handle and leaves a
            // zero-length file.
            fi.Create().Close();

            return KAlphaFS.isFile(path);

        }

        /// <summary>
        /// Copies stream from its current position to the end into a new file through System.IO.
        /// The caller keeps ownership of stream, which is neither rewound nor closed here.
        /// </summary>
        public static bool createFile(String path, Stream stream)
        {
            if (KAlphaFS.exists(path))
            {
                throw new Exception("路径存在：" + path);
            }
            FileStream fs = null;
            try
            {
                fs = new FileStream(path, FileMode.Create);
                byte[] buffer = new byte[1024 * 1024];
                int read = 0;
                // Reads in 1 MiB chunks until Read returns 0 (end of stream).
                while ((read = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    fs.Write(buffer, 0, read);
                }
            }
            finally
            {
                // Runs even when a read or write throws, so the handle is released, but a partly
                // written file can remain.
                if (fs != null) fs.Close();
            }

            return KAlphaFS.isFile(path);

        }

        /**
         * 目录重命名
         */

        public static bool renameDir(String path, String name)
        {
            if (!KAlphaFS.isDir(path))
            {
                throw new Exception("目录不存在：" + path);
            }
            // name is only the new leaf name. For example, path C:\a\b with name c gives "C:\a" +
            // "/" + "c".
            String newpath = Alphaleonis.Win32.Filesystem.Directory.GetParent(path).FullName + "/" + name;


            Alphaleonis.Win32.Filesystem.Directory.Move(path, newpath);


            return KAlphaFS.isDir(newpath);

        }

        /**
         * 文件重命名
         */

        public static bool renameFile(String path, String name)
        {
            if (!KAlphaFS.isFile(path))
            {
                // A missing source gives false, while an existing target file throws.
                return false;
            }
            String newpath = Alphaleonis.Win32.Filesystem.Directory.GetParent(path).FullName + "/" + name;

            if (KAlphaFS.isFile(newpath))
            {
                throw new Exception("目标名称已存在：" + path);
            }

            Alphaleonis.Win32.Filesystem.File.Move(path, newpath);
            return KAlphaFS.isFile(newpath);

        }

        /**
         * 删除文件
         */

        public static bool deleteFile(String path)
        {
            if (!KAlphaFS.isFile(path))
            {
                // A missing file counts as already deleted.
                return true;
            }

            Alphaleonis.Win32.Filesystem.File.Delete(path);


            return !KAlphaFS.isFile(path);


        }
        /**
         * 移动文件
         */
        public static bool moveFile(String path, String destpath)
        {
            if (KAlphaFS.isFile(destpath))
            {
                throw new Exception("目标文件已存在");
            }

            Alphaleonis.Win32.Filesystem.File.Move(path, destpath);
            // If the destination still does not show up as a file after the move, a copy from the
            // source is attempted as a fallback.
            if (!KAlphaFS.isFile(destpath))
            {
                KAlphaFS.copyFile(path, destpath);
            }


            return KAlphaFS.isFile(destpath);

        }
        /**
      * 复制文件
      * 
      */
        public static bool copyFile(String path, String destpath)
        {
            if (KAlphaFS.isFile(destpath))
            {
                throw new Exception("目标文件已存在");
            }

            // copyFile refuses an existing destination file before calling Copy, so it never
            // overwrites.
            Alphaleonis.Win32.Filesystem.File.Copy(path, destpath);


            return KAlphaFS.isFile(destpath);


        }
    }

}
