/*
 * Small stateless helpers: random ids, tolerant number parsing, path normalization and splitting,
 * MD5 hex digests, readable byte sizes and a case-insensitive array lookup. PathName builds on
 * ParsePath; the other methods stand alone.
 */
using System;
using System.Security.Cryptography;

namespace com.zalsalio.kabala.commons
{
    public class KStringTools
    {
        public static String randomId()
        {
            // Format "N" gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

        public static long toLong(String str)
        {

            try
            {
                return long.Parse(str);
            }
            catch (System.Exception)
            {

                // Any parse failure, including null or overflow, gives -1, so an input of "-1"
                // cannot be told apart from an error.
                return -1;
            }


        }
        public static int toInt(String str)
        {

            try
            {
                return int.Parse(str);
            }
            catch (System.Exception)
            {

                return -1;
            }


        }



        public static String ParsePath(String path)
        {
            if (path == null || path.Length <= 0) return "";
            while (path.IndexOf("\\\\") >= 0)
            {
                path = path.Replace("\\\\", "/");
            }
            while (path.IndexOf("\\") >= 0)
            {
                path = path.Replace("\\", "/");
            }
            while (path.IndexOf("//") >= 0)
            {
                path = path.Replace("//", "/");
            }
            return path;
        }
        public static String PathName(String path)
        {
            String filename = ParsePath(path);
            if (filename.IndexOf("/") >= 0) return filename.Substring(filename.LastIndexOf("/") + 1);
            return path;
        }


        public static String PathExt(String localPath)
        {
            if (localPath == null || localPath.Length == 0) return "";

            // The last dot anywhere counts, so a dot in a directory name with none in the file
            // name returns text that spans the slash. A dot at the end gives an empty string.
            int pos = localPath.LastIndexOf(".");
            if (pos >= 0 && pos < localPath.Length - 1)
            {
                return localPath.Substring(pos + 1);
            }
            return "";
        }
        public static String ToMD5(String str)
        {

            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                // Bytes come from Encoding.Default, so the same text can hash differently under a
                // different code page. The result is 32 uppercase hex digits, because BitConverter
                // joins the bytes with hyphens, which are then removed.
                String encryptMd5 = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(str)));
                return encryptMd5.Replace("-", "");
            }
        }



        /**
         * 显示容量大小
         * 2015-01-03
         * */
        public static String formatSize(long filesize)
        {

            // Uses powers of 1024 with two decimals. For example, 1536 gives "1.50 KB", 512 gives
            // "512.00 bytes", and a negative size gives "0".
            if (filesize < 0)
            {
                return "0";
            }
            else if (filesize >= 1024 * 1024 * 1024)
            {
                return String.Format("{0:0.00} GB", (filesize / (1024 * 1024 * 1024.0)));
            }
            else if (filesize >= 1024 * 1024)
            {
                return String.Format("{0:0.00} MB", (filesize / (1024 * 1024.0)));
            }
            else if (filesize >= 1024)
            {
                return String.Format("{0:0.00} KB", (filesize / 1024.0));
            }
            else
            {
                return String.Format("{0:0.00} bytes", filesize);
            }
        }

        /**
         * 判断某个字符串 是否在 字符串数组
         * 2014-12-26
         * */
        public static bool stringExit(String[] str, String param)
        {
            if (str == null || str.Length == 0 || param == null)
            {
                return false;
            }
            else
            {
                foreach (String s in str)
                {
                    // Compares case-insensitively under the current culture, skipping null
                    // entries.
                    if (s != null && s.Equals(param, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }

        }
    }


}
