using System;
using System.Collections.Generic;
using com.zalsalio.kabala.commons;

namespace kabala.sdk.bean
{
    public class KSpacenode
    {
        /** 文件状态信息 0:不存在在本地  1:本地存在数据 */
        public string showstatus { get; set; }

        /** 文件逻辑路径 */
        public string path { get; set; }

        /** 文件显示名称 */
        public string showname { get; set; }

        /** 文件类型:文件扩展名 */
        public string showtype { get; set; }

        /** 文件版本 */
        public string showversion { get; set; }

        /** 文件创建者ID */
        public string showcuser { get; set; }

        /** 文件历史版本  vs[0]是当前版本*/
        public List<Version> versions { get; set; }

        /** 是否文件:True 文件,False 文件夹 */
        public string isfile { get; set; }

        /** 文件创建时间 */
        public string showctime { get; set; }

        /** 文件变更操作计数 */
        public string cnum { get; set; }

        /** 文件尺寸易读格式 KB MB */
        public string showsize { get; set; }

        /** 文件尺寸 */
        public string size { get; set; }

        /** 文件创建时间 */
        public string ctime { get; set; }

        /** 用户自定义数据 */
        public Dictionary<string, string> meta { get; set; }

        /** 本地路径 */
        public string localpath { get; set; }

        /// <summary>
        /// Sets only the path and the display name; every other field stays null, and toString()
        /// gives no versions.
        /// </summary>
        public KSpacenode(string path, string showname)
        {
            this.path = path;
            this.showname = showname;
        }

        public KSpacenode(Node node, string localpath)
        {
            // A null node leaves every property null; toString() then gives no versions.
            if (node == null)
                return;
            this.path = node.path;
            this.showname = node.getShowName();
            this.isfile = node.isfile.ToString();
            this.showtype = KStringTools.PathExt(KStringTools.PathName(this.path));
            this.showctime = KTimeTools.formatDateTime(KTimeTools.javaLongTime2DateTime(node.ctime));
            this.showcuser = node.cuser;
            this.ctime = node.ctime.ToString();
            this.cnum = node.cnum.ToString();
            // A node with no versions reports a datasize of -1, so formatSize receives -1 and size
            // is stored as "-1".
            this.showsize = KStringTools.formatSize(node.datasize);
            this.size = node.datasize.ToString();
            meta = node.meta;
            this.localpath = localpath;
            this.versions = node.versions;
            // A node with no versions, such as a folder, has no showversion, as Node.datasize
            // falls back to -1.
            if (versions != null && versions.Count > 0)
                this.showversion = versions[0].version.ToString();
            // showstatus is "1" only when localpath names an existing file, and "0" for a folder
            // or a missing path.
            if (KFileTools.isFile(localpath))
                showstatus = "1";
            else
                showstatus = "0";
        }

        /// <summary>
        /// Builds a JSON object of all display fields. Dictionary.Add throws on a duplicate key, so
        /// each key may appear only once.
        /// </summary>
        public string toString()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("showstatus", showstatus);
            dic.Add("path", path);
            dic.Add("showtype", showtype);
            dic.Add("isfile", isfile);
            dic.Add("showname", showname);
            dic.Add("cnum", cnum);
            dic.Add("showcuser", showcuser);
            dic.Add("showctime", showctime);
            dic.Add("ctime", ctime);
            dic.Add("showsize", showsize);
            dic.Add("size", size);
            dic.Add("localpath", localpath);
            dic.Add("meta", meta);
            // Each version is serialized to its own JSON text first, and the array of texts is
            // then nested under "versions".
            string[] ss = new string[versions == null ? 0 : versions.Count];
            for (int i = 0; i < ss.Length; i++)
                ss[i] = versions[i].toString();
            dic.Add("versions", KJsonTools.Array2Json(ss));
            return KJsonTools.Map2Json(dic);
        }
    }

}
